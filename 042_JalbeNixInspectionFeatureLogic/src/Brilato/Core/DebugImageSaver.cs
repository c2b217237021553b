using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using Brilato.Core.ImageProcessing;
using Native;
using Image = Brilato.Core.ImageProcessing.Image;

namespace Brilato.Core
{
    /// <summary>
    /// Writes debug images into one directory while DoSave is set; it is fixed at construction, so
    /// a changed setting needs a new saver. The file name's extension picks the format (.bmp, .jpg,
    /// else PNG).
    /// </summary>
    public class DebugImageSaver
    {
        private readonly string m_directory;

        public DebugImageSaver(string directory, bool doSave)
        {
            m_directory = directory;
            DoSave = doSave;
        }

        public bool DoSave { get; }

        public void SaveFromImage(Image image, string fileName)
        {
            if (DoSave)
                image.Save(PathOf(fileName));
        }

        public void SaveFromBitmap(Bitmap bitmap, string fileName)
        {
            if (!DoSave)
                return;
            using (var image = new Image(bitmap, fileName))
            {
                image.Save(PathOf(fileName));
            }
        }

        public void SaveFromBuffer(ExclusiveNativeBuffer buffer, string fileName, bool fullHeight, bool transparency)
        {
            if (!DoSave)
                return;
            using (var bitmap = buffer.ToBitmap(fullHeight, transparency: transparency))
            {
                SaveFromBitmap(bitmap, fileName);
            }
        }

        public void SaveFromWriteableBitmap(WriteableBitmap bitmap, string fileName)
        {
            if (!DoSave)
                return;
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            BitmapEncoder encoder = extension == ".bmp" ? new BmpBitmapEncoder()
                : extension == ".jpg" || extension == ".jpeg" ? new JpegBitmapEncoder()
                : (BitmapEncoder)new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(PathOf(fileName)))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// Deletes the images saved so far; a saver that does not save touches nothing.
        /// </summary>
        public void ClearDirectory()
        {
            if (!DoSave || !Directory.Exists(m_directory))
                return;
            foreach (var file in Directory.GetFiles(m_directory))
            {
                File.Delete(file);
            }
        }

        private string PathOf(string fileName)
        {
            Directory.CreateDirectory(m_directory);
            return Path.Combine(m_directory, fileName);
        }
    }
}
