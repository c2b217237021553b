using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Brilato.Core.ImageProcessing
{
    public partial class Image
    {
        /// <summary>
        /// Shares the pixels of a 32 bit WPF image (its back buffer), so the image is only valid
        /// while the WPF image lives.
        /// </summary>
        public Image(WpfImage image)
        {
            m_bitmap = new Bitmap(image.Width, image.Height, image.Writeable.BackBufferStride, PixelFormat.Format32bppArgb, image.Writeable.BackBuffer);
            Name = string.Empty;
        }

        /// <summary>
        /// Copies the sourceRectangle of a 32 bit BGRA buffer with sourceWidth pixels per line into
        /// the destinationRectangle of this color image; the smaller of the two sizes is copied.
        /// </summary>
        public unsafe void CopyFromColored(IntPtr source, Rectangle sourceRectangle, Rectangle destinationRectangle, int sourceWidth)
        {
            int width = Math.Min(sourceRectangle.Width, Math.Min(destinationRectangle.Width, Width - destinationRectangle.X));
            int height = Math.Min(sourceRectangle.Height, Math.Min(destinationRectangle.Height, Height - destinationRectangle.Y));
            if (width <= 0 || height <= 0)
            {
                return;
            }

            var data = Lock();
            try
            {
                for (int y = 0; y < height; y++)
                {
                    var from = (byte*)source + ((long)(sourceRectangle.Y + y) * sourceWidth + sourceRectangle.X) * 4;
                    var to = (byte*)data.Scan0 + (long)(destinationRectangle.Y + y) * data.Stride + destinationRectangle.X * 4L;
                    Buffer.MemoryCopy(from, to, width * 4L, width * 4L);
                }
            }
            finally
            {
                Unlock(data);
            }
        }

        /// <summary>
        /// Copies the pixels into a color image of the same size.
        /// </summary>
        public void CopyToColored(Image destination)
        {
            var data = destination.Lock();
            try
            {
                CopyToColored(data.Scan0);
            }
            finally
            {
                destination.Unlock(data);
            }
        }

        /// <summary>
        /// Copies the pixels into a 32 bit BGRA buffer of Width * 4 bytes per line; gray pixels
        /// become gray BGRA pixels.
        /// </summary>
        public unsafe void CopyToColored(IntPtr destination)
        {
            var data = Lock();
            try
            {
                for (int y = 0; y < Height; y++)
                {
                    var from = (byte*)data.Scan0 + (long)y * data.Stride;
                    var to = (uint*)destination + (long)y * Width;
                    if (IsGray)
                    {
                        for (int x = 0; x < Width; x++)
                        {
                            to[x] = 0xFF000000u | (uint)(from[x] * 0x010101);
                        }
                    }
                    else
                    {
                        Buffer.MemoryCopy(from, to, Width * 4L, Width * 4L);
                    }
                }
            }
            finally
            {
                Unlock(data);
            }
        }
    }
}
