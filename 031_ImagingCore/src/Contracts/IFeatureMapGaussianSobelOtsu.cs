using System;
using System.Drawing;

namespace ImagingCore.Contracts
{
    public interface IFeatureMapGaussianSobelOtsu
    {
        /// <summary>
        /// Gray conversion, blur, Sobel, Otsu, edge dilation/fill and optional extension; the map
        /// is copied to the dword buffer or added to addToImagePointer.
        /// </summary>
        unsafe void Process(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, Point offset, long topLine, long rowMask, void* featureMapBytePointer, void* featureMapDWordPointer, void* addToImagePointer);
        void Process(nint sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, Point offset, long topLine, long rowMask, nint featureMapBytePointer, nint featureMapDWordPointer, nint addToImagePointer);
    }
}
