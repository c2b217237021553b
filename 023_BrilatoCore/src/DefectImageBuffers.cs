using Native;

namespace Brilato.Core
{
    /// <summary>
    /// The buffers a defect selected on the roll map is read into: the cropped defect image, its
    /// defect mask and the matching part of the reference image.
    /// </summary>
    public class DefectImageBuffers
    {
        public DefectImageBuffers(ExclusiveNativeBuffer croppedDefectMask, ExclusiveNativeBuffer croppedDefectImage, ExclusiveNativeBuffer croppedReferenceImage)
        {
            CroppedDefectMask = croppedDefectMask;
            CroppedDefectImage = croppedDefectImage;
            CroppedReferenceImage = croppedReferenceImage;
        }

        public ExclusiveNativeBuffer CroppedDefectMask { get; protected set; }

        public ExclusiveNativeBuffer CroppedDefectImage { get; protected set; }

        public ExclusiveNativeBuffer CroppedReferenceImage { get; protected set; }
    }
}
