using System.ComponentModel;
using System.Drawing;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// Provides configuration for LiveDefectView
  /// </summary>
  public interface IDefectViewSettings : INotifyPropertyChanged
  {
    /// <summary>
    /// Get/sets resizing mode used in defect view
    /// </summary>
    AutoZoomMode AutoZoomMode { get; set; }

    /// <summary>
    /// Gets/Sets whether the Filmstrip should show full height independently from
    /// AutoZoomMode 
    /// </summary>
    bool ShowFullHeight { get; set; }

    /// <summary>
    /// Gets/Sets background overlay mode used in defect view
    /// </summary>
    StrobeOverlay BackgroundOverlay { get; set; }

    /// <summary>
    /// Get/sets time defect is visible in gallery view
    /// </summary>
    int DefectBlinkingOffTime { get; set; }

    /// <summary>
    /// Get/sets time defect is highlighted in gallery view
    /// </summary>
    int DefectBlinkingOnTime { get; set; }

    /// <summary>
    /// Get/sets overlay opacity in gallery view
    /// </summary>
    double DefectOverlayOpacity { get; set; }

    /// <summary>
    /// Get/sets time of highlighted defect remains in gallery view
    /// </summary>
    long DefectsAfterGlowTime { get; set; }

    /// <summary>
    /// Get/sets zoom factor used for defect highlighting in live and gallery mode.
    /// </summary>
    double DefectZoomFactor { get; set; }

    /// <summary>
    /// Gets/Sets whether the image area not used by inspection algorithms should be
    /// visible at the top/bottom edges, if fewer than <see cref="AppDefaults.GalleryDisplayMinimumFilmstripLanes"/>
    /// lanes are loaded.
    /// </summary>
    bool DisplayInspectedAreaOnly { get; set; }

    /// <summary>
    /// Get/sets foreground overlay mode used in defect view
    /// </summary>
    StrobeOverlay ForegroundOverlay { get; set; }

    /// <summary>
    /// Read alongside DefectsAfterGlowTime, the span during which a highlighted defect stays on
    /// screen.
    /// </summary>
    bool FreezeLiveViewDuringDefectsAfterGlowTime { get; set; }

    /// <summary>
    /// get/sets lane border overlay state 
    /// </summary>
    bool LaneOverlaysEnabled { get; set; }

    /// <summary>
    /// Gets the object with the current display mode of the gallery.
    /// </summary>
    GalleryDisplay LiveGalleryDisplay { get; }

    /// <summary>
    /// Get/sets bool indicator of manual confirmation when live display is going to next defect.
    /// </summary>
    bool DefectsOrderedInGallery { get; set; }

    /// <summary>
    /// Get/sets number of visible defect images in live display
    /// </summary>
    int LiveGalleryLength { get; set; }

    /// <summary>
    /// Get/sets bool indicator of manual confirmation when live display is going to next defect.
    /// </summary>
    bool ManualDefectConfirmation { get; set; }

    /// <summary>
    /// Get/sets number of repeats showed in live view
    /// </summary>
    int NumberOfRepeatsToShowInLiveView { get; set; }

    /// <summary>
    /// Get/sets wich screen is showed in live view
    /// </summary>
    ScreenSplitting ScreenSplitting { get; set; }

    /// <summary>
    /// Get/sets events CanDropDefects to update button state
    /// </summary>
    bool CanDropDefects { get; set; }

    /// <summary>
    /// Setting for whether the live view shows an averaged image.
    /// </summary>
    bool ShowLiveAverageImage { get; set; }

    /// <summary>
    /// Gets/Sets size of miniatures in live gallery.
    /// </summary>
    Size GalleryImageDimensionsMM { get; set; }
  }
}
