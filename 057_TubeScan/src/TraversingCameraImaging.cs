using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using TubeContracts.Enums;

namespace TubeScan
{
    /// <summary>
    /// A camera resolution in millimetres per pixel.
    /// </summary>
    public class Resolution
    {
        public Resolution(double millimeterPerPixel)
        {
            MillimeterPerPixel = millimeterPerPixel;
        }

        public double MillimeterPerPixel { get; }

        /// <summary>
        /// A position in (fractional) pixels as millimetres.
        /// </summary>
        public double FromSubPixelToMillimeter(double subPixel)
        {
            return subPixel * MillimeterPerPixel;
        }
    }

    /// <summary>
    /// Converts pixel sizes of one camera into pixels of another by the ratio of their resolutions.
    /// </summary>
    public class Transposer
    {
        private readonly double m_Factor;

        public Transposer(Resolution from, Resolution to)
        {
            m_Factor = from.MillimeterPerPixel / to.MillimeterPerPixel;
        }

        public int Convert(int pixels)
        {
            return (int)System.Math.Round(pixels * m_Factor);
        }

        public Rect Convert(Rect rect)
        {
            return new Rect(rect.X * m_Factor, rect.Y * m_Factor, rect.Width * m_Factor, rect.Height * m_Factor);
        }
    }

    public static class ImageAreaTransformation
    {
        /// <summary>
        /// True for a quarter turn either way, which swaps width and height.
        /// </summary>
        public static bool IsLateralImageRotation(Rotation4 rotation)
        {
            return rotation == Rotation4.Rotation90 || rotation == Rotation4.Rotation270;
        }
    }

    public static class ImageFileHandler
    {
        public static void SaveBmp(BitmapSource image, string fileName)
        {
            Save(new BmpBitmapEncoder(), image, fileName);
        }

        internal static void Save(BitmapEncoder encoder, BitmapSource image, string fileName)
        {
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = File.Create(fileName))
                encoder.Save(stream);
        }
    }

    public static class ImageFileWriter
    {
        public static void SaveWriteableAsPng(WriteableBitmap image, string fileName)
        {
            ImageFileHandler.Save(new PngBitmapEncoder(), image, fileName);
        }
    }
}
