/*
 * Draws a number-recognition zone as a FeatureRectangle whose normal and selected brushes come
 * from the zone colors in the number-recognition system settings. Everything else comes from the
 * base class.
 */
using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.ServiceRegistry;
using System.Windows.Media;
using TubeContracts.Configuration;

namespace JalbeNix.NumberRecognition.UI
{
    /// <summary>
    /// Zone representation.
    /// </summary>
    public class NumberRecognitionZone : FeatureRectangle
    {
        /// <summary>
        /// Each brush is made once per zone, from the color in settings at that moment, so a later
        /// color change in settings does not affect zones that already exist.
        /// </summary>
        private readonly Brush m_RegularBrush = new SolidColorBrush(Settings.NumberRecognitionZoneColor);

        private readonly Brush m_SelectedBrush = new SolidColorBrush(Settings.NumberRecognitionZoneColorSelected);

        /// <summary>
        /// Looks the settings up in the registry on every access; it is used only by the brush
        /// initializers.
        /// </summary>
        private static NumberRecognitionSystemSettings Settings => ServiceExtensions.Settings[SettingsType.NumberRecognition] as NumberRecognitionSystemSettings;

        public override Brush RegularBrush => m_RegularBrush;

        public override Brush SelectedBrush => m_SelectedBrush;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberRecognitionZone"/> class.
        /// </summary>
        /// <param name="imageControl">The image control.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="id">The identifier.</param>
        public NumberRecognitionZone(ImageControl imageControl, ShapeActions handler, int id = 0)
            : base(imageControl, handler, id)
        {
        }
    }
}
