using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace Brilato.Core.ImageProcessing
{
    /// <summary>
    /// An image held in a GDI+ bitmap: 8 bit gray (indexed, gray palette) or 32 bit BGRA.
    /// </summary>
    public partial class Image : IDisposable
    {
        /// <summary>
        /// Loads an image file. Gray files stay 8 bit; every other format is turned into 32 bit BGRA.
        /// Width and height 0 keep the file's own size, the only size the callers ask for.
        /// </summary>
        public Image(string fileName, int width, int height)
        {
            if (width != 0 || height != 0)
            {
                throw new NotSupportedException("Only the file's own size (0, 0) is supported.");
            }

            using (var file = new Bitmap(fileName))
            {
                m_bitmap = Copy(file);
            }
            FileName = fileName;
            Name = System.IO.Path.GetFileNameWithoutExtension(fileName);
        }

        /// <summary>
        /// Shares the pixels of a 32 bit or 8 bit gray bitmap, so writing to the image writes to the
        /// bitmap, which stays the caller's. Any other format is copied the way a file is loaded.
        /// </summary>
        public Image(Bitmap bitmap, string name)
        {
            var shareable = bitmap.PixelFormat == PixelFormat.Format32bppArgb || bitmap.PixelFormat == PixelFormat.Format32bppRgb
                || bitmap.PixelFormat == PixelFormat.Format8bppIndexed && bitmap.Palette.Entries.All(c => c.R == c.G && c.G == c.B);
            m_bitmap = shareable ? bitmap : Copy(bitmap);
            m_shared = shareable;
            Name = name;
        }

        private static Bitmap Copy(Bitmap source)
        {
            var rectangle = new Rectangle(0, 0, source.Width, source.Height);
            if (source.PixelFormat == PixelFormat.Format8bppIndexed && source.Palette.Entries.All(c => c.R == c.G && c.G == c.B))
            {
                return source.Clone(rectangle, PixelFormat.Format8bppIndexed);
            }

            var copy = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(copy))
            {
                g.DrawImage(source, rectangle);
            }
            return copy;
        }

        /// <summary>
        /// Creates a black image; a color one is fully transparent until <see cref="SetAlpha"/>.
        /// The conversion and editing flags concern images assigned later, which no caller does yet.
        /// </summary>
        public Image(int width, int height, bool isGray, string name, bool convertToGrayAutomatically = false, bool convertToColorAutomatically = false, bool editingEnabled = false)
        {
            Name = name;
            m_bitmap = new Bitmap(width, height, isGray ? PixelFormat.Format8bppIndexed : PixelFormat.Format32bppArgb);
            if (isGray)
            {
                var palette = m_bitmap.Palette;
                for (var i = 0; i < 256; i++)
                {
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                }
                m_bitmap.Palette = palette;
            }
        }

        /// <summary>
        /// Copies a 32 bit BGRA buffer of width * 4 bytes per line kept as a ring buffer: image line y
        /// is buffer line (y + topLine) &amp; rowMask.
        /// </summary>
        public unsafe Image(IntPtr buffer, int width, int height, long topLine, long rowMask, string name)
            : this(width, height, false, name, false, false)
        {
            var data = Lock();
            try
            {
                for (var y = 0; y < height; y++)
                {
                    Buffer.MemoryCopy((byte*)buffer + ((y + topLine) & rowMask) * width * 4L, (byte*)data.Scan0 + (long)y * data.Stride, data.Stride, width * 4L);
                }
            }
            finally
            {
                Unlock(data);
            }
        }

        /// <summary>
        /// Copies a buffer of width * 4 bytes per line (BGRA) or width bytes per line (gray).
        /// </summary>
        public unsafe Image(IntPtr buffer, int width, int height, bool isGray, string name)
            : this(width, height, isGray, name, false, false)
        {
            var lineBytes = isGray ? width : width * 4L;
            var data = Lock();
            try
            {
                for (var y = 0; y < height; y++)
                {
                    Buffer.MemoryCopy((byte*)buffer + y * lineBytes, (byte*)data.Scan0 + (long)y * data.Stride, data.Stride, lineBytes);
                }
            }
            finally
            {
                Unlock(data);
            }
        }

        public bool IsGray => m_bitmap.PixelFormat == PixelFormat.Format8bppIndexed;

        public int Width => m_bitmap.Width;

        public int Height => m_bitmap.Height;

        /// <summary>
        /// Locks all pixels for reading and writing; every Lock needs its Unlock.
        /// </summary>
        public BitmapData Lock()
        {
            return m_bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadWrite, m_bitmap.PixelFormat);
        }

        public void Unlock(BitmapData bitmapData)
        {
            m_bitmap.UnlockBits(bitmapData);
        }

        /// <summary>
        /// Sets the alpha byte of every pixel of a color image; gray images have none.
        /// </summary>
        public unsafe void SetAlpha(byte alpha = 255)
        {
            if (IsGray)
            {
                return;
            }

            var data = Lock();
            try
            {
                for (var y = 0; y < Height; y++)
                {
                    var line = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (var x = 0; x < Width; x++)
                    {
                        line[x * 4 + 3] = alpha;
                    }
                }
            }
            finally
            {
                Unlock(data);
            }
        }

        /// <summary>
        /// Copies <paramref name="lines"/> lines from <paramref name="startLine"/> on to <paramref name="destination"/>,
        /// continuing at the top when the bottom is reached. Each line copies as many bytes as the shorter of
        /// both strides holds.
        /// </summary>
        public unsafe void CopyLines(IntPtr destination, int startLine, int lines, int destinationStride)
        {
            var data = Lock();
            try
            {
                var count = Math.Min(Math.Abs(data.Stride), destinationStride);
                for (var i = 0; i < lines; i++)
                {
                    var source = (byte*)data.Scan0 + (long)((startLine + i) % Height) * data.Stride;
                    Buffer.MemoryCopy(source, (byte*)destination + (long)i * destinationStride, count, count);
                }
            }
            finally
            {
                Unlock(data);
            }
        }

        /// <summary>
        /// The extension picks the format: .bmp, .jpg/.jpeg, else PNG.
        /// </summary>
        public void Save(string fileName)
        {
            var extension = System.IO.Path.GetExtension(fileName).ToLowerInvariant();
            m_bitmap.Save(fileName, extension == ".bmp" ? ImageFormat.Bmp : extension == ".jpg" || extension == ".jpeg" ? ImageFormat.Jpeg : ImageFormat.Png);
        }

        public void Dispose()
        {
            if (!m_shared)
            {
                m_bitmap.Dispose();
            }
        }

        private readonly Bitmap m_bitmap;

        private readonly bool m_shared;
    }
}
