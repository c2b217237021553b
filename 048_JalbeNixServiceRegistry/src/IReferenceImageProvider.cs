/*
 * Extends the reference image service with settable histogram data, firing auto-matrix state
 * changes, and resetting or discarding the reference.
 */
namespace JalbeNix.ServiceRegistry
{
  using System.ComponentModel;

  public interface IReferenceImageProvider : IReferenceImageService, INotifyPropertyChanged
  {
    void FireAutoMatrixChange(AutoMatrixState newState);
    int[] HistogramRefXData { get; set; }
    int[] HistogramRefYData { get; set; }
    void ResetReferenceRepeat();
    void DiscardReferenceImage();
  }

}
