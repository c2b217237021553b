using System;
using System.Drawing;
using TubeContracts.Imaging;

namespace Brilato.Core.ImageProcessing
{
    /// <summary>
    /// Locks the pixels of an <see cref="Image"/> or a <see cref="WpfImage"/> for pointer access
    /// until it is disposed.
    /// </summary>
    public unsafe class ImagePointer : IImagePointerData, IDisposable
    {
        private Action unlock;

        public ImagePointer(Image image)
        {
            var data = image.Lock();
            Pointer = data.Scan0;
            ImageStride = data.Stride;
            BytesPerPixel = image.IsGray ? 1 : 4;
            Width = image.Width;
            Height = image.Height;
            LockObject = image;
            unlock = () => image.Unlock(data);
        }

        public ImagePointer(WpfImage image)
        {
            // The WPF calls stay in lambdas, so the Image path never touches WPF types.
            Action<WpfImage> lockWpf = wpf =>
            {
                wpf.Writeable.Lock();
                Pointer = wpf.Writeable.BackBuffer;
                ImageStride = wpf.Writeable.BackBufferStride;
                BytesPerPixel = (wpf.Writeable.Format.BitsPerPixel + 7) / 8;
                Width = wpf.Width;
                Height = wpf.Height;
            };
            lockWpf(image);
            LockObject = image;
            unlock = () => image.Writeable.Unlock();
        }

        /// <summary>
        /// Address of the first pixel of the first line.
        /// </summary>
        public IntPtr Pointer { get; private set; }

        /// <summary>
        /// Bytes per line.
        /// </summary>
        public int ImageStride { get; private set; }

        public int BytesPerPixel { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// The image whose pixels are locked.
        /// </summary>
        public object LockObject { get; private set; }

        /// <summary>
        /// Address of the pixel at <paramref name="location"/>.
        /// </summary>
        public byte* GetLocationPointer(Point location)
        {
            return (byte*)Pointer + (long)location.Y * ImageStride + (long)location.X * BytesPerPixel;
        }

        public void Dispose()
        {
            unlock?.Invoke();
            unlock = null;
        }
    }
}
