/*
 * Holds the system-wide options for how defects appear in the strobe view and its gallery, such as
 * zoom, overlays, blinking, after-glow, gallery length and screen splitting. The StoreIn attribute
 * marks it for the system store rather than a job, and Types names the one settings kind it
 * supplies. Properties with a backing field send every write through SetProperty from the
 * NotifyPropertyChanged base, so anything bound to them can follow changes.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core
{
    /// <summary>
    /// How defects are shown in the strobe view and its gallery.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class DefectViewSettings : NotifyPropertyChanged, ISettings, IDefectViewSettings
    {
        /// <summary>
        /// A new one-element array is built on every read; DefectView is the only settings kind
        /// this object answers for.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.DefectView };

        /// <summary>
        /// Each m_ field is meant to be reached only through its property; writing a field directly
        /// would bypass SetProperty and any change notification it raises.
        /// </summary>
        private AutoZoomMode m_AutoZoomMode;
        public AutoZoomMode AutoZoomMode { get { return m_AutoZoomMode; } set { SetProperty(ref m_AutoZoomMode, value); } }
        private bool m_ShowFullHeight;
        public bool ShowFullHeight { get { return m_ShowFullHeight; } set { SetProperty(ref m_ShowFullHeight, value); } }
        private StrobeOverlay m_BackgroundOverlay;
        public StrobeOverlay BackgroundOverlay { get { return m_BackgroundOverlay; } set { SetProperty(ref m_BackgroundOverlay, value); } }
        /// <summary>
        /// The blinking off and on times are plain ints with no bounds checked here, so zero or
        /// negative values reach whoever reads them unchanged.
        /// </summary>
        private int m_DefectBlinkingOffTime;
        public int DefectBlinkingOffTime { get { return m_DefectBlinkingOffTime; } set { SetProperty(ref m_DefectBlinkingOffTime, value); } }
        private int m_DefectBlinkingOnTime;
        public int DefectBlinkingOnTime { get { return m_DefectBlinkingOnTime; } set { SetProperty(ref m_DefectBlinkingOnTime, value); } }
        private double m_DefectOverlayOpacity;
        public double DefectOverlayOpacity { get { return m_DefectOverlayOpacity; } set { SetProperty(ref m_DefectOverlayOpacity, value); } }
        /// <summary>
        /// The after-glow time is a long, unlike the int blinking times, so it can hold values
        /// beyond the int range.
        /// </summary>
        private long m_DefectsAfterGlowTime;
        public long DefectsAfterGlowTime { get { return m_DefectsAfterGlowTime; } set { SetProperty(ref m_DefectsAfterGlowTime, value); } }
        private double m_DefectZoomFactor;
        public double DefectZoomFactor { get { return m_DefectZoomFactor; } set { SetProperty(ref m_DefectZoomFactor, value); } }
        private bool m_DisplayInspectedAreaOnly;
        public bool DisplayInspectedAreaOnly { get { return m_DisplayInspectedAreaOnly; } set { SetProperty(ref m_DisplayInspectedAreaOnly, value); } }
        private StrobeOverlay m_ForegroundOverlay;
        public StrobeOverlay ForegroundOverlay { get { return m_ForegroundOverlay; } set { SetProperty(ref m_ForegroundOverlay, value); } }
        private bool m_FreezeLiveViewDuringDefectsAfterGlowTime;
        public bool FreezeLiveViewDuringDefectsAfterGlowTime { get { return m_FreezeLiveViewDuringDefectsAfterGlowTime; } set { SetProperty(ref m_FreezeLiveViewDuringDefectsAfterGlowTime, value); } }
        private bool m_LaneOverlaysEnabled;
        public bool LaneOverlaysEnabled { get { return m_LaneOverlaysEnabled; } set { SetProperty(ref m_LaneOverlaysEnabled, value); } }
        public GalleryDisplay LiveGalleryDisplay { get; set; }
        private bool m_DefectsOrderedInGallery;
        public bool DefectsOrderedInGallery { get { return m_DefectsOrderedInGallery; } set { SetProperty(ref m_DefectsOrderedInGallery, value); } }
        private int m_LiveGalleryLength;
        /// <summary>
        /// No limit is enforced on the gallery length here; whatever integer is set, including
        /// zero, is stored as given.
        /// </summary>
        public int LiveGalleryLength { get { return m_LiveGalleryLength; } set { SetProperty(ref m_LiveGalleryLength, value); } }
        private bool m_ManualDefectConfirmation;
        public bool ManualDefectConfirmation { get { return m_ManualDefectConfirmation; } set { SetProperty(ref m_ManualDefectConfirmation, value); } }
        private int m_NumberOfRepeatsToShowInLiveView;
        public int NumberOfRepeatsToShowInLiveView { get { return m_NumberOfRepeatsToShowInLiveView; } set { SetProperty(ref m_NumberOfRepeatsToShowInLiveView, value); } }
        private ScreenSplitting m_ScreenSplitting;
        public ScreenSplitting ScreenSplitting { get { return m_ScreenSplitting; } set { SetProperty(ref m_ScreenSplitting, value); } }
        private bool m_CanDropDefects;
        public bool CanDropDefects { get { return m_CanDropDefects; } set { SetProperty(ref m_CanDropDefects, value); } }
        private bool m_ShowLiveAverageImage;
        public bool ShowLiveAverageImage { get { return m_ShowLiveAverageImage; } set { SetProperty(ref m_ShowLiveAverageImage, value); } }
        /// <summary>
        /// System.Drawing.Size holds integer Width and Height, so gallery image dimensions can only
        /// be whole millimetres, for example 25 by 40 but never 25.5.
        /// </summary>
        private Size m_GalleryImageDimensionsMM;
        public Size GalleryImageDimensionsMM { get { return m_GalleryImageDimensionsMM; } set { SetProperty(ref m_GalleryImageDimensionsMM, value); } }
    }
}
