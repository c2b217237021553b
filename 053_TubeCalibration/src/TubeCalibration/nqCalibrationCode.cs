using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using nqCalibrationCode;

namespace nqCalibrationCode
{
    /// <summary>
    /// How close the brightest pixel of an averaged image comes to the top of the 8 bit range.
    /// </summary>
    public enum SaturationTypes
    {
        NotSaturated,
        AlmostSaturated,
        Saturated
    }
}

namespace TubeCalibration
{
    /// <summary>
    /// Pixel work of the calibration window on 32 bit BGRA buffers (4 bytes per pixel, width * 4
    /// bytes per line): summing frames for the average, finding saturated pixels and the edges
    /// of the stripe borders.
    /// </summary>
    internal static class nqCalibrationCode
    {
        /// <summary>
        /// Register address flags of the uEye I2C calls (is_WriteI2C / is_ReadI2C).
        /// </summary>
        public static class AddressingType_I2CCommand
        {
            /// <summary>
            /// The register address is 16 bits wide (IS_I2C_16_BIT_REGISTER).
            /// </summary>
            public const int at_16BitRegister = 0x10000000;

            /// <summary>
            /// The device has no register address (IS_I2C_0_BIT_REGISTER).
            /// </summary>
            public const int at_NoRegister = 0x20000000;

            /// <summary>
            /// The registers of the main controller are 16 bit registers; kept shifted up by 8
            /// bits, so (value &gt;&gt; 8) + controller address gives the I2C register address.
            /// </summary>
            public const long at_MainController_16bitReg = (long)at_16BitRegister << 8;
        }

        /// <summary>
        /// Each channel is summed in its own 16 bit lane of a pixel's sum (blue bits 0-15, green
        /// 16-31, red 32-47, alpha 48-63), so up to 257 frames fit without overflow.
        /// </summary>
        private const int LaneBits = 16;

        /// <summary>
        /// A channel at this value counts as saturated, one between the given maximum and this as
        /// almost saturated.
        /// </summary>
        private const byte SaturatedValue = 255;

        /// <summary>
        /// Adds a frame of width x height BGRA pixels to the sums: frame pixel (x, y) goes to
        /// sumImage[y + yOffset, x + xOffset].
        /// </summary>
        public static unsafe void ImageAdd(ulong[,] sumImage, IntPtr frame, int width, int height, int xOffset, int yOffset)
        {
            var pixels = (uint*)frame;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    uint p = pixels[(long)y * width + x];
                    sumImage[y + yOffset, x + xOffset] += (p & 0xFF)
                        | (ulong)((p >> 8) & 0xFF) << LaneBits
                        | (ulong)((p >> 16) & 0xFF) << (2 * LaneBits)
                        | (ulong)(p >> 24) << (3 * LaneBits);
                }
            }
        }

        /// <summary>
        /// Writes the average of count summed frames into lines yOffset to yOffset + height of the
        /// BGRA image at destination (width pixels per line). The alpha channel is set opaque.
        /// </summary>
        public static unsafe void ImageDivide(IntPtr destination, ulong[,] sumImage, int width, int height, int count, int yOffset)
        {
            var pixels = (uint*)destination;
            for (int y = yOffset; y < yOffset + height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    ulong sum = sumImage[y, x];
                    uint blue = (uint)((sum & 0xFFFF) / (ulong)count);
                    uint green = (uint)(((sum >> LaneBits) & 0xFFFF) / (ulong)count);
                    uint red = (uint)(((sum >> (2 * LaneBits)) & 0xFFFF) / (ulong)count);
                    pixels[(long)y * width + x] = 0xFF000000 | red << 16 | green << 8 | blue;
                }
            }
        }

        /// <summary>
        /// Marks the pixels of a BGRA image whose brightest channel is above maxUnsaturatedValue:
        /// orange where it is almost saturated, red where a channel reaches 255. Returns the worst
        /// state found.
        /// </summary>
        public static unsafe SaturationTypes DetectAndWritePixelsSaturation(IntPtr image, int width, int height, byte maxUnsaturatedValue)
        {
            var result = SaturationTypes.NotSaturated;
            var pixels = (uint*)image;
            for (long i = 0; i < (long)width * height; i++)
            {
                uint p = pixels[i];
                uint max = Math.Max(p & 0xFF, Math.Max((p >> 8) & 0xFF, (p >> 16) & 0xFF));
                if (max >= SaturatedValue)
                {
                    pixels[i] = 0xFFFF0000;
                    result = SaturationTypes.Saturated;
                }
                else if (max > maxUnsaturatedValue)
                {
                    pixels[i] = 0xFFFF8000;
                    if (result == SaturationTypes.NotSaturated)
                    {
                        result = SaturationTypes.AlmostSaturated;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the strongest brightness step on a vertical line: the gray values of the columns
        /// x - radiusX to x + radiusX (at most lineWidth columns) are averaged on each of length
        /// lines, starting radiusY lines above line imageHeight / 2 + y. edgeY is the sub-pixel
        /// position of the step relative to that line (positive downwards), magnitude its size in
        /// gray values per line. The upper border is searched from the top, the lower one (isRight)
        /// from the bottom; of equal steps the first one found counts.
        /// </summary>
        public static unsafe void GetGradient(int radiusY, int length, int radiusX, int lineWidth, IntPtr image, int imageWidth, int imageHeight,
            int x, int y, bool isRight, out double magnitude, out double edgeY)
        {
            magnitude = 0;
            edgeY = 0;

            int centerY = imageHeight / 2 + y;
            int firstLine = centerY - radiusY;
            int firstColumn = Math.Max(0, x - radiusX);
            int lastColumn = Math.Min(imageWidth - 1, Math.Min(x + radiusX, firstColumn + lineWidth - 1));
            if (firstLine < 0 || firstLine + length > imageHeight || firstColumn > lastColumn)
            {
                return;
            }

            var pixels = (uint*)image;
            var profile = new double[length];
            for (int i = 0; i < length; i++)
            {
                double sum = 0;
                for (int c = firstColumn; c <= lastColumn; c++)
                {
                    uint p = pixels[(long)(firstLine + i) * imageWidth + c];
                    sum += ((p & 0xFF) + ((p >> 8) & 0xFF) + ((p >> 16) & 0xFF)) / 3.0;
                }
                profile[i] = sum / (lastColumn - firstColumn + 1);
            }

            // gradient[i] lies between profile lines i and i + 1.
            var gradient = new double[length - 1];
            for (int i = 0; i < gradient.Length; i++)
            {
                gradient[i] = Math.Abs(profile[i + 1] - profile[i]);
            }

            int best = -1;
            for (int n = 0; n < gradient.Length; n++)
            {
                int i = isRight ? gradient.Length - 1 - n : n;
                if (best < 0 || gradient[i] > gradient[best])
                {
                    best = i;
                }
            }

            if (best < 0)
            {
                return;
            }

            // A parabola through the maximum and its neighbours gives the sub-pixel position.
            double shift = 0;
            if (best > 0 && best < gradient.Length - 1)
            {
                double denominator = gradient[best - 1] - 2 * gradient[best] + gradient[best + 1];
                if (denominator != 0)
                {
                    shift = 0.5 * (gradient[best - 1] - gradient[best + 1]) / denominator;
                }
            }

            magnitude = gradient[best];
            edgeY = firstLine + best + 0.5 + shift - centerY;
        }

        /// <summary>
        /// Renders the bitmap through a WPF effect (e.g. a blur) into a new bitmap of the same size.
        /// </summary>
        public static BitmapSource GetBitmapWithEffect(BitmapSource source, Effect effect)
        {
            var size = new Size(source.Width, source.Height);
            var image = new System.Windows.Controls.Image { Source = source, Effect = effect, Stretch = Stretch.Fill };
            image.Measure(size);
            image.Arrange(new Rect(size));

            var target = new RenderTargetBitmap(source.PixelWidth, source.PixelHeight, source.DpiX, source.DpiY, PixelFormats.Pbgra32);
            target.Render(image);
            target.Freeze();
            return target;
        }
    }
}
