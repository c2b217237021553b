/*
 * Observable QLink configuration: roll renaming permissions, archive overwrite rules, network,
 * lookup and shutdown commands, roll input parsing, job management options and disk space
 * thresholds. Most members are read-write; only ParseArticleID and InputGroupNames are read-only.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using TubeContracts.QLink;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// Defines acceptable settings for Qlink
  /// </summary>
  public interface IQLinkSettings : INotifyPropertyChanged
  {
    bool AllowOrderSwitchOnRollRenaming { get; set; }

    bool AllowRollSpliceOnRollRenaming { get; set; }
    bool AllowOverwriteArchivedRolls { get; set; }
    /// <summary>
    /// Minimum free space in megabytes, paired with the archive overwrite permission above.
    /// </summary>
    int OverwriteArchivedRollsMinimumSpaceMB { get; set; }
    string MoveRollNextLevelPath { get; set; }
    string CommunicationCommand { get; set; }
    /// <summary>
    /// Input expression, barcode regex and capture group names are plain strings; nothing here
    /// parses them.
    /// </summary>
    string InputExpression { get; set; }
    string LoadRollBarcodeRegex { get; set; }
    /// <summary>
    /// Settable flag exposing deserialization state through the interface.
    /// </summary>
    bool IsDeserializing { get; set; }
    IRollInfoInput LastSampleRollInput { get; set; }
    bool LoadArticleAutomatically { get; set; }
    string Login { get; set; }
    string MacAddress { get; set; }
    /// <summary>
    /// Writable group names, unlike the read-only InputGroupNames further down.
    /// </summary>
    string[] NamedCaptureGroups { get; set; }
    bool ParseArticleID { get; }
    bool NasInUse { get; set; }
    string NetworkDevices { get; set; }
    string NetworkInfoCommand { get; set; }
    string NSLookupCommand { get; set; }
    string PressName { get; set; }
    string PublicQLinkHostName { get; set; }
    string PublicQLinkIPAddress { get; set; }
    string PublicQLinkMacAddress { get; set; }
    QLinkExpressionInputMode RollInfoInputMode { get; set; }
    string ShutDownCommand { get; set; }
    bool ShutdownNas { get; set; }
    bool UseJobManagement { get; set; }
    bool PrenameRolls { get; set; }
    bool UseProductionWithoutQLink { get; set; }
    string[] InputGroupNames { get; }

    bool ShowQLinkButtonAlsoForArchiver { get; set; }
    /// <summary>
    /// Order space thresholds in gigabytes: a warning level and a minimum level.
    /// </summary>
    int WarnOrdersSpaceGB { get; set; }

    int MinOrdersSpaceGB { get; set; }
    bool EditorAutoStart { get; set; }

    bool AllowUserToKillEditorProcess { get; set; }
  }
}
