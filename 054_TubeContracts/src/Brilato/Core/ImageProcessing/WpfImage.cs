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

        /// <summary>
        /// A Bgra32 image filled with <paramref name="color"/>.
        /// </summary>
        public unsafe WpfImage(int width, int height, System.Drawing.Color color) : this(width, height)
        {
            Writeable.Lock();
            for (var y = 0; y < height; y++)
            {
                var line = (int*)((byte*)Writeable.BackBuffer + (long)y * Writeable.BackBufferStride);
                for (var x = 0; x < width; x++)
                    line[x] = color.ToArgb();
            }
            Writeable.AddDirtyRect(new Int32Rect(0, 0, width, height));
            Writeable.Unlock();
        }

        /// <summary>
        /// A System.Drawing bitmap copy of the pixels.
        /// </summary>
        public System.Drawing.Bitmap Bitmap => ((Image)Clone()).Bitmap;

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

        /// <summary>
        /// Saves the pixels as .bmp, .jpg or (any other extension) .png.
        /// </summary>
        public void Save(string fileName)
        {
            using (var copy = (Image)Clone())
            {
                copy.Save(fileName);
            }
        }

        /// <summary>
        /// Copies height lines of width pixels into <paramref name="destination"/> (both Bgra32 or
        /// Bgr32), starting at (destinationX, destinationY), from the source lines starting at
        /// sourceY. Along x the source is read from sourceX on, shifted by sourceXOffset and
        /// stretched by scaling (source pixels per destination pixel); reverse walks both images
        /// to the left. Source columns outside the stripe of stripeWidth pixels that sourceX
        /// starts (reverse: ends) are left black.
        /// </summary>
        public unsafe void CopyPartScaledFixedX(WpfImage destination, int sourceX, int sourceY, int destinationX, int destinationY, int width, int height,
            double scaling, bool reverse, int sourceXOffset, int stripeWidth)
        {
            int direction = reverse ? -1 : 1;
            int stripeStart = reverse ? sourceX - stripeWidth + 1 : sourceX;
            destination.Writeable.Lock();
            Writeable.Lock();
            try
            {
                for (int y = 0; y < height; y++)
                {
                    int sy = sourceY + y, dy = destinationY + y;
                    if (sy < 0 || sy >= Height || dy < 0 || dy >= destination.Height)
                    {
                        continue;
                    }

                    var sourceLine = (int*)((byte*)Writeable.BackBuffer + (long)sy * Writeable.BackBufferStride);
                    var destinationLine = (int*)((byte*)destination.Writeable.BackBuffer + (long)dy * destination.Writeable.BackBufferStride);
                    for (int x = 0; x < width; x++)
                    {
                        int dx = destinationX + direction * x;
                        if (dx < 0 || dx >= destination.Width)
                        {
                            continue;
                        }

                        int sx = sourceX + direction * (sourceXOffset + (int)(x * scaling));
                        bool inStripe = sx >= stripeStart && sx < stripeStart + stripeWidth && sx >= 0 && sx < Width;
                        destinationLine[dx] = inStripe ? sourceLine[sx] : unchecked((int)0xFF000000);
                    }
                }

                destination.Writeable.AddDirtyRect(new Int32Rect(0, 0, destination.Width, destination.Height));
            }
            finally
            {
                Writeable.Unlock();
                destination.Writeable.Unlock();
            }
        }
    }
}
