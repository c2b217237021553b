/*
 * Defines a rectangle shape used as a crop boundary on an image control, and the layout that draws
 * it with an orange outline and a transparent fill.
 */
using ImageUI.WpfControls.Shapes;
using ImageUI.WpfControls;
using TubeContracts.Enums;
using System.Windows;
using AuxiliaryFunctions.Extensions;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;

namespace JalbeNix.PdfValidation.UI.ViewControl
{
    class CropArea : ImageUI.WpfControls.Shapes.Rectangle
    {
        public CropArea(ImageControl imageControl, ShapeActions handler, Rect bbox)
            : base(imageControl, handler)
        {
            this.Visible = true;
            GripsVisible = true;
            this.UnlimitedSize = false;
            this.LimitCenter = true;

            this.SetBoundingBox(bbox);

            // The layout name matches the PdfOverlayBoundary zone type, which is where the
            // validation control registers CropAreaLayout.
            this.ChangeLayout("PdfOverlayBoundary");
        }

        /// <summary>
        /// Grips show only while the shape is visible, resizable and selected. Setting this to
        /// false clears only CanResize and leaves the selection as it is; setting it to true
        /// selects the shape again.
        /// </summary>
        public bool GripsVisible
        {
            get
            {
                return Visible && CanResize && IsSelected;
            }
            set
            {
                if (value)
                {
                    this.CanResize = true;
                    this.IsSelected = true;
                }
                else
                {
                    this.CanResize = false;
                }
            }
        }
    }

    class CropAreaLayout : ImageUI.WpfControls.Shapes.ShapeLayout
    {
        public CropAreaLayout()
        {
            // The System.Drawing orange is converted to a WPF colour for the stroke. The fill
            // stays transparent, so the image under the boundary stays visible.
            m_Brush = new SolidColorBrush(System.Drawing.Color.Orange.ToWpfColor());
            Fill = System.Windows.Media.Brushes.Transparent;
            Stroke = m_Brush;
        }

        public override double Opacity { get; set; } = 1;
        public override Brush Fill { get; set; }
        public override Brush Stroke { get; set; }

        private readonly Brush m_Brush;
    }
}
