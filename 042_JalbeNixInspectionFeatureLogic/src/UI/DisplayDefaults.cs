/*
 * Label text brushes: white for normal labels, black for selected ones.
 */
using System.Windows.Media;

namespace JalbeNix.InspectionFeatureLogic.UI
{
    public class DisplayDefaults
    {
        public static Brush LabelForegroundBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        public static Brush LabelForegroundBrushSelected = new SolidColorBrush(Color.FromRgb(0, 0, 0));
    }
}
