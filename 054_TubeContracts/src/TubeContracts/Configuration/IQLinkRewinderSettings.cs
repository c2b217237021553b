using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;
using TubeContracts.Enums;
using TubeContracts.QLink;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// Defines values that are stored in qlinkRewinder.xml
  /// </summary>
  public interface IQLinkRewinderSettings : INotifyPropertyChanged, IDefectImageViewControllerConfig
  {
    /// <summary>
    /// Controls whether a roll loads inverted.
    /// </summary>
    bool LoadRollInverted { get; set; }
    /// <summary>
    /// Ratio value for retrospect.
    /// </summary>
    int RetroSpectRatio { get; set; }
    /// <summary>
    /// Read-only source list.
    /// </summary>
    List<IRollTicketSourceInfo> SourceInfos { get; }
    long SynchronizationOffset { get; set; } // offset between start of inspection and first defect on rewind table in pixel
    long WorkflowDefectOffset { get; } // offset from inspection to rewinder in pixel
    long WorkflowDefectOffset_lines { get; } // the lines at full repeat height
    /// <summary>
    /// SynchronizationOffset expressed in lines.
    /// </summary>
    long SynchronizationOffset_lines { get; }

    /// <summary>
    /// SynchronizationOffset expressed in repeats.
    /// </summary>
    double SynchronizationOffset_repeats { get; }

    long WorkflowToWasteOffset { get; set; } // offset from rewinder to waste in pixel
    /// <summary>
    /// Waste offset given in lines and in repeats.
    /// </summary>
    long WorkflowToWasteOffset_lines { get; }
    int WorkflowToWasteOffset_Repeats { get; }
    /// <summary>
    /// Read-only extra offset for signal enqueuing.
    /// </summary>
    double AdditionalSignalEnqueuingOffset { get; }

    #region qlinkRewinderEditor UI

    /// <summary>
    /// UI flags for waste position and for stopping on lanes that were not inspected.
    /// </summary>
    bool ShowWastePosition { get; set; }
    bool StopForNotInspected { get; set; }

    /// <summary>
    /// Read-only waste rewinder switch.
    /// </summary>
    bool WasteRewinderEnabled { get; }
    /// <summary>
    /// Switches for steady and automatically created waste signals.
    /// </summary>
    bool SteadyWasteSignal { get; set; }
    bool CreateAutoWasteSignals { get; set; }
    /// <summary>
    /// Window bounds, as a WPF Rect.
    /// </summary>
    Rect QLinkRewinderWindowBounds { get; set; }

    #endregion qlinkRewinderEditor UI

    /// <summary>
    /// Read-only handling of lanes that were not loaded.
    /// </summary>
    bool HighlightNotLoadedLanes { get; }
    bool DisableNotLoadedLanes { get; }

  }
}
