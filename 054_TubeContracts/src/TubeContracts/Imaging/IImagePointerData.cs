using System;

namespace TubeContracts.Imaging
{
    /// <summary>
    /// Addresses pixel rows as Pointer + y * ImageStride + x * BytesPerPixel.
    /// </summary>
    public interface IImagePointerData
    {
        /// <summary>
        /// Gets the pixel pointer
        /// </summary>
        /// <remarks>
        /// To read or write pixel data
        /// this pointer can be passed to
        /// memcopy or similar methods.
        /// </remarks>
        IntPtr Pointer { get; }

        /// <summary>
        /// Gets the width of the image in pixels
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Gets the height of the image in pixels
        /// </summary>
        int Height { get; }

        /// <summary>
        /// The width of an image line in bytes including the padding bytes in DWORD alignment
        /// </summary>
        int ImageStride { get; }

        /// <summary>
        /// The of the image bytes per pixel
        /// </summary>
        int BytesPerPixel { get; }

        /// <summary>
        /// The lock object to be used for locking the object accessed by Pointer
        /// </summary>
        object LockObject { get; }
    }
}
