/*
 * Observable roll counter options: showing images and length, which result types count as defects,
 * a defect size filter, and stop conditions on total repeat and good counts.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using TubeContracts.Enums;

namespace TubeContracts.Configuration
{
  public interface IRollCounterSettings : INotifyPropertyChanged
  {
    bool ShowImages { get; set; }
    bool ShowLength { get; set; }

    bool CountGood { get; set; }
    bool CountNotInspectedAsDefect { get; set; }
    bool CountMeasurementAsDefect { get; set; }
    bool CountDeltaEAsDefect { get; set; }
    bool CountBarcodeAsDefect { get; set; }
    bool CountNumberingAsDefect { get; set; }
    LaneDefectSize TubeScanCounterFilter { get; set; }

    /// <summary>
    /// Stop threshold, paired with its enabled flag below.
    /// </summary>
    int TotalRepeatCountStop { get; set; }
    bool TotalRepeatCountStopEnabled { get; set; }

    bool GoodCountStopEnabled { get; set; }
  }
}
