using System.Collections.ObjectModel;
using System.ComponentModel;
using TubeContracts.Enums;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// Report header data and options for creating reports.
  /// </summary>
  public interface IPdfReportSettings : INotifyPropertyChanged
  {
    string AddressLine1 { get; set; }
    string AddressLine2 { get; set; }
    string AddressLine3 { get; set; }
    /// <summary>
    /// Read-only here. RecentOperators holds earlier entries.
    /// </summary>
    string CurrentOperator { get; }
    /// <summary>
    /// When set, the LastReportName value is used again.
    /// </summary>
    bool UseLastReportName { get; set; }
    string LastReportName { get; set; }
    string CompanyName { get; set; }
    bool AskToCreateAfterReset { get; set; }

    /// <summary>
    /// if true, and report name is set, report will automatically be created when current roll is reset
    /// </summary>
    bool AutomaticallyCreateReportOnRollReset { get; set; }
    /// <summary>
    /// Controls whether a report is created in make-ready.
    /// </summary>
    bool CreateInMakeReady { get; set; }
    bool GroupByJobName { get; set; }
    /// <summary>
    /// Defect size included in the PDF report.
    /// </summary>
    LaneDefectSize InspectionDefectSizeToPdfReport { get; set; }
    ObservableCollection<string> RecentOperators { get; set; }

  }
}
