using System.Drawing;

namespace JalbeNix.InspectionFeatureLogic
{
    public abstract partial class InspectionFeatureService
    {
        /// <summary>
        /// Shows the feature's zone editor as a dialog at the given place and size.
        /// </summary>
        public override void OpenEditor(Size windowSize, Point location)
        {
            OpenEditor(windowSize, location, EditorWindow, EditorWindow.HasAccepted);
        }
    }
}
