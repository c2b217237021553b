using System.ComponentModel;
using System.Windows.Media;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// Roll map colours for each defect category. RestoreToDefaults resets them all.
  /// </summary>
  public interface IRollMapColorsSettings : INotifyPropertyChanged
  {
    /// <summary>
    /// Returns color of repeat (typical black by default)
    /// </summary>
    Color AcceptedDefectColor { get; set; }

    /// <summary>
    /// Returns color of repeat containing small defect (typically yellow)
    /// </summary>
    Color SmallDefectColor { get; set; }

    /// <summary>
    /// Returns color of repeat containing medium defect (typically light red)
    /// </summary>          
    Color MediumDefectColor { get; set; }

    /// <summary>
    /// Returns color of repeat containing large defect (typically dark red)
    /// </summary> 
    Color LargeDefectColor { get; set; }

    /// <summary>
    /// Returns color of repeat containing defect found by measurement task (typically magenta)
    /// </summary>
    Color MeasurementDefectColor { get; set; }

    /// <summary>
    /// Returns color of repeat containing defect found by DeltaE task (typically light blue)
    /// </summary>
    Color DeltaEDefectColor { get; set; }

    /// <summary>
    /// Returns color of repeat containing defect found by barcode task (typically cyan)
    /// - future usage
    /// </summary>
    Color BarcodeDefectColor { get; set; }

    /// <summary>
    /// Returns color of repeat containing defect found by recognition task (typically cyan)
    /// - future usage
    /// </summary>
    Color OCRDefectColor { get; set; }

    /// <summary>
    /// Resets every colour to its default.
    /// </summary>
    void RestoreToDefaults();
  }
}
