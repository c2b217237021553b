/*
 * Observable switches applying across inspection features: default-job CSV results, debug images
 * and calibrated editor images.
 */
using System.ComponentModel;

namespace TubeContracts.Configuration
{
  public interface IGlobalInspectionFeatureSettings : INotifyPropertyChanged
  {
    bool StoreCsvResultsForDefaultJob { get; set; }
    bool SaveInspectionFeatureDebugImages { get; set; }
    bool UseCalibratedImagesInEditor { get; set; }
  }
}
