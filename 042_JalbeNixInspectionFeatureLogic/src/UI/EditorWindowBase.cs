/*
 * Base zone editor window exposing its displayed bitmap and whether the user accepted.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace JalbeNix.InspectionFeatureLogic.UI
{
    public abstract class EditorWindowBase : Window
    {
        public abstract WriteableBitmap Source { get; set; }

        public bool HasAccepted { get; set; }
    }
}
