using Brilato.Core.ImageProcessing;
using ImageUI.WpfControls;

namespace JalbeNix.InspectionFeatureLogic.Logic
{
    /// <summary>
    /// Base of a feature's zone list: builds its zones from the settings, either with editor shapes
    /// on an image control or, for inspection only, from the reference images alone.
    /// </summary>
    public abstract class ShapeControlBase
    {
        public abstract int CurrentNumberOfZones { get; }

        public abstract bool HasOneSelectedZone { get; }

        public abstract void ZonesFromSettings(ImageControl imageControl);

        public abstract void ZonesFromSettings(WpfImage referenceImage, WpfImage referenceImageCalibrated);
    }
}
