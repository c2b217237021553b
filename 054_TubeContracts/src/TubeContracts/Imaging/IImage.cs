using System.Drawing;

namespace TubeContracts.Imaging
{
    /// <summary>
    /// Pixel access is through Lock, which must be paired with UnLock.
    /// </summary>
    public interface IImage
    {
        int Width { get; }
        int Height { get; }
        bool IsGray { get; }

        /// <summary>
        /// Every Lock must end with UnLock on the same data, or the pixels stay locked.
        /// </summary>
        IImagePointerData Lock();
        void UnLock(IImagePointerData ip);

        /// <summary>
        /// Generates a clone of the object
        /// </summary>
        /// <remarks>
        /// The clone will be an image
        /// that is not owned by the driver. 
        /// </remarks>
        /// <returns>
        /// The clone.
        /// </returns>
        IImage Clone();

        /// <summary>
        /// A System.Drawing view of the image.
        /// </summary>
        Bitmap Bitmap { get; }

        /// <summary>
        /// The file format follows from the file name.
        /// </summary>
        void Save(string fileName);
    }
}
