using System;

namespace AuxiliaryFunctions
{
    /// <summary>
    /// Constants of the program.
    /// </summary>
    public static class nqConst
    {
        /// <summary>
        /// Shortest exposure the stripe cameras are run with, whatever the flash durations.
        /// </summary>
        public static readonly TimeSpan MinimumExposureTime = TimeSpan.FromTicks(100);

        /// <summary>
        /// Bounds of the primary monitor in device pixels.
        /// </summary>
        public static System.Drawing.Rectangle PrimaryMonitorRectangle => System.Windows.Forms.Screen.PrimaryScreen.Bounds;

        /// <summary>
        /// Top of the row along the top screen edge where result windows sit as 64 pixel high icons.
        /// </summary>
        public const int MinimizedWindowIconTop = 0;

        /// <summary>
        /// Group names of the roll information parsed from QLink input (named capture groups).
        /// </summary>
        public const string KeyName_RollID = "RollID";
        public const string KeyName_OrderID = "OrderID";
        public const string KeyName_ArticleID = "ArticleID";
        public const string KeyName_Lane = "Lane";

        /// <summary>
        /// Colours (zone bits) of secondary and matrix zones in the 32 bit inspection zone buffer;
        /// lane zones are 0xFF.
        /// </summary>
        public const int BitMaskColorInspectionZoneSecondary = 0x00FF00;
        public const int BitMaskColorInspectionZoneMatrix = 0xFF0000;
    }
}
