using ImageUI.WpfControls;
using Brilato.Core.ImageProcessing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Image = Brilato.Core.ImageProcessing.Image;

namespace JalbeNix.PdfValidation.Confirmation
{
  /// <summary>
  /// Container for information about one section of the image in the confirmation grid
  /// Responsible for cropping zoomed part of the image and comparing the defect-mask with it. 
  /// </summary>
  internal class ConfirmationDefect
  {
    #region Public properties
    /// <summary>
    /// The total number of the defective pixels according to the defect mask.
    /// </summary>
    public int DefectivePixelCount { get; }

    /// <summary>
    /// Flag indicating whether the defect has been already displayed
    /// </summary>
    public bool IsDisplayed { get; set; }

    /// <summary>
    /// Graphical representation of the grid element item. Located in the ConfirmationCanvas
    /// </summary>
    public Rectangle GridRectangle { get; }

    /// <summary>
    /// Graphical representation of the extended domain of a grid element. Located in the ConfirmationCanvas.
    /// </summary>
    public Rectangle ExtendedRectangle { get; }

    /// <summary>
    /// Rectangle representation of the zoomed (extended) bounds of a defect
    /// </summary>
    public Rect ZoomRectangle { get; }

    /// <summary>
    /// Returns True on defects found.
    /// </summary>
    public bool HasDefect
    {
      get
      {
        return DefectivePixelCount > 0;
      }
    }

    /// <summary>
    /// Size of the grid-rectangle item.
    /// </summary>
    public double GridRectangleSize
    {
      get
      {
        return GridRectangle.Width * GridRectangle.Height;
      }
    }

    /// <summary>
    /// Sequential number of defect based on descending sorted position of all ng in the confimration grid.
    /// </summary>
    public int DefectNumber { get; }
    #endregion Public properties

    #region Constructor
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="gridRect">Valid part of the grid region based on its domain of validity</param>
    /// <param name="zoomRect">Full, extended grid region</param>
    /// <param name="defectMask">defect map(s) in merge context</param>
    /// <param name="lastDefectNumber">current defect number, used to calculate the defect number for every new defects.</param>
    public ConfirmationDefect(Rect gridRect, Rect zoomRect, Image defectMask, ref int lastDefectNumber)
    {
      // Reading the defect mask and storing the count of defective pixel
      if (defectMask != null)
      {
        // Only the valid grid area is counted, not the expanded zoom area, so neighbouring defects
        // are not counted twice.
        DefectivePixelCount = defectMask.CountForeground(gridRect.ToGdiRectangle());

        if (HasDefect)
        {
          // Cells without defects keep DefectNumber 0.
          DefectNumber = ++lastDefectNumber;
        }
      }

      // Construct grid rectangle
      GridRectangle = CreateRectangle(gridRect, HasDefect ? Brushes.Red : Brushes.LightGreen, 2);

      // Construct extended rectangle
      ExtendedRectangle = CreateRectangle(zoomRect, Brushes.Red, 6);

      ZoomRectangle = zoomRect;
    }
    #endregion Constructor

    #region Private functions

    /// <summary>
    /// The stroke argument is not used; the colour always comes from HasDefect, so a defect-free
    /// cell also gets a green extended rectangle.
    /// </summary>
    private Rectangle CreateRectangle(Rect rect, System.Windows.Media.Brush stroke, double strokeThickness)
    {
      Rectangle ret = new Rectangle()
      {
        Width = rect.Width,
        Height = rect.Height,
      };

      // Defectless rectangles have a light green stroke
      // Defective ones have a red stroke 
      ret.Stroke = HasDefect ? Brushes.Red : Brushes.LightGreen;
      ret.StrokeThickness = strokeThickness;

      // Placed by canvas coordinates, which are in image pixels, so the canvas must be the same
      // size as the image.
      Canvas.SetLeft(ret, rect.Left);
      Canvas.SetTop(ret, rect.Top);

      return ret;
    }
    #endregion Private functions
  }
}
