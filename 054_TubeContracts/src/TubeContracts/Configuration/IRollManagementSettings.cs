/*
 * Observable roll management options: grouping, filtering, sealing, roll number and context menu
 * visibility, single-lane processing and which lanes may be loaded.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using TubeContracts.Enums;

namespace TubeContracts.Configuration
{
  public interface IRollManagementSettings : INotifyPropertyChanged
  {
    bool GroupingEnabled { get; set; }
    bool FilterEnabled { get; set; }
    bool CanSeal { get; set; }
    /// <summary>
    /// Mode is the only read-only member.
    /// </summary>
    QLinkOperationMode Mode { get; }
    bool ShowRollNumber { get; set; }
    bool SingleLaneProcessing { get; set; }
    string LastSelectedRollTicketSource { get; set; }
    bool ShowContextMenu { get; set; }
    bool AllowLoadingWasteLanes { get; set; }
    bool AllowLoadingMultipleLanes { get; set; }
  }
}
