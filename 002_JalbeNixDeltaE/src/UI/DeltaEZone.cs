using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;
using JalbeNix.DeltaE.Configuration;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.ServiceRegistry;
using AuxiliaryFunctions.Extensions;
using System.Windows;
using System.Windows.Media;
using TubeContracts.Configuration;

namespace JalbeNix.DeltaE.UI
{
    /// <summary>
    /// Square zone on the reference image. The inner processing area, a square of
    /// ProcessingAreaSize_pixel around the centre, is filled with the reference colour measured
    /// there.
    /// </summary>
    public class DeltaEZone : FeatureRectangle
    {
        readonly Brush m_RegularBrush = new SolidColorBrush(Settings.DeltaEZoneColor);
        readonly Brush m_SelectedBrush = new SolidColorBrush(Settings.DeltaEZoneColorSelected);

        public DeltaEZone(ImageControl imageControl, ShapeActions handler, int id = 0)
            : base(imageControl, handler, id)
        {
            // Each zone gets its own layout, since selecting a zone changes the layout's stroke.
            Layout = new DeltaEZoneShapeLayout { Stroke = m_RegularBrush };
        }

        public override Brush RegularBrush => m_RegularBrush;

        public override Brush SelectedBrush => m_SelectedBrush;

        /// <summary>
        /// Centre of the zone on the canvas, i.e. in reference image pixels.
        /// </summary>
        public Point Center => BoundingBox.Value.Center();

        public Rect ProcessingArea => Center.SquareFromCenter(Settings.ProcessingAreaSize_pixel);

        /// <summary>
        /// Fills the processing area with the colour; the border around it stays transparent.
        /// </summary>
        public void FillProcessingArea(Color color)
        {
            var box = BoundingBox.Value;
            var area = ProcessingArea;
            var drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(box.Size))));
            drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(color), null,
                new RectangleGeometry(new Rect(area.Left - box.Left, area.Top - box.Top, area.Width, area.Height))));
            ((DeltaEZoneShapeLayout)Layout).Fill = new DrawingBrush(drawing);
            RefreshLayout();
        }

        private static DeltaESystemSettings Settings => ServiceExtensions.Settings[SettingsType.DeltaE] as DeltaESystemSettings;

        private class DeltaEZoneShapeLayout : ShapeLayout
        {
            public override Brush Fill { get; set; } = Brushes.Transparent;

            public override double Opacity { get; set; } = 1.0;
        }
    }
}
