using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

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

        public WriteableBitmap Writeable { get; }

        public int Width => Writeable.PixelWidth;

        public int Height => Writeable.PixelHeight;
    }
}
