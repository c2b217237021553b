/*
 * Supplies fixed display settings for the zone editor through one lazily created instance. These
 * cover overlay colours, the minimum shape size, overlay transparency, pen size limits and a
 * palette for the defect view. Only ShowBlobsInZoneColorsAfterSelectionOfRollmapDefect and the
 * object held in AutoMatrixDetectionSettings can change. PropertyChanged starts with an empty
 * delegate, so raising it needs no null check.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ImageProcessingTool
{
    internal class ZoneEditorSettings : TubeContracts.Configuration.IZoneProcessingSystemSettings, INotifyPropertyChanged
    {
        #region Singleton

        static private ZoneEditorSettings instance;

        private ZoneEditorSettings() { }

        static public ZoneEditorSettings Instance
        {
            get
            {
                if (instance == null)
                    instance = new ZoneEditorSettings();

                return instance;
            }
        }
        #endregion

        public System.Drawing.Color MatrixColor => System.Drawing.Color.Cyan;

        public System.Drawing.Color MaskColor => System.Drawing.Color.Yellow;

        public System.Drawing.Color SecondaryZoneColor => System.Drawing.Color.Purple;

        public int MinimumRectangleBasedShapeSizeInPixel => 5;

        /// <summary>
        /// 127 is roughly half of the byte range 0 to 255.
        /// </summary>
        public byte PixelMapOverlayTransparency => 127;

        public int MinimumPenSize => 1;

        public int MaximumPenSize => 40;

        public int PenSize => 10;

        public bool ShowBlobsInZoneColorsAfterSelectionOfRollmapDefect { get; set; }

        public AutoMatrixDetectionSettings AutoMatrixDetectionSettings { get; private set; } = new AutoMatrixDetectionSettings();

        public BitmapPalette GetDefectViewBitmapPalette()
        {
            // The palette has 255 fully transparent entries followed by red at index 255. In an
            // indexed image only pixels with value 255 therefore show, in red, and every other
            // value is invisible.
            var colors = new List<Color>(256);
            colors.AddRange(Enumerable.Repeat(Color.FromArgb(0, 0, 0, 0), 255));
            colors.Add(System.Windows.Media.Colors.Red);
            return new BitmapPalette(colors);
        }

        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
