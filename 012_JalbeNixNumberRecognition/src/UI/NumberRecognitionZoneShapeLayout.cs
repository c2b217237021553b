namespace JalbeNix.NumberRecognition.UI {
   using System.Windows.Media;
   using ImageUI.WpfControls.Shapes;
   using JalbeNix.NumberRecognition.Configuration;
   using JalbeNix.ServiceRegistry;
   using static JalbeNix.ServiceRegistry.ServiceExtensions;
   using TubeContracts.Configuration;

   /// <summary>
   /// Class defines the layout of the number recognition zone shape for our ImageViewer control.
   /// </summary>
   internal class NumberRecognitionZoneShapeLayout : ShapeLayout {

      /// <summary>
      /// Opacity of the shape.
      /// </summary>
      public override double Opacity { get; set; } = 1.0d;

      private readonly Brush m_Brush;

      /// <summary>
      /// The outline colour is read once from the system settings at construction. Later colour
      /// changes do not affect shapes that already exist.
      /// </summary>
      public NumberRecognitionZoneShapeLayout() {
         var settings = Settings[SettingsType.NumberRecognition] as NumberRecognitionSystemSettings;
         m_Brush = new SolidColorBrush(settings.NumberRecognitionZoneColor);

         // The fill is transparent, so only the coloured outline is drawn and the image inside the
         // zone stays visible.
         Fill = Brushes.Transparent;
         Stroke = m_Brush;
      }

      /// <summary>
      /// Fill BrushType to use for the full shape.
      /// </summary>
      public override Brush Fill { get; set; }

      /// <summary>
      /// Brush to use for the outline of the shape.
      /// </summary>
      public override Brush Stroke { get; set; }
   }
}
