using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Enums;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// System settings for number recognition. They inherit the zone settings.
  /// </summary>
  public interface INumberRecognitionSystemSettings : IInspectionFeatureSystemSettings, INotifyPropertyChanged
  {
    /// <summary>
    /// List of font-names that appear worth  to show  to the user and are probably installed on the system.
    /// </summary>
    /// <remarks>
    /// It is not guaranteed that the fonts are really installed,  as this list was built from the "VIST Developer Studio" setup.
    /// </remarks>
    List<string> UserVisibleFonts { get; }

    /// <summary>
    /// Read timeout in milliseconds.
    /// </summary>
    int ReadTimeout_ms { get; set; }
    /// <summary>
    /// Recognition speed mode.
    /// </summary>
    NumberRecognitionSpeed RecognitionSpeed { get; set; }

    /// <summary>
    /// Shows recognized Ocr-Result for configuration purpose.
    /// </summary>
    /// <remarks>
    ///   Slowes down inspection, because the result has to be  always painted .
    /// </remarks>
    bool ShowResultString { get; set; }

    /// <summary>
    /// Color of strings shown in live  view.
    /// </summary>
    string OcrResultStringColor { get; set; }

    /// <summary>
    /// Setting which is only enabled if user has  (level 2) rights.
    /// </summary>
    /// <remarks>
    /// In case of custom settings, fonts typeface selection is disabled so the inspection
    /// has to work  with whatever is selected in the VIST software tool.
    /// </remarks>
    bool CanUseCustomSetup { get; set; }

    /// <summary>
    /// Maps a font name to its index.
    /// </summary>
    int FontIndexFromName(string fontName);
  }
}
