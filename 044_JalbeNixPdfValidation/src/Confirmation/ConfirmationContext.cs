using Brilato.Core.ImageProcessing;
using JalbeNix.PdfValidation.BitmapMerge;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Security.Permissions;
using ImageUI.WpfControls;
using TubeContracts.Configuration;
using Image = Brilato.Core.ImageProcessing.Image;

namespace JalbeNix.PdfValidation.Confirmation
{              
  /// <summary>
  /// Contains values an information about the current confirmation status of the application
  /// </summary>
  internal class ConfirmationContext
  {
    #region Private fields

    /// <summary>
    /// A lazily created singleton that is not thread-safe, so it should be reached only from the UI
    /// thread.
    /// </summary>
    private static ConfirmationContext instance;
    private int m_rowCount;
    private int m_columnCount;
    private Size m_gridElementSize;
    private ConfirmationDefect m_currentDefect;
    private Rectangle m_selected; // Currently selected grid-element
    private Canvas m_canvas;

    private IScanModeInspectionSetting ScanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
    #endregion Private fields

    #region Public properties

    public static ConfirmationContext Instance => instance ?? (instance = new ConfirmationContext());

    /// <summary>
    /// Context of the merge module
    /// The defect map obtained form it is used to display the results confirmation-grid
    /// </summary>
    internal BitmapMergeContext MergeContext { get; set; }
    internal bool ConfirmationMode { get; set; }

    internal List<ConfirmationDefect> GridElements { get; } = new List<ConfirmationDefect>();

    /// <summary>
    /// Sizes of one grid element, in increasing order
    /// Containes at most as many values as Settings.MaxNumberOfGridElementSizeEntries, but 
    /// exit when the value is smaller than Settings.MinimumGridElementSize_mm
    /// </summary>
    internal List<double> GridElementSizes_mm { get; private set; } = new List<double>();

    /// <summary>
    /// Image, used to fetch zoomed parts of it based on the selection in the confirmation grid
    /// </summary>
    internal Image PDFImage { get; set; }

    /// <summary>
    /// Returns true if the selected element is not the last element (in the l-r, t-b sense)
    /// </summary>
    internal bool HasNextDefect
    {
      get
      {
        // IndexOf inside the predicate scans the list for every element, so this costs quadratic
        // time in the grid size.
        return m_currentDefect != null ?
          GridElements.Where(x => GridElements.IndexOf(x) > CurrentListIndex).Count(x => x.HasDefect) > 0 : false;
      }
    }

    /// <summary>
    /// Returns true if the selected element is not the fist element (in the l-r, t-b sense)
    /// </summary>
    internal bool HasPreviousDefect
    {
      get
      {
        return m_currentDefect != null ?
          GridElements.Where(x => GridElements.IndexOf(x) < CurrentListIndex).Count(x => x.HasDefect) > 0 : false;
      }
    }

    /// <summary>
    /// Returns true if every defective grid-element has been displayed
    /// </summary>
    internal bool IsConfirmed
    {
      get
      {
        // Defective elements are counted against displayed ones; only defective elements get
        // IsDisplayed set in FindNextDefect, so equal counts mean all of them were shown.
        int confirmed = GridElements.Count(x => x.HasDefect);
        return confirmed == GridElements.Count(x => x.IsDisplayed);
      }
    }

    /// <summary>
    /// Returns true if any of the grid-elements has defect
    /// </summary>
    internal bool HasDefects
    {
      get
      {
        return GridElements.Count(x => x.HasDefect) > 0;
      }
    }

    /// <summary>
    /// Number of defect elements
    /// </summary>
    internal int NumberOfDefectiveElements
    {
      get
      {
        return GridElements.Count(x => x.HasDefect);
      }
    }

    /// <summary>
    /// Rectangle of the image, this is used to avoid fetching grid-elements with coordinates out of range
    /// </summary>
    internal Rect ImageDomain
    {
      get
      {
        if (MergeContext?.LastDetectedDefects != null) // null when using PDF inspection only
        {
          // Limited to the smaller of the defect map and the PDF image, so that crops of either
          // image stay inside its bounds.
          return new Rect(0, 0, Math.Min(MergeContext.LastDetectedDefects.Width, PDFImage.Width), Math.Min(MergeContext.LastDetectedDefects.Height, PDFImage.Height));
        }
        // An empty Rect has infinite negative size, so callers get nonsense sizes from it when
        // there is no defect map.
        return Rect.Empty;
      }
    }

    /// <summary>
    /// Dimensions of a grid element in pixels
    /// </summary>
    private double GridSizeInPixel
    {
      // Converts mm to pixels, e.g. 5 mm at 0.1 mm per pixel gives 50 px.
      get { return Settings.GridElementSize_mm / ScanModeInspectionSettings.StripeCameraResolution_mm; }
    }

    /// <summary>
    /// PDF validation settings
    /// </summary>
    private PdfConfirmationSettings Settings => ServiceExtensions.Settings[SettingsType.PDFConfirmation] as PdfConfirmationSettings;
    #endregion Public properties

    #region Private Properties
    /// <summary>
    /// The index of the selected element in the list
    /// </summary>
    private int CurrentListIndex
    {
      get
      {
        // Grid elements is a list of (rowcount*colcount) items containing values: [top left .. top right ... bot left .. bot right ]
        return m_currentDefect != null ? GridElements.IndexOf(m_currentDefect) : -1;
      }
    }

    /// <summary>
    /// How many elements listed, based on the counted rows and columns
    /// </summary>
    private int ElementCount
    {
      get { return m_rowCount * m_columnCount; }
    }
    #endregion Private Properties

    #region Public methods                     
    /// <summary>
    /// Recalculates the possible grid element sizes based on the image size
    /// </summary> 
    public void CalculateGridElementSizes()
    {
      #region used functions for array manipulation

      // Segment the image into rectangles and iterate the number of segments from 2 to any number
      // Pick the size where the height (in mm) of the rectangle is above the static limit

      #endregion Used Funcitons

      // Calculate the possible segments

      // Stores the possible grid element sizes, for the first element of the image
      List<double> sizes = new List<double>();

      // Calculate the domain of the image, to handle non-sized grid-elements
      Rect domain = ImageDomain;

      // Smallest dimension of the image afte halving, and the minimum imagedimensions occupied by the grid

      double maxGridElementSize = ((int)Math.Min(domain.Width, domain.Height) / 2) * ScanModeInspectionSettings.StripeCameraResolution_mm;

      // If there is no suitable confirmation grid element size available, the resulting gridsize will be smaller
      if (maxGridElementSize < Settings.MinimumGridElementSize_mm)
      {
        Settings.MinimumGridElementSize_mm = maxGridElementSize;
      }

      double size = maxGridElementSize;
      int np = 0;
      while (sizes.Count < Settings.MaxNumberOfGridElementSizeEntries)
      {
        // Tries the largest size divided by 1, 2, 3 and so on, e.g. 40 mm gives 40, 20, 13.3 and
        // 10 until it falls below the minimum or the entry limit is reached.
        size = maxGridElementSize / ++np;
        if (size < Settings.MinimumGridElementSize_mm)
        {
          break;
        }
        sizes.Add(size);
      }

      GridElementSizes_mm = sizes.OrderBy(x => x).ToList();
    }

    /// <summary>
    /// Calculates the index of the closest matching element in the Grid Element Sizes list
    /// Smallest possible value is 0, largest possible value is the size of the list - 1
    /// </summary>
    public int FindClosestGridElementSizeIndex()
    {
      double mySize = Settings.GridElementSize_mm;
      var allSizes = GridElementSizes_mm;
      // Throws if GridElementSizes_mm is empty, so CalculateGridElementSizes must have produced at
      // least one entry first.
      var correctValue = allSizes.OrderBy(x => Math.Abs(x - mySize)).First();
      return allSizes.IndexOf(correctValue);
    }

    /// <summary>
    /// Rebuilded the whole confirmation grid, list and .
    /// Rebuild when:
    ///  - new image is loaded into the confirmation
    ///  - settings is changed
    /// </summary>
    public void BuildGrid(Canvas canvas)
    {
      // Get image and grid information
      Rect imageDomain = ImageDomain;
      List<ConfirmationDefect> defectless = new List<ConfirmationDefect>();
      List<ConfirmationDefect> defectives = new List<ConfirmationDefect>();
      int defNum = 0;

      // Clears the list and the old canvas rectangles first; otherwise the list indices would no
      // longer match row * columns + column.
      ClearGrid(canvas);

      // Enumerate the columns by keeping the minimum dimension of the grid cell
      double gridCellDimension = GridSizeInPixel;
      // Width and height are fitted separately, so cells may not be square; the cell size is
      // stretched to divide the image exactly.
      var (gridCellWidth, columnCount) = FitToExtension(imageDomain.Width, gridCellDimension);
      var (gridCellHeight, rowCount) = FitToExtension(imageDomain.Height, gridCellDimension);

      for (int rowItr = 0; rowItr < rowCount; rowItr++)
      {
        for (int colItr = 0; colItr < columnCount; colItr++)
        {
          // Calculate the valid grid and expanded zoom rectangle for current cell
          Rect gridRect = GetValidRects(colItr * gridCellWidth, rowItr * gridCellHeight, gridCellWidth, gridCellHeight, imageDomain, out Rect zoomRect);

          // Create defect cell container
          ConfirmationDefect cell = new ConfirmationDefect(gridRect, zoomRect, MergeContext.LastDetectedDefects, ref defNum);

          // Keep defective cells and grid separately and add defective cells to the canvas afterwards (so that defect rectangle stroke color overrides grid rectangle stroke color)
          if (cell.HasDefect)
          {
            defectives.Add(cell);
          }
          else
          {
            defectless.Add(cell);
          }

          GridElements.Add(cell);
        }
      }

      // Add defectless rectangles to the canvas
      defectless.ForEach(grid => canvas.Children.Add(grid.GridRectangle));

      // Add defective rectangles to the canvas
      defectives.ForEach(cell => canvas.Children.Add(cell.GridRectangle));

      m_rowCount = rowCount;
      m_columnCount = columnCount;
      m_gridElementSize = new Size(gridCellWidth, gridCellHeight);
      m_canvas = canvas;
      // Clearing the selection makes the next forward search start at index 0.
      m_currentDefect = null;

      Settings.TotalNumberOfGridElements = columnCount * rowCount;
      Settings.NumberOfGridDefects = defectives.Count;
    }

    /// <summary>
    /// Searches for the next element with defect in the grid, 
    /// </summary>
    public bool FindNextDefect(bool upwards, out WpfImage croppedReference, out WpfImage croppedPdf, out WpfImage defectMask)
    {
      croppedReference = null;
      croppedPdf = null;
      defectMask = null;

      // Calculate initial index to be checked
      int idxItr = upwards ? CurrentListIndex + 1 : Math.Max(CurrentListIndex - 1, -1);

      // Calculate index corresponding to one of the ends depending on the passed parameter
      int idxEnd = upwards ? ElementCount : -1;

      // Calculate increment/decrement step
      int stepCount = upwards ? 1 : -1;

      // Iterate from the initiak index to the determined end with determined increment
      for (int idx = idxItr; idx != idxEnd; idx += stepCount)
      {
        // Take next defect
        m_currentDefect = GridElements[idx];

        // Abort on NG found
        var zoomRect = m_currentDefect.ZoomRectangle.ToGdiRectangle();
        // The mask crop is made and disposed for every cell, even a cell without defects; only
        // defective cells stop the search.
        using (var cropRef = MergeContext.LastDetectedDefects.Crop(zoomRect))
        {
          if (m_currentDefect.HasDefect)
          {
            // Get colour-mask for the context from the defect cell
            using (Image colorMask = cropRef.ToColorMask(System.Drawing.Color.Red, out _))
            {
              // Indicate that this element has defect on the UI
              m_currentDefect.IsDisplayed = true;
              defectMask = new WpfImage(colorMask, PixelFormats.Bgra32);

              // Crop reference image
              using (Image cropRefImage = MergeContext.ReferenceImage.Crop(zoomRect))
              {
                croppedReference = new WpfImage(cropRefImage);
              }
              // Crop pdf cutout
              using (Image cropPdf = PDFImage.Crop(zoomRect))
              {
                croppedPdf = new WpfImage(cropPdf);

                // if there is NG -> change the previously selected element in the canvas and store a new one
                HandleCurrentRectangle();
                AssignDefectSettings();
                return true;
              }
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Resets the current defect
    /// </summary>
    public void Reset()
    {
      m_currentDefect = null;
    }

    #endregion Public methods

    #region Private methods
    /// <summary>
    /// Assigns the setting values that will be shown in the confirmation user-interface
    /// </summary>
    private void AssignDefectSettings()
    {
      // To avoid calls to singleton
      ConfirmationDefect defect = m_currentDefect;

      double resolution = ScanModeInspectionSettings.StripeCameraResolution_mm;
      var rect = defect.GridRectangle;
      double defectArea = defect.DefectivePixelCount * resolution * resolution;
      int decCount = defectArea < 1 ? 2 : defectArea < 10 ? 1 : 0;

      Settings.SelectedGridDefect = defect.DefectNumber;
      Settings.GridElementDefectArea = $"{defectArea.ToString($"N{decCount}")} mm²";
      Settings.GridElementDefectAreaRatio = $"{(((double)defect.DefectivePixelCount / defect.GridRectangleSize) * 100.0).ToString("N2")} %";
      Settings.GridElementWidth = $"{(rect.Width * resolution).ToString("N1")} mm";
      Settings.GridElementHeight = $"{(rect.Height * resolution).ToString("N1")} mm";
    }
    /// <summary>
    /// Removes the currently colored confirmation grid element, and colors the newly obtained element
    /// </summary>
    private void HandleCurrentRectangle()
    {
      if (m_currentDefect == null)
      {
        return;
      }

      if (m_selected != null)
      {
        m_canvas.Children.Remove(m_selected);
      }
      m_selected = m_currentDefect.ExtendedRectangle;
      m_canvas.Children.Add(m_selected);
    }

    /// <summary>
    /// Calculates the 'grid element size vector' adjusted to the image width and height.
    /// </summary>
    private System.Windows.Rect GetValidRects(double l, double t, double w, double h, Rect imageDomain, out Rect extendedRect)
    {
      PdfConfirmationSettings sets = Settings;
      // Expansion grows in quarter steps of half a cell, e.g. a 40 px cell with index 2 extends
      // each side by 10 px.
      double offset = (GridSizeInPixel / 2.0) * sets.GridElementExpansionPercentageIndex * 0.25;

      double r = l + w;
      double b = t + h;

      // The zoom rectangle is clipped to the image separately, so cells at the edges get smaller
      // zoom views.
      extendedRect = GetValidRect(l - offset, t - offset, r + offset, b + offset, imageDomain);
      return GetValidRect(l, t, r, b, imageDomain);
    }

    /// <summary>
    /// Caclulates the valid section of an extended rectangle 
    /// </summary>
    private Rect GetValidRect(double l, double t, double r, double b, Rect domain)
    {
      // Move shifted top left corner to valid range
      l = Math.Max(l, 0);
      // The far edges are clipped to domain.Right and domain.Bottom, which assumes the domain
      // starts at (0,0).
      t = Math.Max(t, 0);

      // Extend bottom right point
      r = Math.Min(r, domain.Right);
      b = Math.Min(b, domain.Bottom);
      return GraphicCalculationsWpf.RectFromLTRB(l, t, r, b);
    }

    /// <summary>
    /// Calculates the division point of an extension by the minimum possible length 
    /// </summary>
    private (double, int) FitToExtension(double extension, double length)
    {
      // For example, an extension of 1050 px with 100 px cells gives 10.5: the remainder 0.5 is
      // over 0.1, so 11 cells of about 95.5 px are made.
      int count = (int)(extension / length);
      double remainder = extension / length - count;

      // If the remainder is bigger than 10%, then create an extra row
      // Make this value a setting if needed
      if (remainder > 0.1)
      {
        count++;
      }

      // A zero extension gives count 0, and the division then yields NaN.
      double fittedCell = extension / count;

      return (fittedCell, count);
    }

    /// <summary>
    /// Resets the settings related to the Confirmation grid
    /// </summary>
    private void ClearGrid(Canvas canvas)
    {
      // Remove every colored grid element
      List<Rectangle> toRemove = new List<Rectangle>();

      // Collected first, because removing items while enumerating Children would invalidate the
      // enumerator.
      foreach (var item in canvas.Children)
      {
        if (item is Rectangle)
        {
          toRemove.Add(item as Rectangle);
        }
      }

      // Remove all grid rectangles
      toRemove.ForEach(gr => canvas.Children.Remove(gr));

      GridElements.Clear();
      // The selection may be on a previous canvas, so it is removed from m_canvas and not from the
      // passed canvas.
      if (m_selected != null)
      {
        m_canvas.Children.Remove(m_selected);
        m_selected = null;
      }
    }

    /// <summary>
    /// Returns index of a cell in the list based on its column and row
    /// </summary>
    private int GetListIndex(int column, int row)
    {
      return row * m_columnCount + column;
    }

    /// <summary>
    /// Inverse of GetListINdex
    /// </summary>
    private (int, int) GetGridIndices(int listIndex)
    {
      return (listIndex % m_columnCount, listIndex / m_columnCount);
    }
    #endregion Private methods
  }
}
