/*
 * Combines editor window, startup and auto-save settings with the inherited defect image view
 * controller configuration, all with change notification. Most members are read-write; viewer
 * mode, license ID, settings code, roll ticket sources and editor version are read-only.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;
using TubeContracts.QLink;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// Defines values that are stored in ql-editor.xml
  /// </summary>
  public interface IQLinkEditorSettings : INotifyPropertyChanged, IDefectImageViewControllerConfig
  {
    int AutoUpdateInterval_ms { get; set; }
    bool ShowTabIfHidden { get; set; }
    bool StartInvisible { get; set; }

    WorkflowEditorMode ViewerMode { get; }

    string LicenseID { get; }

    Rect EditorWindowBounds { get; set; }

    string SettingsCode { get; }

    List<IRollTicketSourceInfo> RollTicketSourceInfos { get; }

    #region ControlUserControl settings

    /// <summary>
    /// Time of last auto-save in minutes.
    /// </summary>
    int AutoSaveInverval_Minutes { get; set; }

    bool ShowFileSize { get; set; }

    string QlinkEditorVersion { get; }

    #endregion ControlUserControl settings

    /// <summary>
    /// Roll loading switches: automatic switch to the next online roll, automatic roll load and
    /// forced shutdown.
    /// </summary>
    bool AutoSwitchToNextOnlineRoll { get; set; }

    bool AutoRollLoad { get; set; }
    bool ForceShutdown { get; set; }

  }
}
