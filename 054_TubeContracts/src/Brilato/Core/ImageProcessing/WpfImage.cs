using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TubeContracts.Imaging;

namespace Brilato.Core.ImageProcessing
{
    /// <summary>
    /// An image held in a WPF WriteableBitmap, Gray8 or Bgra32 like the <see cref="Image"/> it is made from.
    /// </summary>
    public class WpfImage
    {
        /// <summary>
        /// Copies the pixels of <paramref name="image"/>; both images stay independent afterwards.
        /// </summary>
        public WpfImage(Image image)
        {
            Writeable = new WriteableBitmap(image.Width, image.Height, 96, 96, image.IsGray ? PixelFormats.Gray8 : PixelFormats.Bgra32, null);
            var data = image.Lock();
            try
            {
                Writeable.WritePixels(new Int32Rect(0, 0, image.Width, image.Height), data.Scan0, data.Stride * image.Height, data.Stride);
            }
            finally
            {
                image.Unlock(data);
            }
        }

        /// <summary>
        /// A transparent black Bgra32 image.
        /// </summary>
        public WpfImage(int width, int height)
        {
            Writeable = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
        }

        /// <summary>
        /// Copies the pixels of <paramref name="image"/>, converted to <paramref name="format"/>.
        /// </summary>
        public WpfImage(Image image, PixelFormat format) : this(image)
        {
            if (Writeable.Format != format)
                Writeable = new WriteableBitmap(new FormatConvertedBitmap(Writeable, format, null, 0));
        }

        /// <summary>
        /// Uses the bitmap itself, without copying.
        /// </summary>
        public WpfImage(WriteableBitmap writeable)
        {
            Writeable = writeable;
        }

        public WriteableBitmap Writeable { get; }

        public void Lock() => Writeable.Lock();

        public void Unlock() => Writeable.Unlock();

        /// <summary>
        /// A System.Drawing copy of the pixels.
        /// </summary>
        public unsafe IImage Clone()
        {
            var gray = Writeable.Format == PixelFormats.Gray8;
            var copy = new Image(Width, Height, gray, string.Empty, false, false);
            var data = copy.Lock();
            try
            {
                Writeable.CopyPixels(new Int32Rect(0, 0, Width, Height), data.Scan0, data.Stride * Height, data.Stride);
            }
            finally
            {
                copy.Unlock(data);
            }
            return copy;
        }

        public int Width => Writeable.PixelWidth;

        public int Height => Writeable.PixelHeight;

        /// <summary>
        /// A Bgra32 image of the same size, transparent black or, when not <paramref name="transparent"/>, opaque black.
        /// </summary>
        public WpfImage NewEmpty(bool transparent)
        {
            var image = new WpfImage(Width, Height);
            if (!transparent)
                image.SetAlpha(255);
            return image;
        }

        /// <summary>
        /// A copy of the given region.
        /// </summary>
        public WpfImage Crop(int x, int y, int width, int height)
        {
            return new WpfImage(new WriteableBitmap(new CroppedBitmap(Writeable, new Int32Rect(x, y, width, height))));
        }

        /// <summary>
        /// Copies the pixels of <paramref name="image"/> to the location of <paramref name="rect"/>.
        /// </summary>
        public void DrawImage(WpfImage image, System.Drawing.Rectangle rect)
        {
            var stride = image.Width * ((image.Writeable.Format.BitsPerPixel + 7) / 8);
            var pixels = new byte[stride * image.Height];
            image.Writeable.CopyPixels(pixels, stride, 0);
            Writeable.WritePixels(new Int32Rect(rect.X, rect.Y, image.Width, image.Height), pixels, stride, 0);
        }

        /// <summary>
        /// Sets the alpha byte of every pixel of a Bgra32 image.
        /// </summary>
        public unsafe void SetAlpha(byte alpha = 255)
        {
            Writeable.Lock();
            var line = (byte*)Writeable.BackBuffer;
            for (var y = 0; y < Height; y++, line += Writeable.BackBufferStride)
            {
                for (var x = 0; x < Width; x++)
                {
                    line[x * 4 + 3] = alpha;
                }
            }
            Writeable.AddDirtyRect(new Int32Rect(0, 0, Width, Height));
            Writeable.Unlock();
        }
    }
}
