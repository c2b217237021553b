using System;
using System.Drawing;

namespace ImagingCore.Contracts
{
    public interface IRegistration
    {
        /// <summary>
        /// Stores the reference roi as 8-bit gray (and a half-size copy for a coarse search when
        /// doDownSampling) for the Process overload that takes only the live image.
        /// </summary>
        void InitDownSampling(nint referenceImagePointer, int referenceImageStride, Size referenceImageSize, Rectangle roi, Size searchSize, bool isGray, bool doDownSampling = true);

        /// <summary>
        /// Finds where the reference roi lies in the live image within +/- searchSize; offset is
        /// the shift of the match from roi, quality 1 for a perfect match.
        /// </summary>
        void Process(nint referenceImagePointer, nint liveImagePointer, Size imageSize, Rectangle roi, Size searchSize, long topLine, long rowMask, out Point offset, out double quality);
        void Process(nint liveImagePointer, int liveImageStride, Size liveImageSize, Rectangle roi, Size searchSize, long topLine, long rowMask, bool isGray, out Point offset, out double quality);

        /// <summary>
        /// 8-bit reference roi searched in the 8-bit live image around startOffset.
        /// </summary>
        void ProcessGray8(nint referenceImagePointer, int referenceImageStride, Size referenceImageSize, Rectangle referenceRoi,
            nint liveImagePointer, int liveImageStride, Size liveImageSize, Point startOffset, Size searchSize, long topLine, long rowMask,
            out Point offset, out double quality);
    }
}
