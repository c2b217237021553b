using System.ComponentModel;
using System.Drawing;
using TubeContracts.Inspection;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// Display settings for drawing a frame around detected defect blobs. Each setter is observable,
  /// so a bound view can redraw when a value changes.
  /// </summary>
  public interface IDefectViewEnhancementSettings : INotifyPropertyChanged
  {
    /// <summary>
    /// Pixel width on each side of the blob that are added to the rectangle width/height.
    /// </summary>
    int EnhancedBlobRectangleEnlargementInPixel { get; set; }

    /// <summary>
    /// Pixel thickness of the enhanced rectangle.
    /// </summary>
    int EnhancedRectangleThicknessInPixel { get; set; }

    /// <summary>
    /// Maximum width/height in pixel of the blob rectangles that will be enhanced.
    /// </summary>
    int MaximumBlobSizeForDefectViewEnhancementInPixel { get; set; }

    /// <summary>
    /// Number of blobs to enhance per blob filter.
    /// </summary>
    int NumberOfBlobsToEnhancePerBlobFilter { get; set; }

    /// <summary>
    /// If true, no enhancement will be applied in case there are blobs which are bigger 
    /// than allowed for enhancement, which means that there are really big defects in 
    /// the image which should not be touched.
    /// </summary>
    bool SuppressEnhancementInCaseOfBiggerDefects { get; set; }

    bool ShowClassificationText { get; set; }
    /// <summary>
    /// The stored set and the shown set are separate flag values, so borders can be kept for some
    /// blob kinds without being drawn.
    /// </summary>
    nqDefectBlobFlags StoreDefectBordersFor { get; set; }
    nqDefectBlobFlags ShowDefectBordersFor { get; set; }

    /// <summary>
    /// Read-only here, so callers can only test whether enhancement is on and cannot switch it
    /// through this contract.
    /// </summary>
    bool VisualDefectViewEnhancementEnabled { get; }

    bool GenerateDebugDefectAreaImages { get; }

    /// <summary>
    /// get or sets if QLink should store defect areas
    /// </summary>
    bool StoreDefectAreas { get; set; }

    /// <summary>
    /// Caps how many defect borders are drawn at one time.
    /// </summary>
    int MaxDefectBordersToShow { get; set; }

    /// <summary>
    /// Enhances the given rectangle using the settings set in this configuration.
    /// </summary>
    void EnhanceRect(ref Rectangle defectBlobBoundingRect);

    /// <summary>
    /// The rectangle is passed by reference, like the one given to EnhanceRect, so a caller can
    /// check a bounding box before widening it in place.
    /// </summary>
    bool IsEnhanceableRect(ref Rectangle rect);
  }
}
