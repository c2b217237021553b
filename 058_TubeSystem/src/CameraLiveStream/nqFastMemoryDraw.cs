using System;

namespace TubeSystem.CameraLiveStream
{
    /// <summary>
    /// Draws numbers as seven-segment digits straight into a 32-bit (4 bytes per pixel) image
    /// buffer, so recorded camera stripes carry their line number and LED state.
    /// </summary>
    public static class nqFastMemoryDraw
    {
        /// <summary>
        /// Size of one digit in pixels; digits are separated by the caller's space.
        /// </summary>
        public const int DigitWidth = 5;
        public const int DigitHeight = 9;

        // Segment bits: 0 top, 1 upper right, 2 lower right, 3 bottom, 4 lower left, 5 upper left, 6 middle.
        static readonly byte[] s_Segments = { 0x3F, 0x06, 0x5B, 0x4F, 0x66, 0x6D, 0x7D, 0x07, 0x7F, 0x6F };

        // Colour index 0 white, 1 green, 2 red (BGRA in memory).
        static readonly uint[] s_Colors = { 0xFFFFFFFF, 0xFF00FF00, 0xFFFF0000 };

        /// <summary>
        /// Draws the lowest <paramref name="digits"/> decimal digits of <paramref name="value"/>,
        /// leading zeros included, with the top left corner at (x, y) of an image
        /// <paramref name="width"/> pixels wide. Each digit cell is cleared to black first.
        /// </summary>
        public static unsafe void DrawSegmentCode(IntPtr buffer, int width, int x, int y, long value, int digits, int space, int color)
        {
            uint foreground = s_Colors[color];
            uint* image = (uint*)buffer;
            ulong rest = (ulong)Math.Abs(value);
            for (int d = digits - 1; d >= 0; d--)
            {
                int digit = (int)(rest % 10);
                rest /= 10;
                uint* cell = image + (long)y * width + x + d * (DigitWidth + space);
                for (int row = 0; row < DigitHeight; row++)
                    for (int col = 0; col < DigitWidth; col++)
                        cell[row * width + col] = IsOnSegment(s_Segments[digit], col, row) ? foreground : 0xFF000000;
            }
        }

        static bool IsOnSegment(byte segments, int col, int row)
        {
            int right = DigitWidth - 1, middle = DigitHeight / 2, bottom = DigitHeight - 1;
            return ((segments & 0x01) != 0 && row == 0)
                || ((segments & 0x40) != 0 && row == middle)
                || ((segments & 0x08) != 0 && row == bottom)
                || ((segments & 0x02) != 0 && col == right && row <= middle)
                || ((segments & 0x04) != 0 && col == right && row >= middle)
                || ((segments & 0x20) != 0 && col == 0 && row <= middle)
                || ((segments & 0x10) != 0 && col == 0 && row >= middle);
        }
    }
}
