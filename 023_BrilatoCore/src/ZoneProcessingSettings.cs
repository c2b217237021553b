/*
 * Holds the system-stored zone-processing options: outline colours, drawing pen limits, overlay
 * transparency and the teaching switch. Each property setter except TeachingEnabled goes through
 * SetProperty of the NotifyPropertyChanged base, so bound views hear of changes; TeachingEnabled
 * compares the value and raises NotifyPropertyChange itself. Types reports the one settings type
 * this object answers for, and GetDefectViewBitmapPalette builds an indexed palette for showing
 * defect maps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core
{
    /// <summary>
    /// System settings of zone processing (SettingsType.ZoneProcessing).
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class ZoneProcessingSettings : NotifyPropertyChanged, ISettings, IZoneProcessingSystemSettings
    {
        /// <summary>
        /// A fresh one-element array is built on every read.
        /// </summary>
        public IEnumerable<SettingsType> Types => new SettingsType[] { SettingsType.ZoneProcessing };

        /// <summary>
        /// Defaults are red for the mask, blue for the matrix and green for secondary zones; these
        /// are GDI colours, not the WPF colours used by the palette below.
        /// </summary>
        private System.Drawing.Color m_MaskColor = System.Drawing.Color.Red;
        private System.Drawing.Color m_MatrixColor = System.Drawing.Color.Blue;
        private System.Drawing.Color m_SecondaryZoneColor = System.Drawing.Color.Green;

        /// <summary>
        /// Outline colours of the no-inspection, matrix and secondary zones on the reference image.
        /// </summary>
        public System.Drawing.Color MaskColor { get { return m_MaskColor; } set { SetProperty(ref m_MaskColor, value); } }
        public System.Drawing.Color MatrixColor { get { return m_MatrixColor; } set { SetProperty(ref m_MatrixColor, value); } }
        public System.Drawing.Color SecondaryZoneColor { get { return m_SecondaryZoneColor; } set { SetProperty(ref m_SecondaryZoneColor, value); } }

        /// <summary>
        /// Defaults: shapes smaller than 5 pixels, pen sizes from 1 to 40 starting at 10, overlay
        /// transparency 127 of the byte range 0 to 255.
        /// </summary>
        private int m_MinimumRectangleBasedShapeSizeInPixel = 5;
        private byte m_PixelMapOverlayTransparency = 127;
        private int m_MinimumPenSize = 1;
        private int m_MaximumPenSize = 40;
        private int m_PenSize = 10;
        private bool m_ShowBlobsInZoneColorsAfterSelectionOfRollmapDefect;

        public int MinimumRectangleBasedShapeSizeInPixel { get { return m_MinimumRectangleBasedShapeSizeInPixel; } set { SetProperty(ref m_MinimumRectangleBasedShapeSizeInPixel, value); } }
        public byte PixelMapOverlayTransparency { get { return m_PixelMapOverlayTransparency; } set { SetProperty(ref m_PixelMapOverlayTransparency, value); } }
        public int MinimumPenSize { get { return m_MinimumPenSize; } set { SetProperty(ref m_MinimumPenSize, value); } }
        public int MaximumPenSize { get { return m_MaximumPenSize; } set { SetProperty(ref m_MaximumPenSize, value); } }
        public int PenSize { get { return m_PenSize; } set { SetProperty(ref m_PenSize, value); } }
        public bool ShowBlobsInZoneColorsAfterSelectionOfRollmapDefect { get { return m_ShowBlobsInZoneColorsAfterSelectionOfRollmapDefect; } set { SetProperty(ref m_ShowBlobsInZoneColorsAfterSelectionOfRollmapDefect, value); } }

        /// <summary>
        /// The defect overlay: every index transparent but 255, the defect, in opaque red.
        /// </summary>
        public BitmapPalette GetDefectViewBitmapPalette()
        {
            // Entries 0 to 254 are fully transparent black; appending red makes 256 entries, so
            // index 255 is the only visible one, matching an 8 bit indexed image.
            var colors = Enumerable.Repeat(System.Windows.Media.Color.FromArgb(0, 0, 0, 0), 255).ToList();
            colors.Add(System.Windows.Media.Colors.Red);
            return new BitmapPalette(colors);
        }

        private bool m_TeachingEnabled;
        /// <summary>
        /// Whether a selected defect may be taught out from the roll map.
        /// </summary>
        public bool TeachingEnabled
        {
            get { return m_TeachingEnabled; }
            set
            {
                // Raises the notification only on a real change; setting the same value again does
                // nothing.
                if (value != m_TeachingEnabled)
                {
                    m_TeachingEnabled = value;
                    NotifyPropertyChange(nameof(TeachingEnabled));
                }
            }
        }
    }
}
