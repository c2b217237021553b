using ImageUI.WpfControls.Shapes;
using System.Windows;
using System.Windows.Media;
using ImageUI.WpfControls;
using TubeContracts.Inspection.Features;

namespace JalbeNix.InspectionFeatureLogic.UI
{
    /// <summary>
    /// Minimal adjustments to the rectangle calss to make the label swap if out of bounds
    /// </summary>
    public abstract class FeatureRectangle : ImageUI.WpfControls.Shapes.Rectangle
    {
        /// <summary>
        /// Regular border brush (not selected)
        /// </summary>
        public abstract Brush RegularBrush { get; }

        /// <summary>
        /// Border brush when selected
        /// </summary>
        public abstract Brush SelectedBrush { get; }

        /// <summary>
        /// create a rectangle
        /// </summary>
        /// <param name="imageControl">parent image control</param>
        public FeatureRectangle(ImageControl imageControl, ShapeActions handler, int id = 0)
            : base(imageControl, handler, id, true)
        {
        }

        /// <summary>
        /// Implements property to change color
        /// </summary>
        public override bool IsSelected
        {
            // Brushes are applied and the layout refreshed before the base flag is set, so the
            // base sees the new look.
            get
            {
                return base.IsSelected;
            }
            set
            {
                // set brush colors selection severity...
                if (value == true)
                {
                    this.Layout.Stroke = this.SelectedBrush;
                    if (this.m_label != null)
                    {
                        this.m_label.Background = this.SelectedBrush;
                        this.m_label.Foreground = DisplayDefaults.LabelForegroundBrushSelected;
                    }
                }
                else
                {
                    this.Layout.Stroke = this.RegularBrush;
                    if (this.m_label != null)
                    {
                        this.m_label.Background = this.RegularBrush;
                        this.m_label.Foreground = DisplayDefaults.LabelForegroundBrush;
                    }
                }

                RefreshLayout();
                base.IsSelected = value;

            }
        }

        /// <summary>
        /// Moves the label associated with the shape
        /// </summary>
        public override void UpdateLabelPosition()
        {
            // Label size and element position depend on layout, so this needs ActualWidth and
            // ActualHeight to be measured already.
            if (m_label == null)
            {
                return;
            }

            Size s = m_imageControl.Grid.ActualSize();
            Point p = element.TransformToAncestor(m_imageControl.Grid).Transform(new Point(0, 0));
            double x = p.X;
            double y = p.Y;
            double h = m_label.ActualHeight;
            double w = m_label.ActualWidth;

            // update position to stay above if this would be within window otherwise
            if (y - h < 0)
            {
                y += element.ActualHeight * this.m_imageControl.GridToCanvasScaling.Y + 20 + h;
            }

            // This is half of the difference between the scaled shape width and the label width,
            // which centres the label horizontally over the shape.
            double canvasDiff = (element.ActualWidth * this.m_imageControl.GridToCanvasScaling.X - w) / 2;

            // y-scaling fix (-10)
            m_label.Margin = new Thickness((x + w / 2 + canvasDiff - s.Width / 2) * 2, (y - h / 2 - 10 - s.Height / 2) * 2, 0, 0);
        }
    }
}
