/*
 * Holds the QLink connection settings as stored values only: flags, paths, commands, regular
 * expressions, network names and disk space limits. Each value raises a change notification
 * through SetProperty when set. Nothing is derived or checked here, and text and array members
 * stay null, numbers zero, until they are set. The class is marked StoreIn.System and lists the
 * QLink settings type alone.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;
using TubeContracts.QLink;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Settings of the QLink connection of the press (QLink NAS, roll naming and order handling).
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class QLinkConfiguration : NotifyPropertyChanged, ISettings, IQLinkSettings
    {
        /// <summary>
        /// Names the one settings type this object serves.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.QLink };

        private bool m_AllowOrderSwitchOnRollRenaming;
        public bool AllowOrderSwitchOnRollRenaming { get { return m_AllowOrderSwitchOnRollRenaming; } set { SetProperty(ref m_AllowOrderSwitchOnRollRenaming, value); } }
        private bool m_AllowRollSpliceOnRollRenaming;
        public bool AllowRollSpliceOnRollRenaming { get { return m_AllowRollSpliceOnRollRenaming; } set { SetProperty(ref m_AllowRollSpliceOnRollRenaming, value); } }
        private bool m_AllowOverwriteArchivedRolls;
        public bool AllowOverwriteArchivedRolls { get { return m_AllowOverwriteArchivedRolls; } set { SetProperty(ref m_AllowOverwriteArchivedRolls, value); } }
        /// <summary>
        /// In megabytes; no range is enforced here, so zero or negative values are kept as given.
        /// </summary>
        private int m_OverwriteArchivedRollsMinimumSpaceMB;
        public int OverwriteArchivedRollsMinimumSpaceMB { get { return m_OverwriteArchivedRollsMinimumSpaceMB; } set { SetProperty(ref m_OverwriteArchivedRollsMinimumSpaceMB, value); } }
        private string m_MoveRollNextLevelPath;
        public string MoveRollNextLevelPath { get { return m_MoveRollNextLevelPath; } set { SetProperty(ref m_MoveRollNextLevelPath, value); } }
        /// <summary>
        /// Commands are kept as text only; nothing in this class runs them.
        /// </summary>
        private string m_CommunicationCommand;
        public string CommunicationCommand { get { return m_CommunicationCommand; } set { SetProperty(ref m_CommunicationCommand, value); } }
        private string m_InputExpression;
        public string InputExpression { get { return m_InputExpression; } set { SetProperty(ref m_InputExpression, value); } }
        /// <summary>
        /// Kept as pattern text; it is not compiled or checked when set, so an invalid expression
        /// is stored as it is.
        /// </summary>
        private string m_LoadRollBarcodeRegex;
        public string LoadRollBarcodeRegex { get { return m_LoadRollBarcodeRegex; } set { SetProperty(ref m_LoadRollBarcodeRegex, value); } }
        /// <summary>
        /// A plain flag like the others; setting it raises a change notification too.
        /// </summary>
        private bool m_IsDeserializing;
        public bool IsDeserializing { get { return m_IsDeserializing; } set { SetProperty(ref m_IsDeserializing, value); } }
        /// <summary>
        /// Holds an object reference, so the setter and this setting share that object, and changes
        /// made inside it raise no notification here.
        /// </summary>
        private IRollInfoInput m_LastSampleRollInput;
        public IRollInfoInput LastSampleRollInput { get { return m_LastSampleRollInput; } set { SetProperty(ref m_LastSampleRollInput, value); } }
        private bool m_LoadArticleAutomatically;
        public bool LoadArticleAutomatically { get { return m_LoadArticleAutomatically; } set { SetProperty(ref m_LoadArticleAutomatically, value); } }
        private string m_Login;
        public string Login { get { return m_Login; } set { SetProperty(ref m_Login, value); } }
        private string m_MacAddress;
        public string MacAddress { get { return m_MacAddress; } set { SetProperty(ref m_MacAddress, value); } }
        /// <summary>
        /// Arrays are stored by reference; changing an element in place bypasses SetProperty and
        /// raises no notification.
        /// </summary>
        private string[] m_NamedCaptureGroups;
        public string[] NamedCaptureGroups { get { return m_NamedCaptureGroups; } set { SetProperty(ref m_NamedCaptureGroups, value); } }
        private bool m_ParseArticleID;
        public bool ParseArticleID { get { return m_ParseArticleID; } set { SetProperty(ref m_ParseArticleID, value); } }
        private bool m_NasInUse;
        public bool NasInUse { get { return m_NasInUse; } set { SetProperty(ref m_NasInUse, value); } }
        private string m_NetworkDevices;
        public string NetworkDevices { get { return m_NetworkDevices; } set { SetProperty(ref m_NetworkDevices, value); } }
        private string m_NetworkInfoCommand;
        public string NetworkInfoCommand { get { return m_NetworkInfoCommand; } set { SetProperty(ref m_NetworkInfoCommand, value); } }
        private string m_NSLookupCommand;
        public string NSLookupCommand { get { return m_NSLookupCommand; } set { SetProperty(ref m_NSLookupCommand, value); } }
        private string m_PressName;
        public string PressName { get { return m_PressName; } set { SetProperty(ref m_PressName, value); } }
        private string m_PublicQLinkHostName;
        public string PublicQLinkHostName { get { return m_PublicQLinkHostName; } set { SetProperty(ref m_PublicQLinkHostName, value); } }
        /// <summary>
        /// Network names and addresses are plain strings with no format check.
        /// </summary>
        private string m_PublicQLinkIPAddress;
        public string PublicQLinkIPAddress { get { return m_PublicQLinkIPAddress; } set { SetProperty(ref m_PublicQLinkIPAddress, value); } }
        private string m_PublicQLinkMacAddress;
        public string PublicQLinkMacAddress { get { return m_PublicQLinkMacAddress; } set { SetProperty(ref m_PublicQLinkMacAddress, value); } }
        /// <summary>
        /// Starts at the enum's zero value until set.
        /// </summary>
        private QLinkExpressionInputMode m_RollInfoInputMode;
        public QLinkExpressionInputMode RollInfoInputMode { get { return m_RollInfoInputMode; } set { SetProperty(ref m_RollInfoInputMode, value); } }
        private string m_ShutDownCommand;
        public string ShutDownCommand { get { return m_ShutDownCommand; } set { SetProperty(ref m_ShutDownCommand, value); } }
        private bool m_ShutdownNas;
        public bool ShutdownNas { get { return m_ShutdownNas; } set { SetProperty(ref m_ShutdownNas, value); } }
        private bool m_UseJobManagement;
        public bool UseJobManagement { get { return m_UseJobManagement; } set { SetProperty(ref m_UseJobManagement, value); } }
        private bool m_PrenameRolls;
        public bool PrenameRolls { get { return m_PrenameRolls; } set { SetProperty(ref m_PrenameRolls, value); } }
        private bool m_UseProductionWithoutQLink;
        public bool UseProductionWithoutQLink { get { return m_UseProductionWithoutQLink; } set { SetProperty(ref m_UseProductionWithoutQLink, value); } }
        /// <summary>
        /// Same as the capture groups: stored by reference, so element changes raise no
        /// notification.
        /// </summary>
        private string[] m_InputGroupNames;
        public string[] InputGroupNames { get { return m_InputGroupNames; } set { SetProperty(ref m_InputGroupNames, value); } }
        private bool m_ShowQLinkButtonAlsoForArchiver;
        public bool ShowQLinkButtonAlsoForArchiver { get { return m_ShowQLinkButtonAlsoForArchiver; } set { SetProperty(ref m_ShowQLinkButtonAlsoForArchiver, value); } }
        /// <summary>
        /// Both order space limits are in gigabytes, unlike the megabyte limit for archived rolls;
        /// nothing here checks that the warning level lies above the minimum.
        /// </summary>
        private int m_WarnOrdersSpaceGB;
        public int WarnOrdersSpaceGB { get { return m_WarnOrdersSpaceGB; } set { SetProperty(ref m_WarnOrdersSpaceGB, value); } }
        private int m_MinOrdersSpaceGB;
        public int MinOrdersSpaceGB { get { return m_MinOrdersSpaceGB; } set { SetProperty(ref m_MinOrdersSpaceGB, value); } }
        private bool m_EditorAutoStart;
        public bool EditorAutoStart { get { return m_EditorAutoStart; } set { SetProperty(ref m_EditorAutoStart, value); } }
        private bool m_AllowUserToKillEditorProcess;
        public bool AllowUserToKillEditorProcess { get { return m_AllowUserToKillEditorProcess; } set { SetProperty(ref m_AllowUserToKillEditorProcess, value); } }
    }
}
