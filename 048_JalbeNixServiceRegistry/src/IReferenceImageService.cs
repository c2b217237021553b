using TubeContracts.Inspection.Buffers;
using TubeContracts.Inspection.ReferenceImage;
using System;
using System.Drawing;
using System.ComponentModel;
using TubeContracts.Structs;
using TubeContracts.Inspection;

namespace JalbeNix.ServiceRegistry
{
  using System;
  using System.Drawing;
  using System.ComponentModel;
  using TubeContracts.Inspection.ReferenceImage;
  using TubeContracts.Structs;
  using TubeContracts.Inspection;

  /// <summary>
  /// Interface to the Reference service. Is commonly completed by IReferenceImageRepeatService
  /// </summary>
  public interface IReferenceImageService : INotifyPropertyChanged
  {
    /// <summary>
    /// Raised when ReferenceImagePresent changes.
    /// </summary>
    event Action ReferenceImagePresentChanged;

    event ReferenceImageChangedEventHandler ReferenceImageChanged;

    event Action ReferenceImageRequested;
    /// <summary>
    /// When set, the next repeat is taken as the new reference.
    /// </summary>
    bool TakeNewReference { get; set; }

    /// <summary>
    /// Property referencing if reference was obtained
    /// </summary>
    bool ReferenceImagePresent { get; }

    /// <summary>
    /// Holds the current Y position on the camera IP. It is used in NewSpiReference and CreateReferenceImage service
    /// </summary>
    int CameraRepeatY { get; set; }

    /// <summary>
    /// Set when taking a reference needs another grab.
    /// </summary>
    bool NeedsSecondGrab { get; set; }

    /// <summary>
    /// Histogram of the reference along X and Y; the provider may replace it.
    /// </summary>
    int[] HistogramRefXData { get; }
    int[] HistogramRefYData { get; }

    /// <summary>
    /// Collection of the reference info used and needed
    /// </summary>
    IReferenceRepeatInfo ReferenceImageInfo { get; }

    /// <summary>
    /// Precision in registration for better matching
    /// </summary>
    double FineRegistrationPrecision { get; }

    /// <summary>
    /// Tells the very first reference apart from later ones.
    /// </summary>
    bool VeryFirstReferenceImageHasBeenTaken { get; set; }

    /// <summary>
    /// Exclusive Buffer of reference repeat. Use @ReferenceImageWithRect to get the reference as well as the rectangle 
    /// image. Is also used as helper (memorybuffer) to assemble larger repeats in the average image service
    /// </summary>
    IExclusiveNativeBuffer ReferenceImage { get; }

    /// <summary>
    /// The registration XY of the reference regarding to the tube ie. border
    /// </summary>
    sRegistration ReferenceRegistrationXY { get; }

    /// <summary>
    /// Gets the current reference image along with the rectangle which is region of interest. Get is startet by the 
    /// inspection and ends after the defect has been found
    /// </summary>
    /// <returns>
    ///  A reference image and a rectangle about its real content within the buffer
    /// </returns>
    (IExclusiveNativeBuffer referenceImage, Rectangle roi) GetReferenceImageWithRect();

    /// <summary>
    /// Requests reference image to be sent even repeated but is not requested to be updated
    /// </summary>
    void RefreshReferenceImage();

    /// <summary>
    /// Takes the exclusiveNativeBuffer, validates the registration, adds the needed product info and return true if all went fine
    /// </summary>
    bool TakeNewReferenceImage(IRepeatSettings repeatSettings, sRegistration reg, double precision, int repeatCounterTotal, IExclusiveNativeSnapshotBuffer exclusiveNativeSnapshotBuffer);

    /// <summary>
    /// Loads a reference image specified by the filename. Expects that all other information is correctly available
    /// </summary>
    bool LoadReferenceImage(string fileName);

    /// <summary>
    /// Informs module, that automatching found a match based on the rectangular reference image. This should cause
    /// FineZone to revert to the original FineZone line (stored in file)
    /// </summary>
    event Action<AutoMatrixState> AutoMatrixChanged;

    void RunAutoMatrix(IReferenceRepeatInfo info, Rectangle roi, bool lane, bool matrix, bool notify = true);
  }
}
