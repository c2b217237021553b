using Brilato.Core;
using Native;
using TubeContracts.Inspection;

namespace JalbeNix.QLink
{
    /// <summary>
    /// The defect image buffers of the QLink viewers: defect and reference image (4 bytes per
    /// pixel) and the defect mask (one byte per pixel, 255 marks a defect), sized to the repeat or
    /// defect file being viewed.
    /// </summary>
    public class RewinderImageBuffer : DefectImageBuffers
    {
        private readonly string m_Description;

        public RewinderImageBuffer(int rowHeight, int colWidth, string aDescription)
            : base(new ExclusiveNativeBuffer(aDescription + ".CroppedDefectMask", colWidth, rowHeight, 1),
                   new ExclusiveNativeBuffer(aDescription + ".CroppedDefectImage", colWidth, rowHeight),
                   new ExclusiveNativeBuffer(aDescription + ".CroppedReferenceImage", colWidth, rowHeight))
        {
            m_Description = aDescription;
        }

        /// <summary>
        /// The lanes of the loaded roll the images are cut to; null when no roll is loaded.
        /// </summary>
        public LaneType? CropLanes { get; set; }

        /// <summary>
        /// Reallocates the buffers when the size changes; their contents are dropped.
        /// </summary>
        public void UpdateSize(int width, int height)
        {
            if (width == CroppedDefectImage.Width && height == CroppedDefectImage.Height)
            {
                return;
            }
            CroppedDefectMask.Dispose();
            CroppedDefectImage.Dispose();
            CroppedReferenceImage.Dispose();
            CroppedDefectMask = new ExclusiveNativeBuffer(m_Description + ".CroppedDefectMask", width, height, 1);
            CroppedDefectImage = new ExclusiveNativeBuffer(m_Description + ".CroppedDefectImage", width, height);
            CroppedReferenceImage = new ExclusiveNativeBuffer(m_Description + ".CroppedReferenceImage", width, height);
        }
    }
}
