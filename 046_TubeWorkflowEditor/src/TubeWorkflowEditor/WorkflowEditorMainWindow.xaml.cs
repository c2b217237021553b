/*
 * Main WPF window of a roll workflow editor. It loads a roll ticket either offline, from the
 * directory that holds its defect file, or online, through WCF channels to a running inspection
 * service. It shows the roll's defects on the rollMap control and lets the user edit waste zones,
 * ignore zones, lanes and single defects. The constructor fixes an Online or Offline connection
 * mode once; in Online mode a dispatcher timer keeps polling live counters or job data and can
 * switch rolls on its own. Every load goes through UnloadRoll, which saves the workflow and
 * releases the roll-user lock. A background thread takes show-defect-image tasks from a shared
 * queue and hands the drawing to the dispatcher. The WCF channels and the defects-data singletons
 * are static, so all instances of this window share them.
 */
using AuxiliaryFunctions;
using Brilato.Core;
using Brilato.Licensing;
using JalbeNix.QLink;
using JalbeNix.QLink.Resources;
using JalbeNix.QLink.RollManagement;
using JalbeNix.QLink.Services;
using JalbeNix.QLink.UI;
using JalbeNix.QLink.UI.Settings;
using JalbeNix.RollMap;
using JalbeNix.ServiceRegistry;
using RemotableObjects.WcfClient;
using RemotableObjects.WcfService.Interface;
using RemoteCore.WCF.ClientServer;
using RemoteCore.WCF.Configuration;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Enums.QLink;
using TubeContracts.Inspection;
using TubeContracts.QLink;
using TubeRecorder.DefectFile;
using TubeSystem;
using TubeSystem.Objects;
using TubeSystem.Objects.Orders;
using TubeSystem.Objects.RollMap;
using TubeSystem.Workflow;
using TubeSystem.Workflow.NetCounters;
using TubeWorkflowXAMLExtension;
using TubeWpfControls.Commands;
using TubeWpfControls.Extensions;
using TubeWpfControls.Utilities;

namespace TubeWorkflowEditor
{
	public partial class WorkflowEditorMainWindow : Window, INotifyPropertyChanged, IProvideRollInformation
	{
		#region queues
		/// <summary>
		/// Holds every roll ticket source the editor knows; its LocalPress part feeds the pending
		/// count, the pending-roll lookup and the production-roll lookup.
		/// </summary>
		private EditorRollTicketSources m_EditorQueues;
		/// <summary>
		/// Same object as m_EditorQueues.LocalPress, taken once in the constructor. It is read
		/// before HasLocalPress is checked, so the code reaching it must run only when a local
		/// press exists or must accept whatever LocalPress returns.
		/// </summary>
		private EditorRollTicketQueues localPressQueues;
		#endregion

		#region static properties
		/// <summary>
		/// Creates the offline DefectsData lazily, bound to the offline presenter registrar, and
		/// then keeps returning it. Every offline roll load reuses this single instance. Data from
		/// the previous roll is removed by defectsData.Clear() during unload, not by creating a new
		/// object.
		/// </summary>
		public static DefectsData CreateDefectsDataInstance()
		{
			return mOfflineDefectsDataInstance ?? (mOfflineDefectsDataInstance = new DefectsData(OfflineDefectPresentersRegistrarInstance));
		}

		/// <summary>
		/// Backing field for the shared offline DefectsData; null until CreateDefectsDataInstance
		/// first runs.
		/// </summary>
		protected static DefectsData mOfflineDefectsDataInstance = null;
		/// <summary>
		/// Lazily created registrar for the offline DefectsData. OfflineSetupRollMap sets its
		/// Presenter to rollMap, and SwitchOfflineToOnline sets it back to null so the offline data
		/// no longer draws on the map.
		/// </summary>
		public static DefectPresentersRegistrar OfflineDefectPresentersRegistrarInstance
		{
			get { return mOfflineDefectPresentersRegistrarInstance ?? (mOfflineDefectPresentersRegistrarInstance = new DefectPresentersRegistrar()); }
		}
		protected static DefectPresentersRegistrar mOfflineDefectPresentersRegistrarInstance = null;

		/// <summary>
		/// we need access to WCF services on every new CurrentRoll activation
		/// </summary>
		private static RemotableObjects.WcfService.Interface.IWcfDataService
            wcfDataChannel = null;

		/// <summary>
		/// we need access to WCF services on every new CurrentRoll activation
		/// </summary>
		private static RemotableObjects.WcfService.Interface.IWcfFileService
            wcfFileChannel = null;

		/// <summary>
		/// we need access to WCF services on every new CurrentRoll activation
		/// </summary>
		private static RemotableObjects.WcfService.Interface.IWcfConfigService
            wcfConfigChannel = null;

		/// <summary>
		/// we need access to WCF services on every new CurrentRoll activation
		/// </summary>
		private static RemotableObjects.WcfService.Interface.IWcfJobService
            wcfJobChannel = null;

		/// <summary>
		/// we need access to WCF services on every new CurrentRoll activation
		/// </summary>
		private static RemotableObjects.WcfService.Interface.IWcfWorkflowService
            wcfWorkflowChannel = null;

		/// <summary>
		/// we need access to WCF services on every new CurrentRoll activation
		/// </summary>
		private static RemotableObjects.WcfService.Interface.IWcfRollTicketChangeService
            wcfRollTicketChangeChannel = null;

		/// <summary>
		/// we need access to WCF services on every new CurrentRoll activation
		/// </summary>
		private static RemotableObjects.WcfClient.nqWcfDefectFile
            wcfDefectFile = null;

		/// <summary>
		/// we need access to WCF services on every new CurrentRoll activation
		/// </summary>
		private static RemotableObjects.WcfClient.nqWcfConfigInfo
            wcfConfigInfo = null;

		/// <summary>
		/// we need access to WCF services on every new CurrentRoll activation
		/// </summary>
		private static RemotableObjects.WcfClient.nqWcfJob
            wcfJob = null;

		/// <summary>
		/// we need access to WCF services on every new CurrentRoll activation
		/// </summary>
		private static RemotableObjects.WcfClient.nqWcfWorkflow
            wcfWorkflow = null;

		/// <summary>
		/// Client for pushing roll ticket changes to the server. CreateWorkflowClient creates it
		/// together with its channel. Callers use the null-conditional operator, so nothing is sent
		/// while it was never created.
		/// </summary>
		private static RemotableObjects.WcfClient.nqWcfRollTicketChange wcfRollTicketChange = null;

		/// <summary>
		/// Filled by GetStaticSizes in CreateDefectsDataInstanceAsClient. The sum of repeats per
		/// roll and reference images per roll sizes the WCF defect file; for example 1000 repeats
		/// plus 50 reference images gives a capacity of 1050.
		/// </summary>
		private static int MaxNumberOfReferenceImagesPerRoll;
		private static int MaxNumberOfImagesPerLane;
		private static int MaximumNumberOfRepeatsPerRoll;
		private static int CurrentImagesPerLane;

		/// <summary>
		/// Thrown by OfflineSetupRollMap when the roll-user lock cannot be taken.
		/// LoadItemAndItsWorkflow catches it and unregisters the roll; SwitchOnlineToPending
		/// catches it and does nothing further.
		/// </summary>
		class RollTicketLockedException : Exception 
        {
            public RollTicketLockedException()
            {
            }
        }
		#endregion

		#region dependency properties
		/// <summary>
		/// Backing property for IsRollMapOnline. Its change callback writes the inverse into
		/// IsRollMapOffline, so XAML can bind to either flag.
		/// </summary>
		public static readonly DependencyProperty IsRollMapOnlineProperty =
			DependencyProperty.Register("IsRollMapOnline", typeof(bool), typeof(WorkflowEditorMainWindow), new PropertyMetadata(false, IsRollMapOnlinePropertyChanged));

		/// <summary>
		/// The default true matches the false default of IsRollMapOnline, so both flags agree
		/// before the first change.
		/// </summary>
		public static readonly DependencyProperty IsRollMapOfflineProperty =
			DependencyProperty.Register("IsRollMapOffline", typeof(bool), typeof(WorkflowEditorMainWindow), new PropertyMetadata(true));

		/// <summary>
		/// Number of pending roll tickets shown in the window. SetPendingCount writes it at setup
		/// and on every file watcher event of the pending queue.
		/// </summary>
		public static readonly DependencyProperty ActualLengthOfInQueueProperty =
			DependencyProperty.Register("ActualLengthOfInQueue", typeof(int), typeof(WorkflowEditorMainWindow), new PropertyMetadata(0));

		/// <summary>
		/// Lane count of the roll map. The default is 1, and a change remeasures, rearranges and
		/// redraws the window. ActiveLanesCallback forwards each new value to rollMap.
		/// </summary>
		public static readonly DependencyProperty ActiveLanesProperty =
			DependencyProperty.Register("ActiveLanes", typeof(int), typeof(WorkflowEditorMainWindow), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, ActiveLanesCallback));

		/// <summary>
		/// Editing permission for the loaded roll. The coercion returns the value unchanged and the
		/// change callback is empty, so tool availability follows only from the command predicates
		/// that read CanEdit.
		/// </summary>
		public static readonly DependencyProperty CanEditProperty =
		   DependencyProperty.Register("CanEdit", typeof(bool), typeof(WorkflowEditorMainWindow),
		   new PropertyMetadata(true, (d, e) => { }, CoerceCanEdit));

		/// <summary>
		/// Lazily created registrar handed to nqWcfDefectsData for live data. OnlineSetupRollmap
		/// sets its Presenter to rollMap, and switching to an offline or pending roll sets it back
		/// to null.
		/// </summary>
		public static DefectPresentersRegistrar OnlineDefectPresentersRegistrarInstance { get { return mOnlineDefectPresentersRegistrarInstance ?? (mOnlineDefectPresentersRegistrarInstance = new DefectPresentersRegistrar()); } }
		protected static DefectPresentersRegistrar mOnlineDefectPresentersRegistrarInstance = null;

		/// <summary>
		/// Registered without a default, so it holds the enum's zero value until UpdateViewerMode
		/// first writes it. The CLR property has no setter, so UpdateViewerMode is the only writer
		/// in this class.
		/// </summary>
		public static readonly DependencyProperty ViewerModeProperty = DependencyProperty.Register(nameof(ViewerMode), typeof(WorkflowEditorMode), typeof(WorkflowEditorMainWindow));
		#endregion

		#region properties
		/// <summary>
		/// Plain copy of IsRollMapOnline that is written in the same setter.
		/// DependencyObject.GetValue may only run on the dispatcher thread, so background code
		/// reads this field instead.
		/// </summary>
		private bool isRollMapOnline;

		/// <summary>
		/// Read by DataViewingThread and UpdateDataFromServerOpt. It can be true only after
		/// IsRollMapOnline has been set through its CLR setter.
		/// </summary>
		public bool IsRollMapOnline_ThreadSafe
		{
			get { return isRollMapOnline; }
		}

		/// <summary>
		/// Writes the thread-safe field before the dependency property. A value set through
		/// SetValue or a binding would update only the dependency property and leave the field
		/// unchanged.
		/// </summary>
		public bool IsRollMapOnline
		{
			get { return (bool)GetValue(IsRollMapOnlineProperty); }
			set
			{
				isRollMapOnline = value;
				SetValue(IsRollMapOnlineProperty, isRollMapOnline);
			}
		}

		/// <summary>
		/// Keeps IsRollMapOffline as the exact inverse of every new IsRollMapOnline value.
		/// </summary>
		private static void IsRollMapOnlinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var window = d as WorkflowEditorMainWindow;
			if (window == null)
			{
				return;
			}
			window.IsRollMapOffline = !(bool)e.NewValue;
		}

		public bool IsRollMapOffline
		{
			get { return (bool)GetValue(IsRollMapOfflineProperty); }
			set { SetValue(IsRollMapOfflineProperty, value); }
		}

		public int ActualLengthOfInQueue
		{
			get { return (int)GetValue(ActualLengthOfInQueueProperty); }
			set { SetValue(ActualLengthOfInQueueProperty, value); }
		}

		/// <summary>
		/// The CLR setter clamps to RollMapMaxActiveLanes; for example, setting 80 stores 64.
		/// </summary>
		public int ActiveLanes
		{
			get { return (int)GetValue(ActiveLanesProperty); }
			set
			{
				int lanes = Math.Min(value, RollMapMaxActiveLanes);
				SetValue(ActiveLanesProperty, lanes);
			}
		}

		private static void ActiveLanesCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var window = d as WorkflowEditorMainWindow;
			if (window == null)
			{
				return;
			}
			// Values set through bindings or SetValue skip the clamping CLR setter, so the value
			// pushed to rollMap is clamped again here.
			int lanes = (int)e.NewValue;
			window.rollMap.ActiveLanes = Math.Min(lanes, RollMapMaxActiveLanes);
		}

		public bool CanEdit
		{
			get { return (bool)GetValue(CanEditProperty); }
			set { SetValue(CanEditProperty, value); }
		}

		/// <summary>
		/// Passes the value through as a bool, so every value can be stored unchanged.
		/// </summary>
		private static object CoerceCanEdit(DependencyObject d, object value)
		{
			return (bool)value;
		}

		/// <summary>
		/// Because IRollTicket is an interface, != compares references. Assigning a different
		/// ticket object for the same roll still raises PropertyChanged.
		/// </summary>
		public TubeContracts.QLink.IRollTicket CurrentRoll
		{
			get { return m_CurrentRoll; }
			set
			{
				if (value != m_CurrentRoll)
				{
					m_CurrentRoll = value;
					NotifyPropertyChange();
				}
			}
		}

		/// <summary>
		/// Every assignment recomputes ViewerMode, even when the usage value stays the same.
		/// </summary>
		public TubeContracts.QLink.RollTicketUsage CurrentRollUsage
		{
			get { return m_currentRollUsage; }
			set
			{
				m_currentRollUsage = value;
				UpdateViewerMode();
			}
		}

		/// <summary>
		/// When the settings say Editor, the mode stays Editor. Otherwise Viewable usage gives
		/// Viewer, Editable usage gives Editor, and None keeps the mode from the settings. For
		/// example, settings Viewer with an Editable roll gives Editor, and settings Viewer with
		/// usage None stays Viewer.
		/// </summary>
		private void UpdateViewerMode()
		{
			var mode = m_EditorSettings.ViewerMode;
			if (mode != WorkflowEditorMode.Editor)
			{
				if (m_currentRollUsage == TubeContracts.QLink.RollTicketUsage.Viewable)
				{
					mode = WorkflowEditorMode.Viewer;
				}
				else if (m_currentRollUsage == TubeContracts.QLink.RollTicketUsage.Editable)
				{
					mode = WorkflowEditorMode.Editor;
				}
			}
			SetValue(ViewerModeProperty, mode);
		}

		public WorkflowEditorMode ViewerMode
		{
			get { return (WorkflowEditorMode)GetValue(ViewerModeProperty); }
		}

		/// <summary>
		/// When true, a newly drawn or moved waste zone is checked with CheckWasteZoneUnion and,
		/// where that returns other zones, replaced by one merged zone.
		/// </summary>
		public bool AllowUserWasteZoneUnion { get; set; } = true;
		/// <summary>
		/// Recomputed after waste zone and toggle edits and sent to the server in Online connection
		/// mode. It also gets the roll description when a roll is loaded.
		/// </summary>
		private WebNetCountersSupport webNetCounters = new WebNetCountersSupport();
        #endregion

		#region INotifyPropertyChanged
		/// <summary>
		/// Starts with an empty handler, so NotifyPropertyChange can raise the event without a null
		/// check.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = (d, e) => { };

		/// <summary>
		/// CallerMemberName fills in the name of the calling property, as the CurrentRoll setter
		/// relies on.
		/// </summary>
		public void NotifyPropertyChange([CallerMemberName] string propertyName = "")
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Called by MinClose after it has hidden all windows and the process is meant to keep
		/// running.
		/// </summary>
		protected internal Action HideMainWindow;
		#endregion

		#region private members
		/// <summary>
		/// One-shot flag. The first ArrangeOverride clears it and applies zoom 100 once the layout
		/// has a size.
		/// </summary>
		private bool FullScaleZoomOnStartup = true;
		/// <summary>
		/// Related to unsual WM_USER message from outside
		/// </summary>
		private HwndSource hwndSource;
		/// <summary>
		/// The standard Win32 WM_USER base value; WndProc reacts to WM_USER plus 0x100.
		/// </summary>
		private static uint WM_USER = 0x00000400;

		/// <summary>
		/// At most one data viewing thread exists. CreateDataViewingThread sets it, and
		/// WaitForFinishDataViewingThread clears it after a successful join.
		/// </summary>
		private Thread dataViewingThread;

		/// <summary>
		/// Reused across roll loads while its worker is alive (see CreateRollMapProcessingClass)
		/// and disposed in ShutDownMainWindowThreads.
		/// </summary>
		private nQLinkDynamicRollMapProcessingClass dynamicRollMapProcessingClass;
		/// <summary>
		/// Stop flag polled by DataViewingThread. FinishDataViewingThread sets it and then queues a
		/// BreakTask so a blocked consumer wakes up and sees it.
		/// </summary>
		private static bool finishDataViewingThread = false;

		/// <summary>
		/// Either the shared offline DefectsData or a fresh nqWcfDefectsData from
		/// CreateDefectsDataInstanceAsClient. Online code tells them apart with an as cast to
		/// nqWcfDefectsData.
		/// </summary>
		private DefectsData defectsData;
		/// <summary>
		/// Current roll map selection. A fresh SelectedDefect replaces it on each load and on
		/// deselection. ToggleSomething treats DefectPosition &gt;= 0 as a selected defect.
		/// </summary>
		private SelectedDefect m_SelectedDefect = new SelectedDefect();
		private RollManagementConfiguration m_RollManagementConfig;
		/// <summary>
		/// Lane count seen at the previous server poll. int.MinValue means no baseline yet. Once a
		/// baseline exists, a different count while in production makes UpdateDataFromServerOpt
		/// leave the online roll.
		/// </summary>
		private int CurrentClearCounter = int.MinValue;

		/// <summary>
		/// Provide general image buffers for all views
		/// </summary>
		private RewinderImageBuffer m_ImageBuffers = new RewinderImageBuffer(rowHeight: 4096, colWidth: 4096, aDescription: "nqFastNcc64x64.m_ImageBuffers");

		/// <summary>
		/// Job data from the server. RollManagementConfiguration shares it, and its UniqueRollID
		/// picks the production roll when SwitchOfflineToOnline gets no explicit roll.
		/// </summary>
		private ProductionInfo m_CurrentProductionInfo = new ProductionInfo();

		/// <summary>
		/// Read once when the field is initialized. The as cast yields null if the registry entry
		/// has another type, and the constructor dereferences it right away.
		/// </summary>
		private IQLinkEditorSettings m_EditorSettings =
			ServiceExtensions.Settings[SettingsType.QLinkEditor] as IQLinkEditorSettings;

		/// <summary>
		/// The storage service.
		/// </summary>
		private TubeContracts.IO.IStorageService m_StorageService =
			ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.Storage] as TubeContracts.IO.IStorageService;

		/// <summary>
		/// Reentrancy guard for the async timer tick. Its value also makes the roll management
		/// button and an explicit online switch refuse to run while a tick is in progress.
		/// </summary>
		private bool TimerExecuting = false;

		/// <summary>
		/// Created lazily by the CommandRollMapOnlineStatus getter, which also hands out this
		/// instance to code that casts it to set IsChecked.
		/// </summary>
		private TubeWpfControls.Commands.CheckedTextRelayCommand
		commandRollMapOnlineStatus = null;

		private TubeWpfControls.Commands.CheckedRelayCommand
		commandRollMapRunning = null;

		private TubeWpfControls.Commands.CheckedRelayCommand
		commandWasteZone = null;

		private TubeWpfControls.Commands.CheckedRelayCommand
		commandIgnoreZone = null;

		private TubeWpfControls.Commands.RelayCommand
		commandWorkflowObject = null;

		private TubeWpfControls.Commands.RelayCommand
		toggleRollMapObject = null;

		private TubeWpfControls.Commands.CheckedTextRelayCommand
		commandLane = null;

		/// <summary>
		/// Name this editor registers in a roll's user list to lock the roll. UnregisterRoll
		/// releases it under the same name.
		/// </summary>
		const string ROLL_USER_WORKFLOW = "QLINK";

		/// <summary>
		/// Created lazily by StartDispatcherTimer on the first start and then reused.
		/// </summary>
		private DispatcherTimer AutoRollMapUpdateTimer;

		#region aux const
		/// <summary>
		/// Upper bound applied to ActiveLanes both in its setter and in its change callback.
		/// </summary>
		const int RollMapMaxActiveLanes = 64;
		#endregion

		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// These fields are filled by reference through out parameters of the WCF counter and job
		/// calls. Position is then pushed into rollMap.Position, and the two repeat totals are
		/// passed to UpdateCurrentProductionRoll.
		/// </summary>
		private double Position;
		private int RepeatCounterTotal;
		private int LabelCounterTotal;
		private int GoodLabelCounterTotal;
		private int DefectiveLabelCounterTotal;
		private int GoodRepeatCounterTotal;
		private int DefectiveRepeatCounterTotal;

		/// <summary>
		/// Defect file of the loaded offline roll. UnloadRoll disposes and clears it unless its
		/// Mode is EXCEPTION.
		/// </summary>
		private nqDefectFile defectFileR;

		/// <summary>
		/// Created at the end of the constructor. TryRestartAutoSaveTimer and StopAutoSaveTimer
		/// dereference it, so neither may run earlier.
		/// </summary>
		private readonly DispatcherTimer m_AutoSaveTimer;
		/// <summary>
		/// Set once in the constructor. Online requires both a local press and a successful
		/// AllServicesUp probe.
		/// </summary>
		private readonly QLinkConnectionMode m_ConnectionMode;
		/// <summary>
		/// Created in RollManagementWindowSetup during construction, after WindowSetup and the WCF
		/// setup have run.
		/// </summary>
		private RollManagementWindow m_RollManagementWindow = null;
		private SettingsWindow m_SettingsWindow = null;
		private DefectImageViewController imageViewController = null;
		/// <summary>
		/// Starts as RollTicket.Empty rather than null, so the IsEmpty and IsSameRollAs calls work
		/// before any roll is loaded.
		/// </summary>
		TubeContracts.QLink.IRollTicket m_CurrentRoll = RollTicket.Empty;
		TubeContracts.QLink.RollTicketUsage
			m_currentRollUsage = RollTicketUsage.None;

		#endregion

		#region wcf clients
		/// <summary>
		/// Close on a faulted WCF channel throws, so a faulted channel is aborted instead. Any
		/// other state goes through a normal Close.
		/// </summary>
		protected static void CloseAlsoFaulted(IContextChannel channel)
		{
			if (channel.State == CommunicationState.Faulted)
			{
				channel.Abort();
				return;
			}
			((ICommunicationObject)channel).Close();
		}

		/// <summary>
		/// Probes the server by opening a short-lived data channel and calling
		/// GetAllMachineCounters. Any exception is logged at Info level and gives false. The
		/// finally block closes the probe channel in both outcomes. The constructor probes twice:
		/// once inside WindowSetup and once to choose the connection mode.
		/// </summary>
		protected static bool AllServicesUp()
		{
			IWcfDataService dataChannel = null;
			try
			{
				dataChannel = Client.MakeWcfDataChannel(WcfSessionConfiguration.DataContractType, WcfSessionConfiguration.UseTcp,
					WcfSessionConfiguration.TransferMode, WcfSessionConfiguration.TcpSecurityMode,
					WcfSessionConfiguration.TcpReliableSessionEnabled, WcfSessionConfiguration.PipeSecurityMode,
					RegisterKnownBinaryTubeScanTypes.Instance);
				dataChannel.GetAllMachineCounters();
				return true;
			}
			catch (Exception ex)
			{
				logger.Info(ex, "WCF Data channel not available.");
				return false;
			}
			finally
			{
				if (dataChannel != null)
				{
					CloseAlsoFaulted((IContextChannel)dataChannel);
				}
			}
		}

		/// <summary>
		/// Idempotent: the static channel and its nqWcfJob wrapper are each created only when still
		/// null, so later calls reuse them.
		/// </summary>
		private static void CreateJobClient()
		{
			if (wcfJobChannel == null)
			{
				wcfJobChannel = Client.MakeWcfJobChannel(WcfSessionConfiguration.DataContractType, WcfSessionConfiguration.UseTcp,
					WcfSessionConfiguration.TransferMode, WcfSessionConfiguration.TcpSecurityMode,
					WcfSessionConfiguration.TcpReliableSessionEnabled, WcfSessionConfiguration.PipeSecurityMode,
					RegisterKnownBinaryTubeScanTypes.Instance);
			}
			if (wcfJob == null)
			{
				wcfJob = new nqWcfJob(wcfJobChannel);
			}
		}

		/// <summary>
		/// Idempotent like CreateJobClient; creates the workflow channel and client, then the roll
		/// ticket change channel and client, only where they are still null.
		/// </summary>
		private static void CreateWorkflowClient()
		{
			if (wcfWorkflowChannel == null)
			{
				wcfWorkflowChannel = Client.MakeWcfWorkflowChannel(WcfSessionConfiguration.DataContractType, WcfSessionConfiguration.UseTcp,
					WcfSessionConfiguration.TransferMode, WcfSessionConfiguration.TcpSecurityMode,
					WcfSessionConfiguration.TcpReliableSessionEnabled, WcfSessionConfiguration.PipeSecurityMode,
					RegisterKnownBinaryTubeScanTypes.Instance);
			}
			if (wcfWorkflow == null)
			{
				wcfWorkflow = new nqWcfWorkflow(wcfWorkflowChannel);
			}
			if (wcfRollTicketChangeChannel == null)
			{
				wcfRollTicketChangeChannel = Client.MakeWcfRollTicketChangeChannel(WcfSessionConfiguration.DataContractType, WcfSessionConfiguration.UseTcp,
					WcfSessionConfiguration.TransferMode, WcfSessionConfiguration.TcpSecurityMode,
					WcfSessionConfiguration.TcpReliableSessionEnabled, WcfSessionConfiguration.PipeSecurityMode,
					RegisterKnownBinaryTubeScanTypes.Instance);
			}
			if (wcfRollTicketChange == null)
			{
				wcfRollTicketChange = new nqWcfRollTicketChange(wcfRollTicketChangeChannel);
			}
		}

		/// <summary>
		/// Unlike the job and workflow clients, this creates new data, config and file channels on
		/// every call and overwrites the static fields. GetStaticSizes must run before the defect
		/// file is built, because the sum of its values sets the file's capacity. It ends by making
		/// sure the job and workflow clients exist.
		/// </summary>
		protected static nqWcfDefectsData CreateDefectsDataInstanceAsClient()
		{
			wcfDataChannel = Client.MakeWcfDataChannel(WcfSessionConfiguration.DataContractType, WcfSessionConfiguration.UseTcp,
				WcfSessionConfiguration.TransferMode, WcfSessionConfiguration.TcpSecurityMode,
				WcfSessionConfiguration.TcpReliableSessionEnabled, WcfSessionConfiguration.PipeSecurityMode,
				RegisterKnownBinaryTubeScanTypes.Instance);
			wcfConfigChannel = Client.MakeWcfConfigChannel(WcfSessionConfiguration.DataContractType, WcfSessionConfiguration.UseTcp,
				WcfSessionConfiguration.TransferMode, WcfSessionConfiguration.TcpSecurityMode,
				WcfSessionConfiguration.TcpReliableSessionEnabled, WcfSessionConfiguration.PipeSecurityMode,
				RegisterKnownBinaryTubeScanTypes.Instance);
			wcfConfigInfo = new nqWcfConfigInfo(wcfConfigChannel);
			wcfConfigInfo.GetStaticSizes(out MaxNumberOfReferenceImagesPerRoll, out MaxNumberOfImagesPerLane,
				out MaximumNumberOfRepeatsPerRoll, out CurrentImagesPerLane);
			wcfFileChannel = Client.MakeWcfFileChannel(WcfSessionConfiguration.DataContractType, WcfSessionConfiguration.UseTcp,
				WcfSessionConfiguration.TransferMode, WcfSessionConfiguration.TcpSecurityMode,
				WcfSessionConfiguration.TcpReliableSessionEnabled, WcfSessionConfiguration.PipeSecurityMode,
				RegisterKnownBinaryTubeScanTypes.Instance);
			// The server supplies the defect file's location; the client only passes both values
			// on to nqWcfDefectFile.
			string filePath = wcfFileChannel.FilePath;
			string fileName = wcfFileChannel.FileName;
			var clientDefectsData = new nqWcfDefectsData(wcfDataChannel, OnlineDefectPresentersRegistrarInstance);
			wcfDefectFile = new nqWcfDefectFile(wcfFileChannel, filePath, fileName,
				(uint)(MaximumNumberOfRepeatsPerRoll + MaxNumberOfReferenceImagesPerRoll));
			CreateJobClient();
			CreateWorkflowClient();
			return clientDefectsData;
		}
		#endregion

		#region construction

		/// <summary>
		/// The static constructor runs through Application.Current.Dispatcher.Invoke, so the
		/// metadata override happens on the UI thread and requires an Application to exist.
		/// </summary>
		static WorkflowEditorMainWindow()
		{
			Application.Current.Dispatcher.Invoke(() => Run());
		}

		/// <summary>
		/// Sets the default desired frame rate of every Timeline to 20, which throttles all WPF
		/// animations in the process that do not set their own rate.
		/// </summary>
		private static void Run()
		{
			Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 20 });
		}

		/// <summary>
		/// Construction order matters. CurrentRollUsage must be set before SettingsWindowSetup
		/// reads ViewerMode. DataContext and the commands must exist before InitializeComponent
		/// creates the bindings. The setup methods that use XAML elements such as rollMap must run
		/// after InitializeComponent. The WCF probe and the connection-mode choice come after the
		/// visual setup.
		/// </summary>
		public WorkflowEditorMainWindow()
        {
            var splash = (ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.WaitScreen] as IWaitScreenService).Splash;


            m_EditorQueues = new EditorRollTicketSources();
			localPressQueues = m_EditorQueues.LocalPress;


            // Setting the usage also computes the first ViewerMode from the settings, which
            // SettingsWindowSetup and RollManagementWindowSetup read.
            CurrentRollUsage = TubeContracts.QLink.RollTicketUsage.None;

            DataContext = this;
			InitializeCommands();
			InitializeComponent();

			SettingsWindowSetup();
			RollMapDefaultSetup(aCreateWebUserWasteZones:false);
			WindowSetup(m_EditorSettings);
			ImageViewControllerSetup();
			splash.ReportProgress(JalbeNix.WaitScreen.Resources.Translations.LOADING_EDITORWCF);

			bool wcfServicesOnline = AllServicesUp();
			// The connection mode only says whether live switching is possible. The roll map
			// itself starts offline and goes online later through SwitchOfflineToOnline.
			m_ConnectionMode = m_EditorQueues.HasLocalPress && wcfServicesOnline
				? QLinkConnectionMode.Online 
				: QLinkConnectionMode.Offline;
			logger.Info("EditorQueues.HasLocalPress: '{0}'", m_EditorQueues.HasLocalPress);
			logger.Info("WCFServicesOnline: '{0}'", wcfServicesOnline);
			logger.Info("ConnectionMode: '{0}'", m_ConnectionMode);

			if (m_ConnectionMode == QLinkConnectionMode.Online)
			{
				logger.Info("TubeScan is running, all services up.");
				CreateJobClient();
				CreateWorkflowClient();
				StartWCFJobUpdateTimer();
				// Even in Online connection mode the map starts offline; the polling timer or the
				// roll management window triggers the actual switch.
				IsRollMapOnline = false;
			}

            splash.ReportProgress(JalbeNix.WaitScreen.Resources.Translations.LOADING_ROLELIST);
            RollManagementWindowSetup();
			
			// Queue events are enabled only after the roll management window and the timers are
			// set up.
			m_EditorQueues.EventsEnabled = true;

			// OnEditorSettingsChanged restarts the auto-save timer only when the auto-save
			// interval setting changes.
			m_EditorSettings.PropertyChanged += OnEditorSettingsChanged;
            m_AutoSaveTimer = new DispatcherTimer();
            m_AutoSaveTimer.Tick += OnAutoSaveTimer_Tick;
        }

		/// <summary>
		/// Saves only in Editor mode with a non-empty roll loaded. SaveWorkflow also checks the
		/// mode from the settings and whether defectsData exists.
		/// </summary>
		private void OnAutoSaveTimer_Tick(object sender, EventArgs e)
		{
			if (ViewerMode == WorkflowEditorMode.Editor && CurrentRoll != null && !CurrentRoll.IsEmpty)
			{
				SaveWorkflow(CurrentRoll);
			}
		}

		/// <summary>
		/// Any other settings property change is ignored here.
		/// </summary>
		private void OnEditorSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(m_EditorSettings.AutoSaveInverval_Minutes))
            {
                TryRestartAutoSaveTimer();
            }
        }

        /// <summary>
        /// The controller shows defect images in ZoomMinimap. Its window-size event is stored back
        /// into the settings, so the image window reopens at the same bounds.
        /// </summary>
        private void ImageViewControllerSetup()
		{
			imageViewController = new DefectImageViewController(ZoomMinimap);

			imageViewController.ImageViewWindowSizeUpdate += ImageViewController_ImageViewWindowSizeUpdate;
		}

		private void ImageViewController_ImageViewWindowSizeUpdate(Rect bounds)
		{
			m_EditorSettings.DefectImageWindowBounds = bounds;
		}

		/// <summary>
		/// Both commands can run only once m_SettingsWindow exists; the forced variant skips the
		/// access code prompt.
		/// </summary>
		private void InitializeCommands()
		{
			CommandSettings = new TubeWpfControls.Commands.ActionCommand(
				(p) => { ShowSettingsWindow(false); }, (p) => m_SettingsWindow != null);

			CommandSettingsForce = new TubeWpfControls.Commands.ActionCommand(
				(p) => { ShowSettingsWindow(true); }, (p) => m_SettingsWindow != null);
		}

		/// <summary>
		/// Full screen needs the StartFullScreen argument and no attached debugger. The pending
		/// count and its file watcher are wired only for a local press, and the count is hidden
		/// when the server probe fails. The Activated, Closing and Loaded handlers are attached
		/// here.
		/// </summary>
		private void WindowSetup(TubeContracts.Configuration.IQLinkEditorSettings settings)
		{
			if (AuxiliaryFunctions.CommandLineParser.Arguments.Instance["StartFullScreen"].IsSet && !Debugger.IsAttached)
			{
				WindowStyle = WindowStyle.None;
				WindowState = WindowState.Maximized;
			}

			// Uses the mode from the settings, not the ViewerMode dependency property, for the
			// window title.
			Title = m_EditorSettings.ViewerMode.GetGUIName();

			if (m_EditorQueues.HasLocalPress)
			{
				SetPendingCount(localPressQueues.Pending.Count);
				localPressQueues.Pending.FileWatcherChanged += rollTicketQueueInput_FileWatcherEvent;
			}

			if (!AllServicesUp())
			{
				TextBlockPendingCount.Visibility = Visibility.Collapsed;
			}

			Activated += MainWindow_Activated;

			Closing += WorkflowEditorMainWindow_Closing;

			Loaded += MainWindow_Loaded;
		}

		/// <summary>
		/// Passes whether the current ViewerMode is licensed, that is, not Unlicensed.
		/// </summary>
		private void SettingsWindowSetup()
		{
			m_SettingsWindow = new SettingsWindow(ViewerMode != WorkflowEditorMode.Unlicensed);
		}

		/// <summary>
		/// A visible but unfocused settings window only gets focus. Otherwise, unless force is set,
		/// a debugger is attached or the window is already visible, a non-empty access code is
		/// asked for on the text keyboard. A null result means the prompt was cancelled. The check
		/// ignores case, so typing "abc" for the code "ABC" passes.
		/// </summary>
		private void ShowSettingsWindow(bool force = false)
		{
			if (m_SettingsWindow == null)
			{
				return;
			}

			if (m_SettingsWindow.IsVisible && !m_SettingsWindow.IsFocused)
			{
				// grab focus - maybe blocked by imageview window
				m_SettingsWindow.Focus();
				return;
			}
			else if (!(force || Debugger.IsAttached || m_SettingsWindow.IsVisible))
			{
				if (!m_EditorSettings.SettingsCode.Equals(string.Empty))
				{
					string str = TubeControls.nqTextKeyboard.GetStringFromTextKeyboard();

					if (str is null)
					{
						return;
					}
					else
					{
						if (str.ToUpper() != m_EditorSettings.SettingsCode.ToUpper())
						{
							nqMessageBox.Show(TubeResources.UserMessages.INCORRECT_CODE_ACCESS_DENIED, nqMessageBox.nqMessageBoxButton.OK, true);
							return;
						}
					}
				}
			}

			m_SettingsWindow.Show();
		}

        /// <summary>
        /// Disposes the roll map processing worker, then stops and joins the data viewing thread.
        /// The join can throw InvalidOperationException after its 10 000 ms limit.
        /// </summary>
        protected internal void ShutDownMainWindowThreads()
		{
            if (dynamicRollMapProcessingClass != null)
			{
				dynamicRollMapProcessingClass.Dispose();
			}

			WaitForFinishDataViewingThread();
		}

		/// <summary>
		/// Shows the hidden window again; the defect image view reopens only when a roll is loaded.
		/// </summary>
		protected internal void ReactiveMainWindow()
		{
			Visibility = Visibility.Visible;

			//returning from hidden state does not need defect image view if no roll is completely unloaded
			if (!CurrentRoll.IsEmpty)
			{
				imageViewController.ShowImageView(isParentVisible: true);
			}
			Activate();
		}

		/// <summary>
		/// Closing is always cancelled. MinClose then decides whether to hide the window or to shut
		/// the application down.
		/// </summary>
		private void WorkflowEditorMainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			MinClose();
			e.Cancel = true;
		}

		/// <summary>
		/// Entry point for a shutdown driven by the host; it skips the confirmation dialog and the
		/// storage save in MinClose.
		/// </summary>
		public void TubeScanShutdown()
		{
			MinClose(tubeScanShutdown: true);
		}

		/// <summary>
		/// Saves the workflow and window bounds first. The application shuts down only if none of
		/// the watched processes runs, the host requests it, or ForceShutdown is set. Otherwise
		/// every window is hidden and HideMainWindow is called. When the user confirms, storage is
		/// saved only if the mode is licensed. The roll is then unloaded and the threads are
		/// stopped before Application.Shutdown.
		/// </summary>
		private void MinClose(bool tubeScanShutdown = false)
		{
			SaveWorkflow(CurrentRoll);
			try
			{
				m_EditorSettings.EditorWindowBounds = this.GetBounds();
			}
			catch (Exception ex)
			{
				logger.Warn(ex, "Could not determine the bounds of the editor/settings window");
			}

			if (!IsTubeScanProcessRunning || tubeScanShutdown || m_EditorSettings.ForceShutdown)
			{
				// Unlicensed is shown as Viewer in the shutdown question.
				var mode = ViewerMode != WorkflowEditorMode.Unlicensed ? ViewerMode : WorkflowEditorMode.Viewer;
				var editorShutdownMessage = String.Format(Translations.QUERY_CAN_CLOSE_EDITOR, mode);

				if (tubeScanShutdown || nqMessageBox.Show(editorShutdownMessage, nqMessageBox.nqMessageBoxButton.YesNo, true) == System.Windows.Forms.DialogResult.Yes)
				{
					if (!tubeScanShutdown)
					{
						if (ViewerMode != WorkflowEditorMode.Unlicensed)
						{
							m_StorageService.Save();
						}
					}

                    UnloadRoll();

					ShutDownMainWindowThreads();

					// The handler is detached before Application.Shutdown, so closing this window
					// during shutdown no longer routes back into MinClose and cancels.
					Closing -= WorkflowEditorMainWindow_Closing;

					logger.Info("WorkflowEditor exits normally");
					Application.Current.Shutdown();
				}
			}
			else
			{
				imageViewController.HideImageView();
				m_RollManagementWindow.Hide();
				m_SettingsWindow.Hide();
				Visibility = Visibility.Hidden;

				HideMainWindow?.Invoke();
			}
		}


		/// <summary>
		/// One-shot flag: only the first activation may load a roll automatically.
		/// </summary>
		private bool firstActivation = true;
		private void MainWindow_Activated(object sender, EventArgs e)
        {
            ControlGrid.Focus();
            // Topmost when full screen is requested without a debugger, or when the Topmost
            // argument is given.
            Topmost = (!Debugger.IsAttached && AuxiliaryFunctions.CommandLineParser.Arguments.Instance["StartFullScreen"].IsSet) || AuxiliaryFunctions.CommandLineParser.Arguments.Instance["Topmost"].IsSet;

            if (firstActivation)
            {
                firstActivation = false;
                // GetFirstPending may return null; LoadItemAndItsWorkflow then returns false
                // without loading.
                if (CurrentRoll.IsEmpty && m_EditorSettings.AutoRollLoad)
                {
                    var pending = m_EditorQueues.GetFirstPending();
                    LoadItemAndItsWorkflow(pending);
                }
            }
        }

        /// <summary>
        /// The window handle exists only once the window has loaded, so the message hook is
        /// attached here. The saved editor bounds are also applied here.
        /// </summary>
        private void MainWindow_Loaded(object sender, EventArgs e)
        {
            ControlGrid.Focus();
            hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            hwndSource.AddHook(WndProc);

            this.SetWindowPos(m_EditorSettings.EditorWindowBounds);
        }

        /// <summary>
        /// Never sets handled and always returns zero, so every message still goes on to default
        /// processing after the check.
        /// </summary>
        static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_USER + 0x100)
            {
                MessageBox.Show("WM_USER+0x100U received.");
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// The hash argument is not used; only the new count is shown.
        /// </summary>
        private void rollTicketQueueInput_FileWatcherEvent(int hash, int count)
		{
			SetPendingCount(count);
		}

		private void SetPendingCount(int count)
		{
			ActualLengthOfInQueue = count;
		}

		/// <summary>
		/// Looks up four process names in turn and stops at the first that has a running instance.
		/// It returns true if any one is found. The lookup runs on every read, for example on each
		/// failed timer tick in AutoRollMapUpdateTimer_Tick.
		/// </summary>
		private bool IsTubeScanProcessRunning
		{
			get
			{
				Process[] runTube = Process.GetProcessesByName("TubeScan");
				if (runTube.Length == 0)
				{
					runTube = Process.GetProcessesByName("TubeScan.vshost");
					if (runTube.Length == 0)
					{
						runTube = Process.GetProcessesByName("WpfWindowsMessagingTest");
						if (runTube.Length == 0)
						{
							runTube = Process.GetProcessesByName("WpfWindowsMessagingTest.vshost");
						}
					}
				}
				return runTube.Length > 0;
			}
		}
		#region thread methods
		/// <summary>
		/// The BreakTask wakes a consumer blocked on GetConsumingEnumerable, so it can see the flag
		/// that was set just before.
		/// </summary>
		internal void FinishDataViewingThread()
		{
			finishDataViewingThread = true;
			Brilato.Core.SequentialTasks.ConcurrentTasksQLink.Add(new Brilato.Core.BreakTask());
		}

		/// <summary>
		/// Returns at once when no thread exists. The worker itself waits on this window's
		/// dispatcher in invoke_SetDefectImage, so the wait here must not block dispatcher work. A
		/// failed join throws and leaves dataViewingThread set.
		/// </summary>
		internal void WaitForFinishDataViewingThread()
		{
			if (dataViewingThread != null)
			{
				int threadID = dataViewingThread.ManagedThreadId;
				logger.Info($"Try to set finished state for data viewing with sequency ID {threadID} to Stopped.");
				FinishDataViewingThread();
				logger.Info($"Finished state is set for data viewing with sequency ID {threadID} to Stopped.");
				int waitForFinishTimeout = 10_000;
				var success = ThreadEx.JoinWithPumping(dataViewingThread, waitForFinishTimeout);
				if (!success)
				{
					throw new InvalidOperationException($"Data viewing thread is not finished within {waitForFinishTimeout} milliseconds");
				}
				logger.Info($"Data viewing thread with sequency ID {threadID} is terminated normally.");
				dataViewingThread = null;
			}
		}

        /// <summary>
        /// First drops every queued task left over from earlier rolls, then loops until the stop
        /// flag is set. Inside the loop it blocks for the next task. Only ShowDefectImageTask
        /// entries are handled; a BreakTask or any other type is skipped. Any exception ends the
        /// thread after it is logged and passed to nqExceptionHandler.
        /// </summary>
        [STAThread]
        internal void DataViewingThread()
		{
			int threadID = dataViewingThread.ManagedThreadId;
			try
			{
				// Clear all tasks.
				while (Brilato.Core.SequentialTasks.ConcurrentTasksQLink.Count > default(int))
				{
					Brilato.Core.SequentialTask task;
					Brilato.Core.SequentialTasks.ConcurrentTasksQLink.TryTake(out task);
				}
				while (finishDataViewingThread == default(bool))
				{
					foreach (Brilato.Core.SequentialTask task in Brilato.Core.SequentialTasks.ConcurrentTasksQLink.GetConsumingEnumerable())
					{
						if (finishDataViewingThread) { break; }
						if (task?.TaskType == Brilato.Core.SequentialTaskType.ShowDefectImageTask)
						{
							var command = task as Brilato.Core.ShowDefectImageTask;

							// Reads the field copy of the online state because the dependency
							// property cannot be read from this thread. It picks the WCF file when
							// online and the offline file otherwise.
							var defectFile = IsRollMapOnline_ThreadSafe ? wcfDefectFile : defectFileR;

							Rect? zoomBounds = default(Rect?);
							// An optional minimum defect rectangle becomes the zoom bounds;
							// without it the image is shown unzoomed.
							if (command.MinDefectRectangle != null)
							{
								var relativeContentDefectRectangle = command.MinDefectRectangle.Value;
								zoomBounds = new Rect(relativeContentDefectRectangle.X, relativeContentDefectRectangle.Y, relativeContentDefectRectangle.Width, relativeContentDefectRectangle.Height);
							}
							invoke_SetDefectImage(defectFile, new TubeContracts.Inspection.WasteInfo()
							{
								WasteMask = command.WasteMask,
								DisabledLanesMask = command.DisabledLanesMask,
								RepeatConfig = command.RepeatConfig,
								DefectAreas = command.DefectRects,
								RepeatIndex = command.Repeat,

							}, zoomBounds);
						}
					}
				}
			}
			catch (Exception e)
			{
				logger.Error(e, "DataViewing Thread died.");
				nqExceptionHandler.HandleException(Dispatcher.CurrentDispatcher.Thread.Name, e);
			}
		}

		/// <summary>
		/// Does nothing when no defect file is loaded. Dispatcher.Invoke runs the display on the UI
		/// thread and blocks this worker until it finishes. A failure to draw is logged as a
		/// warning, so one bad image does not end the worker.
		/// </summary>
		private void invoke_SetDefectImage(nqDefectFile aDefectFile, TubeContracts.Inspection.IWasteInfo wasteInfo, Rect? zoomBounds)
		{
			if (aDefectFile == null)
				return;

			this.Dispatcher.Invoke(() =>
			{
				try
				{
					// Rotation comes from the current roll's repeat config and is false when the
					// roll has none.
					var rotateImage = CurrentRoll?.RepeatConfig is TubeContracts.Inspection.IRepeatConfig config ? config.RotateLiveImage : false;

					imageViewController.ShowDefectImage(m_ImageBuffers, wasteInfo, rotateImage, zoomBounds, this.Visibility == Visibility.Visible);
				}
				catch (Exception aEx)
				{
					logger.Warn(aEx, "Could not reconstruct defect image from repeat {0}", m_SelectedDefect);
				}
			});
		}
		#endregion

		/// <summary>
		/// Turns every dragging tool off, subscribes to all roll map events and starts with CanEdit
		/// false. A later load decides whether editing is allowed.
		/// </summary>
		private void RollMapDefaultSetup(bool aCreateWebUserWasteZones)
		{
			rollMap.IsDraggingZoomEnabled = false;
			rollMap.IsDraggingUserWasteZoneEnabled = false;
			rollMap.IsDraggingUserIgnoreZoneEnabled = false;
			rollMap.IsDraggingLaneEnabled = false;
			rollMap.IsCreateWebUserWasteZones = aCreateWebUserWasteZones;

			rollMap.UserWasteZoneDefined += rollMap_UserWasteZoneDefined;
			rollMap.UserWasteZoneChanged += rollMap_UserWasteZoneChanged;
			rollMap.UserIgnoreZoneDefined += rollMap_UserIgnoreZoneDefined;
			rollMap.LaneClicked += rollMap_LaneClicked;
			rollMap.DefectClicked += OnRollMapEntryClicked;
			rollMap.EventClicked += OnRollMapEntryClicked;
			rollMap.FreezeChanged += rollMap_FreezeChanged;

			rollMap.PreviewMouseDown += RollMap_PreviewMouseDown;

			rollMap.LaneStateChanged += OnRollMapLaneStateChanged;

			UnselectTools();

			CanEdit = false;
		}

        /// <summary>
        /// Pushes the whole current roll ticket to the server after a lane state change, but only
        /// when a roll is loaded and the change client exists. Exceptions are caught without
        /// further action.
        /// </summary>
        private void OnRollMapLaneStateChanged(TubeContracts.QLink.StateChangedEventArgs e)
        {
            try
            {
                if (!CurrentRoll.IsEmpty)
                {
                    wcfRollTicketChange?.UpdateRollTicket(CurrentRoll);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any mouse press on the map freezes it, which stops it from following the live position.
        /// </summary>
        private void RollMap_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			rollMap.Freeze(true, false);
		}

		/// <summary>
		/// Prepares the map for the live roll in a fixed order. Usage goes back to None, so
		/// ViewerMode follows the settings again. The image buffers must be resized to the repeat
		/// size in pixels before the processing class and the workflow use them.
		/// </summary>
		private void OnlineSetupRollmap(TubeContracts.QLink.IRollTicket roll)
		{
			JalbeNix.ServiceRegistry.CrashDiagnostic.Add("OnlineSetupRollmap", roll.ToString());
			CurrentRollUsage = TubeContracts.QLink.RollTicketUsage.None;
			webNetCounters?.SetRollDescription(roll, true);
			OnlineDefectPresentersRegistrarInstance.Presenter = rollMap;

			resetZoomView();
			CreateDataViewingThread();
			CurrentRoll = roll; // set the actual image buffer size to current repeat format
			var repeatConfig = roll.RepeatConfig;

			m_ImageBuffers.UpdateSize(
				repeatConfig.RepeatWidthPX,
				repeatConfig.RepeatHeightPX);

			CreateRollMapProcessingClass(m_ImageBuffers, repeatConfig,
				wcfDefectFile, defectsData);
			defectsData.LoadWorkflow(roll);

			m_SelectedDefect = new SelectedDefect();
			rollMap.ActiveLanes = ActiveLanes; // alle enabled
			rollMap.ActiveRoll = roll;

			// Extra tracks are built from license features. For example, distance monitoring and
			// ignore zones enabled give MeasurementDefect | Ignore.
			var roadMapTracks = default(InspectionDefectType);

			var monitoring = ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.License] as ILicenseService;
			if (monitoring.IsDistanceMonitoringEnabled()) // Feature: Distance monitoring license
			{
				roadMapTracks |= InspectionDefectType.MeasurementDefect;
			}
			if (monitoring.IsLicenseFeatureEnabled(Licenses.FEATURE_DTM_IGNORE_ZONES)) // Feature: Ignore zones analysis
			{
				roadMapTracks |= InspectionDefectType.Ignore;
			}
			if (monitoring.IsLicenseFeatureEnabled(Licenses.FEATURE_DTM_ONEROW)) // Defect type Onerow
			{
				roadMapTracks |= InspectionDefectType.Onerow;
			}
			if (monitoring.IsLicenseFeatureEnabled(Licenses.FEATURE_DTM_EDGE_INDENT)) // Defect type Indent
			{
				roadMapTracks |= InspectionDefectType.Indent;
			}

			// Tracks
			var rollMapTracks = RollMapTracks.Instance;
			rollMapTracks.Initialize(roadMapTracks);
			rollMap.TrackNames = rollMapTracks.TrackNames;
			rollMap.ExtraTracks = rollMapTracks.NumberOfTracks;

			((CheckedTextRelayCommand)CommandRollMapOnlineStatus).IsChecked = true;
			IsRollMapOnline = true;
			rollMap.UnFreeze(true);
			rollMap.Zoom100();
			UnselectTools();

			// In online mode editing depends only on the Editor mode, not on the roll state.
			CanEdit = ViewerMode == WorkflowEditorMode.Editor;
		}

		/// <summary>
		/// Tries to lock the roll under ROLL_USER_WORKFLOW for up to 500 ms. On failure it can show
		/// a modal dialog that lists the current users, and then returns false.
		/// </summary>
		private bool TryRegisterRollUser(TubeContracts.QLink.IRollTicket roll, bool interactive = true)
		{
			var rollUsers = new RollUserList(roll);

			if (!rollUsers.TryRegisterRollUser(ROLL_USER_WORKFLOW, ViewerMode, TimeSpan.FromMilliseconds(500)))
			{
				if (interactive)
				{
					var interactionWindow = new InteractionWindow(
						string.Format(Translations.ROLL_WARN_LOCKED+Environment.NewLine+rollUsers.GetUsersString(), roll),
						InteractionWindowStatus.Info);

					interactionWindow.ShowDialog();
				}

				return false;
			}
			return true;
		}

		/// <summary>
		/// Loads an offline roll from DeserializedFrom combined with RelativeDirectory. An
		/// unlicensed mode or a missing directory shows an info window and returns false. The
		/// previous roll is unloaded first. A lock failure throws RollTicketLockedException to the
		/// caller. A defect file that cannot be parsed shows a dialog and returns false.
		/// </summary>
		private bool OfflineSetupRollMap(TubeContracts.QLink.IRollTicket roll)
		{
			JalbeNix.ServiceRegistry.CrashDiagnostic.Add("OfflineSetupRollmap", roll.ToString());
			// Only a valid ticket can raise the usage, and with it ViewerMode, above None.
			if (roll.IsValid)
			{
				CurrentRollUsage = roll.AllowedUsage;
			}
			else
			{
				CurrentRollUsage = TubeContracts.QLink.RollTicketUsage.None;
			}
			var fullPath = Path.GetFullPath(Path.Combine(roll.DeserializedFrom, roll.RelativeDirectory));
			if (ViewerMode == WorkflowEditorMode.Unlicensed)
			{
				new InteractionWindow(string.Format(Translations.EDITOR_NOT_LICENSED, ViewerMode, roll.RollID, fullPath), InteractionWindowStatus.Info).Show();
				return false;
			}

			if (!Directory.Exists(fullPath))
			{
				new InteractionWindow(string.Format(Translations.ROLL_DATABASE_NOT_FOUND, fullPath), InteractionWindowStatus.Info).Show();
				return false;
			}

			try
			{
				// Passing this roll as the next roll lets SaveAndClearWorkflowAndRollData save
				// under the new ticket when it is the same roll.
				UnloadRoll(undeterminedRoll: roll);

				if (TryRegisterRollUser(roll, interactive:true))
				{
					defectsData = CreateDefectsDataInstance();
					OfflineDefectPresentersRegistrarInstance.Presenter = rollMap;
				}
				else
				{
					throw new RollTicketLockedException();
				}
			}
			catch (Exception)
			{
				throw;
			}

			nqDefectFile aNewDefectFile;
			InspectionDefectType currentDefectType;
			bool isLocked;

			try
			{
				aNewDefectFile = new nqDefectFile(fullPath, "rollmap.tdf");

				currentDefectType = aNewDefectFile.ParseRollMap(defectsData, out int defectiveRepeats);

				logger.Info($"A total of {defectiveRepeats} defective repeats were identified.");
			}
			catch (Exception aEx)
			{
				InteractionWindow warningWindow =
					new InteractionWindow(string.Format(Translations.ROLL_LOAD_NOT_SUCCESSFUL, roll),
						InteractionWindowStatus.Info);
				warningWindow.ShowDialog();
				logger.Error(aEx, "Could not initialize defect file from \"{0}\"", fullPath);
				return false;
			}

			// Editing is allowed only in Editor mode for a roll that is still InProduction; the
			// value becomes CanEdit further down.
			isLocked =
				ViewerMode == WorkflowEditorMode.Editor &&
				roll.State == RollState.InProduction;

			defectFileR = aNewDefectFile;

			// Stretches the range to the ticket's last repeat index. For example, RepeatCounter
			// 500 with Maximum 420 gives Maximum 499; a smaller counter leaves it unchanged.
			if (roll.RepeatCounter - 1 > defectsData.Maximum)
			{
				defectsData.Maximum = roll.RepeatCounter - 1;
			}

			defectsData.LoadWasteAndBookmarks(roll);
			defectsData.LoadWorkflow(roll);

			m_SelectedDefect = new SelectedDefect();
			// The lane count comes from the defect file; writing it through ActiveLanes also
			// applies the 64-lane clamp.
			rollMap.ActiveLanes = (int)defectFileR.NumberOfActiveLanes;
			ActiveLanes = rollMap.ActiveLanes;
			// Both the data and the map start at the last repeat, and the live Position marker is
			// hidden for offline rolls.
			defectsData.Position = defectsData.Maximum;
			rollMap.Position = defectsData.Maximum;
			rollMap.Maximum = defectsData.Maximum;

			// Tracks
			var rollMapTracks = RollMapTracks.Instance;
			rollMapTracks.Initialize(currentDefectType);
			rollMap.TrackNames = rollMapTracks.TrackNames;
			rollMap.ExtraTracks = rollMapTracks.NumberOfTracks;

			rollMap.ActiveRoll = roll;
			CreateDataViewingThread();

			m_ImageBuffers.UpdateSize(
				(int)defectFileR.MaxColumns,
				(int)defectFileR.MaxRows);

			CreateRollMapProcessingClass(m_ImageBuffers, roll.RepeatConfig, defectFileR,
				defectsData);
			rollMap.UnFreeze(true);
			rollMap.Zoom100();
			rollMap.HideMarker("Position");
			UnselectTools();

			// Only allow user interaction if roll has "in production" state
			CanEdit = isLocked;

			webNetCounters?.SetRollDescription(roll, true);

			// Runs after CanEdit is set, because the auto-save timer starts only when editing is
			// allowed.
			TryRestartAutoSaveTimer();

			return true;
		}

		/// <summary>
		/// Starts the auto save timer if the editor may edit and an auto save interval is configured,
		/// otherwise the timer stays stopped.
		/// </summary>
		private void TryRestartAutoSaveTimer()
		{
            // Stops first, so a new interval takes effect. For example, an interval of 5 saves
            // every five minutes, while 0 or less, no edit right, or a non-Editor mode leave the
            // timer stopped.
            StopAutoSaveTimer();
            if (ViewerMode != WorkflowEditorMode.Editor)
            {
                return;
            }

            if (CanEdit && m_EditorSettings.AutoSaveInverval_Minutes > 0)
            {
                m_AutoSaveTimer.Interval = TimeSpan.FromMinutes(m_EditorSettings.AutoSaveInverval_Minutes);
                m_AutoSaveTimer.Start();
            }
        }

		private void StopAutoSaveTimer()
		{
            m_AutoSaveTimer.Stop();
        }

		/// <summary>
		/// Unchecks the three tool buttons and hides the selection visuals on the map.
		/// </summary>
		private void UnselectTools()
		{
			btnSelectIgnoreZoneTool.IsChecked = false;
			btnSelectLaneTool.IsChecked = false;
			btnSelectWasteZoneTool.IsChecked = false;
			rollMap.HideSelectedDefectAndEventVisuals();
		}

		private bool OnRollLoadRequested(RollPreparation rollPreparation)
		{
			return LoadItemAndItsWorkflow(rollPreparation.Roll);
		}

		/// <summary>
		/// Stops the polling timer for the whole load, so a tick cannot switch rolls at the same
		/// time; finally restarts it even after an early return. A null roll gives false. While
		/// online, the roll is loaded as an offline roll. The same offline roll only has CanEdit
		/// recomputed. A locked roll is unregistered and gives false.
		/// </summary>
		private bool LoadItemAndItsWorkflow(IRollTicket roll)
		{
            bool loaded = false;
            StopWCFJobUpdateTimer();
            try
            {
				if (roll is null)
				{
					return false;
				}
				else if (IsRollMapOnline) // --- online ---
				{
					SwitchOnlineToOffline(roll);
					loaded = true;
				}
				else if (roll.IsSameRollAs(CurrentRoll)) // --- offline ---
				{
					// For example, Editor mode with an InProduction roll allows editing; Viewer
					// mode or a finished roll does not.
					CanEdit = ViewerMode == WorkflowEditorMode.Editor && roll.State == TubeContracts.QLink.RollState.InProduction;
					loaded = true;
				}
				else // --- offline ---
				{
					loaded = LoadOfflineRoll(roll);
				}
            }
            catch (RollTicketLockedException)
            {
                UnregisterRoll(roll);
            }
            finally
            {
                StartWCFJobUpdateTimer();
            }
            return loaded;
        }

        private void resetZoomView()
        {
            imageViewController.ResetView();
        }
        #region online mode
        /// <summary>
        /// Without AutoRollLoad, the current roll is only unloaded. Otherwise it acts only while
        /// the current roll is in production and fetches the next pending roll other than the
        /// current one. The check is repeated after the await because the roll can change
        /// meanwhile. With no pending roll, or with AutoSwitchToNextOnlineRoll set and a roll
        /// loaded, the roll is unloaded instead of switched.
        /// </summary>
        private async Task SwitchOnlineToPending()
		{
			if (!m_EditorSettings.AutoRollLoad)
			{
				UnloadRoll(CurrentRoll);
				return;
			}
			try
			{
				if (!CurrentRoll.IsInProduction)
				{
					return;
				}
				//else { Ok, in online mode still }

				logger.Info("Try to switch from online to next pending offline roll.");
				var roll = await localPressQueues.GetPendingRollAsync(CurrentRoll.RollUniqueID);
				logger.Info("Asynchronous get roll task returned roll: \"{roll}\"", roll);

				if (!CurrentRoll.IsInProduction) { return; }
				//else Ok, in online mode still

				if (roll == null || (m_EditorSettings.AutoSwitchToNextOnlineRoll && !CurrentRoll.IsEmpty))
				{
					UnloadRoll(undeterminedRoll: roll);
					return;
				}

				IsRollMapOnline = false;
				OnlineDefectPresentersRegistrarInstance.Presenter = null;
				OfflineSetupRollMap(roll);
				CurrentRoll = roll;
				logger.Info($"Successfully switched from online to next pending roll \"{CurrentRoll}\".");
			}
			catch (RollTicketLockedException)
			{
				//ignore
			}
		}

		/// <summary>
		/// Unloads fully only when the request names the loaded roll. For any other roll it just
		/// sends that ticket to the server. The polling timer is paused for the duration.
		/// </summary>
		private void ManualUnloadRoll(TubeContracts.QLink.IRollTicket roll, bool isChangingState, bool rollToFinish)
		{
			StopWCFJobUpdateTimer();
			try
			{
				if (CurrentRoll.IsSameRollAs(roll))
				{
					UnloadRoll(undeterminedRoll: roll, stateChanging: isChangingState);
				}
				else
				{
					//roll change event ==> write data set to WCF server
					wcfRollTicketChange?.UpdateRollTicket(roll);
				}
			}
			finally
			{
				StartWCFJobUpdateTimer();
			}
		}
		/// <summary>
		/// The roll map is cleared and the workflow saved before the defect files are disposed. The
		/// current roll is unregistered and logged while CurrentRoll still refers to it. Only then
		/// is it replaced by RollTicket.Empty, which the map also receives.
		/// </summary>
		private void UnloadRoll(TubeContracts.QLink.IRollTicket undeterminedRoll = null, bool stateChanging = false)
		{
			StopAutoSaveTimer();
            rollMap.HideSelectedDefectAndEventVisuals();
			SaveAndClearWorkflowAndRollData(undeterminedRoll, stateChanging);

			IsRollMapOnline = false;
			if (defectFileR != null && defectFileR.Mode != nqDefectFile.nqDefectFileMode.EXCEPTION)
			{
				defectFileR.Dispose();
				defectFileR = null;
			}
			if (wcfDefectFile != null)
			{
				wcfDefectFile.Dispose();
				wcfDefectFile = null;
			}

			if (!CurrentRoll.IsEmpty)
			{
				UnregisterRoll(CurrentRoll);
			}

			resetZoomView();
			logger.Info($"Roll \"{CurrentRoll}\" undloaded.");
			CurrentRoll = RollTicket.Empty; // sets new image buffer size to 0
			rollMap.ActiveRoll = CurrentRoll;
        }

		/// <summary>
		/// Waits up to 3000 ms to release the lock; a failure is only logged as a warning.
		/// </summary>
		private void UnregisterRoll(IRollTicket roll)
		{
			var currentRollUsers = new RollUserList(roll);

			//maximum time for the below task is fixed known to 3 seconds
			if (!currentRollUsers.Unregister(ROLL_USER_WORKFLOW, 3000))
			{
				logger.Warn("Could't unregister \"{0}\" for roll \"{1}\"", ROLL_USER_WORKFLOW, roll.RollUniqueID);
			}
		}

		/// <summary>
		/// The online presenter is cleared before loading, so live data no longer draws on the map
		/// that now shows the offline roll.
		/// </summary>
		private void SwitchOnlineToOffline(IRollTicket roll)
		{
			if(roll is null)
			{
				return;
			}
			logger.Info($"Try to switch from online to roll \"{roll}\"");

			OnlineDefectPresentersRegistrarInstance.Presenter = null;
			LoadOfflineRoll(roll);
			IsRollMapOnline = false;
			logger.Info($"Successfully finished online mode and loaded roll \"{roll}\".");
		}

		/// <summary>
		/// An explicit roll request during a running tick is refused with a message. The timer is
		/// paused, and nothing happens when already online or when the server does not answer.
		/// Without an explicit roll, the production roll is looked up by the current UniqueRollID.
		/// The loaded roll is unloaded and a fresh WCF defects data is created before counters are
		/// read. If production has stopped by then, the editor is left with no roll.
		/// </summary>
		private void SwitchOfflineToOnline(IRollTicket roll = null)
		{
            bool isRollExplicitelySelected = roll != null;
            if (roll != null && TimerExecuting)
			{
				nqMessageBox.Show(Translations.WAITING_FOR_ROLL_LIST, nqMessageBox.nqMessageBoxButton.OK, true);
				return;
			}
			StopWCFJobUpdateTimer();
			try
			{
				logger.Info("Try to switch from offline to online mode");
				if (IsRollMapOnline)
				{
					logger.Info("Editor is online already.");
					return;
				}
				//else { ok, editor is offline still }

				if (!AllServicesUp())
				{
					logger.Info("TubeScan service is not online. Editor stays offline.");
					return;
				}
				//else { OK: Servcies are up! }

				if (roll == null) // local press
				{
					roll = this.localPressQueues.Production[m_CurrentProductionInfo.UniqueRollID];
				}

				if (roll == null)
				{
					logger.Info("No Online roll found");
					return;
				}
				try
				{
					UnloadRoll(undeterminedRoll: roll);
					defectsData = CreateDefectsDataInstanceAsClient(); // wcf
					OfflineDefectPresentersRegistrarInstance.Presenter = null;
				}
				catch (Exception e)
				{
					logger.Warn(e, "Could not initialize live roll \"{0}\"", roll);
					return;
				}

				var aDefectsData = defectsData as nqWcfDefectsData;
				if (aDefectsData == null)
				{
					logger.Warn("Could not initialize WCFDefectsData.");
					return;
				}
				bool IfCountersChanged = false;
				ProductionStateID ProductionState = default(ProductionStateID);
				int NumberOfActiveLanes = 0;
				InspectionDefectsUpdateMasks inspectionMasks = default(InspectionDefectsUpdateMasks);
				FeatureDefectsUpdateMasks analysisMasks = default(FeatureDefectsUpdateMasks);
				uint rollUniqueId = 0;
				uint macroMask = 0;
				uint dtmMask = 0;
				LaneProcessingState[] laneProcessingStates = null;
				aDefectsData.GetAllMachineCountersAndMasks(out IfCountersChanged,
                    out ProductionState, out NumberOfActiveLanes,
                    out Position, out RepeatCounterTotal,
                    out LabelCounterTotal, out GoodLabelCounterTotal, out DefectiveLabelCounterTotal,
                    out GoodRepeatCounterTotal, out DefectiveRepeatCounterTotal,
                    out inspectionMasks,
                    out analysisMasks,
                    out rollUniqueId,
                    out macroMask,
                    out dtmMask,
                    out laneProcessingStates);

                UpdateJobAndProductData();

                if (!m_CurrentProductionInfo.IsTubeScanInProduction)
				{
					return;
				}

				// Sets the lane-count baseline used by UpdateDataFromServerOpt to detect a roll
				// change.
				CurrentClearCounter = NumberOfActiveLanes;

				// Blocks until the first forced update finishes. forceUpdate is needed because
				// IsRollMapOnline is still false at this point.
				AsyncHelpers.RunSync(async () =>
				{
					await UpdateDataFromServerOpt(forceUpdate: true);
				});

				// The lock dialog appears only for an explicitly chosen roll; an automatic switch
				// fails silently.
				if(TryRegisterRollUser(roll, isRollExplicitelySelected) == false) { return; }

				OnlineSetupRollmap(roll);
				IsRollMapOnline = true;
				rollMap.ShowMarker("Position");
				logger.Info("Switched from offline to online mode successful");
                CurrentRoll.ChangeLaneStates(laneProcessingStates);
			}
			finally {
				StartWCFJobUpdateTimer();
			}
		}

		/// <summary>
		/// Does nothing unless online or forced. When production stops, or when the lane count
		/// differs from the baseline, it leaves the live roll via SwitchOnlineToPending. Otherwise
		/// it refreshes the data and the map up to the live position. The baseline is updated after
		/// every call, and lane states are applied only while still online.
		/// </summary>
		private async Task UpdateDataFromServerOpt(bool forceUpdate = false)
		{
			if (!IsRollMapOnline_ThreadSafe && !forceUpdate)
			{
				return;
			}
			nqWcfDefectsData aDefectsData = defectsData as nqWcfDefectsData;
			if (aDefectsData == null)
			{
				logger.Warn("Could not load roll data from online defects data");
				return;
			}

			bool IfCountersChanged = false;
			ProductionStateID ProductionState = default(ProductionStateID);
			int NumberOfActiveLanes = 0;
			InspectionDefectsUpdateMasks inspectionMasks = default(InspectionDefectsUpdateMasks);
			FeatureDefectsUpdateMasks analysisMasks = default(FeatureDefectsUpdateMasks);
			uint rollUniqueId = 0;
			uint macroMask = 0;
			uint dtmMask = 0;
			LaneProcessingState[] laneProcessingStates = null;
			aDefectsData.GetAllMachineCountersAndMasks(out IfCountersChanged,
                out ProductionState, out NumberOfActiveLanes,
                out Position, out RepeatCounterTotal,
                out LabelCounterTotal, out GoodLabelCounterTotal, out DefectiveLabelCounterTotal,
                out GoodRepeatCounterTotal, out DefectiveRepeatCounterTotal,
                out inspectionMasks,
                out analysisMasks,
                out rollUniqueId,
                out macroMask,
                out dtmMask,
                out laneProcessingStates);

			if (ProductionState != ProductionStateID.InProduction)
			{
                ((CheckedTextRelayCommand)CommandRollMapOnlineStatus).IsChecked = false;

                await SwitchOnlineToPending();
			}
			else if (CurrentClearCounter != int.MinValue && CurrentClearCounter != NumberOfActiveLanes)
			{
                ((CheckedTextRelayCommand)CommandRollMapOnlineStatus).IsChecked = false;

                await SwitchOnlineToPending();
            }
            else
			{
				// The index of the last repeat is one below the total; for example, 1200 repeats
				// give Maximum 1199.
				aDefectsData.Maximum = RepeatCounterTotal - 1;

				// A full refresh is requested when the server reports changed counters or when the
				// caller forces it.
				aDefectsData.UpdateAllDataOpt(inspectionMasks, analysisMasks, rollUniqueId, macroMask, dtmMask, IfCountersChanged || forceUpdate);

				aDefectsData.LivePositionSetToMaximum(Position);
				aDefectsData.RefreshRepeatErrors();
				this.rollMap.Maximum = aDefectsData.Maximum;
				this.rollMap.Position = this.Position;
                UpdateCurrentProductionInfo();
                localPressQueues.UpdateCurrentProductionRoll(m_CurrentProductionInfo.UniqueRollID, m_CurrentProductionInfo.RollID, this.RepeatCounterTotal, this.DefectiveRepeatCounterTotal);
			}

			CurrentClearCounter = NumberOfActiveLanes;
			if (IsRollMapOnline)
			{
				CurrentRoll.ChangeLaneStates(laneProcessingStates);
			}
		}
        #endregion
        #endregion

        /// <summary>
        /// Builds a new processing instance when none exists or when its worker thread state is
        /// unknown, stopped or aborted. Otherwise the running instance is pointed at the new file,
        /// data and repeat config. Either way, the reference image display is turned off.
        /// </summary>
        private void CreateRollMapProcessingClass(Brilato.Core.DefectImageBuffers _imageBuffers, TubeContracts.Inspection.IRepeatConfig repeatConfig, nqDefectFile _defectFile, IDefectsInfo _defectInfo)
        {
            if (dynamicRollMapProcessingClass == null ||
                !dynamicRollMapProcessingClass.ThreadState.HasValue ||
                dynamicRollMapProcessingClass.ThreadState == System.Threading.ThreadState.Stopped ||
                dynamicRollMapProcessingClass.ThreadState == System.Threading.ThreadState.Aborted)
            {
                dynamicRollMapProcessingClass = new nQLinkDynamicRollMapProcessingClass(_imageBuffers, repeatConfig,
                    _defectFile, _defectInfo);
            }
            else
            {
                dynamicRollMapProcessingClass.SetDefectFile(_defectFile, _defectInfo, repeatConfig);
            }
            dynamicRollMapProcessingClass.ShowReferenceImage(false, 0);
        }

        /// <summary>
        /// Creates and starts the consumer thread only once. As a background thread it does not
        /// keep the process alive after the main thread ends.
        /// </summary>
        private void CreateDataViewingThread()
		{
			if (dataViewingThread == null)
			{
				dataViewingThread = new Thread(() => { DataViewingThread(); })
				{
					Name = "Workflow Data Viewing Thread",
					Priority = ThreadPriority.Normal,
					IsBackground = true
				};
				dataViewingThread.Start();

				logger.Info("New data viewing thread with sequency ID {0} is created.", dataViewingThread.ManagedThreadId);
			}
		}

		/// <summary>
		/// Recomputes the net counters from the current defects data and the clamped active lane
		/// count.
		/// </summary>
		private void recalculateNetCounters()
		{
            webNetCounters.calculateNetCounters(defectsData, ActiveLanes);
            string.Format(String.Format($"Not accepted total defects in all user waste zones: "
                        + $"{webNetCounters.NotAcceptedTotalDefectsCount}"));
            string.Format(String.Format($"Accepted defects in all user waste zones: "
                        + $"{webNetCounters.AcceptedLabelsCount}"));
            string.Format(String.Format($"Space in all user waste zones: "
                        + $"{webNetCounters.ZonesSpaceInLabels}"));
            string.Format(String.Format($"Lost space in all user waste zones: "
                        + $"{webNetCounters.LostLabelsInUserWasteZones}"));
            string.Format(String.Format($"Won space by accepted errors: "
                        + $"{webNetCounters.WonLabelsByAcceptedErrorCount}"));
            string.Format(String.Format($"Total space difference: "
                        + $"{webNetCounters.TotalDifference}"));
        }

        /// <summary>
        /// Calls to this method take effect only in builds that define DEBUG; it joins the six
        /// texts with newlines into one debug log entry.
        /// </summary>
        [Conditional("DEBUG")]
		private static void LogCalculatedNetCounters(
				string notAcceptedDefectsInWasteZones,
				string acceptedDefectsInWasteZones,
				string spaceInWasteZones,
				string lostSpaceInWasteZones,
				string wonSpaceByAcceptedErrors,
				string totalSpaceDifference)
		{
			logger.Debug(string.Format(
						notAcceptedDefectsInWasteZones + "\n" +
						acceptedDefectsInWasteZones + "\n" +
						spaceInWasteZones + "\n" +
						lostSpaceInWasteZones + "\n\n" +
						wonSpaceByAcceptedErrors + "\n\n" +
						totalSpaceDifference + "\n"));
		}

		/// <summary>
		/// Recalculates the net counters and sends them to the server when connected online
		/// </summary>
		private void recalculateNetCountersAndSendIffOnline()
		{
			// Sending depends on the fixed connection mode, not on IsRollMapOnline, so edits on an
			// offline roll are also sent on an online station.
			recalculateNetCounters();
			if (m_ConnectionMode == QLinkConnectionMode.Online)
			{
				wcfWorkflow.UpdateNetCounters(webNetCounters);
			}
		}

		private void OnRollMapEntryClicked(SelectedDefect defect)
		{
			RollMapEntrySelected(defect);
		}

		/// <summary>
		/// A null selection is ignored. Otherwise the selection is stored and the processing worker
		/// gets the storage indices together with the waste mask at the defect's position.
		/// </summary>
		private void RollMapEntrySelected(SelectedDefect defect)
		{
			if (defect == null)
				return;
			m_SelectedDefect = defect;

			if (dynamicRollMapProcessingClass != null)
				dynamicRollMapProcessingClass.SelectStorageIndicies(defect, wasteMask: defectsData.GetWasteMask(defect.DefectPosition));
		}

		/// <summary>
		/// Only the newly selected lane is marked in the workflow; the unselected index is not
		/// used.
		/// </summary>
		private void rollMap_LaneClicked(int selected, int unselected)
		{
			defectsData.Workflow.SelectLane(selected, true);
		}

		/// <summary>
		/// With union allowed, CheckWasteZoneUnion returns the zones to merge with, or null. For a
		/// merge, the new zone is added only long enough to compute the union bounds, then removed,
		/// and the group is replaced by one zone. Without a merge the zone is added as drawn and
		/// the selection is cleared. Net counters are recomputed either way.
		/// </summary>
		private void rollMap_UserWasteZoneDefined(UserWasteZoneDefinitionEventArgs e)
        {
            var wasteZones = AllowUserWasteZoneUnion
                ? defectsData.Workflow.CheckWasteZoneUnion(e.IsWebZone, e.Start, e.Stop, e.LaneStart, e.LaneStop)
                : null;

            if (wasteZones != null)
            {
                // add new UserWasteZone
                UserWasteZone newUserWasteZone = defectsData.Workflow.AddUserWasteZone(
                    e.IsWebZone,
                    e.Start,
                    e.Stop,
                    e.LaneStart,
                    e.LaneStop,
                    true);

                // get start and stop of union zone
                var startOfUnion = e.Start;
                var stopOfUnion = e.Stop;
                DefectWorkflowData.UnionWasteZone(ref startOfUnion, ref stopOfUnion, wasteZones);
                defectsData.Workflow.RemoveUserWasteZone(newUserWasteZone);

                defectsData.Workflow.ReplaceUserWasteZones(e.IsWebZone, startOfUnion, stopOfUnion, wasteZones, e.LaneStart, e.LaneStop, false);
            }
            else
            {
                defectsData.Workflow.AddUserWasteZone(
                    e.IsWebZone,
                    e.Start,
                    e.Stop,
                    e.LaneStart,
                    e.LaneStop,
                    true);
                defectsData.Workflow.UnselectUserWasteZones();
            }
            recalculateNetCountersAndSendIffOnline();
        }

        /// <summary>
        /// Acts on the first zone whose move was confirmed. A zone dragged to zero or negative
        /// length is removed. With union allowed and at least two zones, the confirmation flag is
        /// cleared and the union is checked. A result of exactly this zone changes nothing, other
        /// zones are merged into one, and null only clears the selection.
        /// </summary>
        private void rollMap_UserWasteZoneChanged(UserWasteZoneDefinitionEventArgs e)
		{
			var confirmedMovingWasteZone = defectsData.Workflow.GetFirstMoveConfirmedUserWasteZone();
			if (confirmedMovingWasteZone == null)
			{
				return;
			}
			if (confirmedMovingWasteZone.Start >= confirmedMovingWasteZone.Stop)
			{
				defectsData.Workflow.RemoveUserWasteZone(confirmedMovingWasteZone);
			}
			else if (AllowUserWasteZoneUnion && defectsData.Workflow.UserWasteZoneCollection.Count >= 2)
			{
				// check union criteria
				confirmedMovingWasteZone.IsMoveConfirmed = false;
				var movedZoneAsArray = defectsData.Workflow.CheckWasteZoneUnion(confirmedMovingWasteZone.IsWebZone, confirmedMovingWasteZone.Start, confirmedMovingWasteZone.Stop, confirmedMovingWasteZone.LaneStart, confirmedMovingWasteZone.LaneStop);
                if (movedZoneAsArray == null || movedZoneAsArray.Count != 1 || movedZoneAsArray[0] != confirmedMovingWasteZone)
                {
                    if (movedZoneAsArray != null)
					{
						var startOfUnion = confirmedMovingWasteZone.Start;
						var stopOfUnion = confirmedMovingWasteZone.Stop;
						DefectWorkflowData.UnionWasteZone(ref startOfUnion, ref stopOfUnion, movedZoneAsArray);
						defectsData.Workflow.RemoveUserWasteZone(confirmedMovingWasteZone);
						defectsData.Workflow.ReplaceUserWasteZones(confirmedMovingWasteZone.IsWebZone, startOfUnion, stopOfUnion, movedZoneAsArray, confirmedMovingWasteZone.LaneStart, confirmedMovingWasteZone.LaneStop, false);
					}
					else
					{
						defectsData.Workflow.UnselectUserWasteZones();
					}
				}
			}

			recalculateNetCountersAndSendIffOnline();
		}

		/// <summary>
		/// Ignore zones are added as drawn, without a union check and without recomputing the net
		/// counters.
		/// </summary>
		private void rollMap_UserIgnoreZoneDefined(UserIgnoreZoneDefinitionEventArgs e)
		{
			defectsData.Workflow.AddUserIgnoreZone(e.Start, e.Stop, e.LaneStart, e.LaneStop, true);
		}

		/// <summary>
		/// The running toggle mirrors the unfrozen state. The zoom window is put in the frozen
		/// state while frozen or offline, and only while this window is visible. Unfreezing also
		/// drops every active tool.
		/// </summary>
		private void rollMap_FreezeChanged(bool isFrozen)
		{
			SetRollMapAutoUpdate_Setter(!isFrozen);
			if (this.Visibility == Visibility.Visible)
				imageViewController.SetZoomWindowState(isFrozen || !IsRollMapOnline);
			if (!isFrozen)
			{
				UnselectTools();
			}
		}

		/// <summary>
		/// The configuration gets the queues, the shared production info and the roll current at
		/// construction time, which is Empty then. The title depends on ViewerMode. The window
		/// stays on top unless a debugger is attached without the Topmost argument. Load, unload
		/// and online-switch requests come back through the three events.
		/// </summary>
		private void RollManagementWindowSetup()
		{
			logger.Info($"ViewerMode: {ViewerMode}");
			m_RollManagementConfig = new RollManagementConfiguration(m_EditorQueues, m_CurrentProductionInfo, CurrentRoll, (ServiceExtensions.Settings[SettingsType.QLink] as IQLinkSettings));

			m_RollManagementWindow = new RollManagementWindow(m_RollManagementConfig)
			{
				Title = ViewerMode == WorkflowEditorMode.Editor
						? "Roll Management"
						: "Roll Selection",
				Topmost = !Debugger.IsAttached || AuxiliaryFunctions.CommandLineParser.Arguments.Instance["Topmost"].IsSet
			};

			m_RollManagementWindow.RollLoadRequested += OnRollLoadRequested;
			m_RollManagementWindow.RollUnload += ManualUnloadRoll;

			m_RollManagementWindow.SwitchToOnlineEvent += SwitchOfflineToOnline;
		}

        /// <summary>
        /// Dispatcher.Invoke on the dispatcher's own thread runs the delegate at once. On the first
        /// arrange the roll map is zoomed to 100 percent and moved to the end.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var returnSize = arrangeBounds;
            // do not call core again for setting zoom, will circle
            Dispatcher.Invoke(() =>
            {
                returnSize = base.ArrangeOverride(arrangeBounds);
                if (FullScaleZoomOnStartup)
                {
                    FullScaleZoomOnStartup = false;
                    btnRollMapZoom100_Click(default(object), default(RoutedEventArgs));
                }
            });
            return returnSize;
		}

		#region dispatcher events and timer methods
		/// <summary>
		/// The interval comes from AutoUpdateInterval_ms in the settings, for example 500 for two
		/// polls a second.
		/// </summary>
		private void StartWCFJobUpdateTimer()
		{
			StartDispatcherTimer(ref AutoRollMapUpdateTimer, AutoRollMapUpdateTimer_Tick, TimeSpan.FromMilliseconds(m_EditorSettings.AutoUpdateInterval_ms));
		}

		private void StopWCFJobUpdateTimer()
		{
			StopDispatcherTimer(ref AutoRollMapUpdateTimer, AutoRollMapUpdateTimer_Tick);
		}

		/// <summary>
		/// async void: TimerExecuting stays true across the awaits, so later ticks return at once
		/// until this one ends. Online it polls live counters; offline it polls job data. Any
		/// exception shuts down when none of the watched processes runs and otherwise unloads the
		/// roll. If that recovery throws too, the application shuts down.
		/// </summary>
		protected async void AutoRollMapUpdateTimer_Tick(object sender, EventArgs e)
		{
			if (TimerExecuting) return;
			TimerExecuting = true;
			try
			{
				if (IsRollMapOnline)
				{
					await UpdateDataFromServerOpt(forceUpdate: false/* not initial */);
				}
				else
				{
					await UpdateCurrentTubeScanJobAndProductData();
				}
			}
			catch
			{
				try
                {
                    if (!IsTubeScanProcessRunning)
                    {
                        MinClose(tubeScanShutdown: true);
                    }
                    else
                    {
                        UnloadRoll();
                    }
				}
                catch
                {
					Application.Current.Shutdown();
				}
			}
			finally
			{
				TimerExecuting = false;
			}
		}

		/// <summary>
		/// Sets the checked state of the running toggle command; the cast assumes the getter's
		/// CheckedRelayCommand instance.
		/// </summary>
		public void SetRollMapAutoUpdate_Setter(bool value)
		{
			((CheckedRelayCommand)CommandRollMapRunning).IsChecked = value;
		}

		/// <summary>
		/// Acts only on a running timer: it stops it and detaches the handler, so the next start
		/// reattaches it exactly once.
		/// </summary>
		private void StopDispatcherTimer(ref DispatcherTimer dt, EventHandler handler)
		{
			if (dt != null && dt.IsEnabled)
			{
				dt.Stop();
				dt.Tick -= handler;
			}
		}

		/// <summary>
		/// The DispatcherTimer constructor that takes a callback attaches it and starts the timer.
		/// Later calls do not change the interval of the existing timer. Removing the handler
		/// before adding it guarantees a single subscription.
		/// </summary>
		private void StartDispatcherTimer(ref DispatcherTimer dt, EventHandler handler, TimeSpan interval)
		{
			if (dt == null) // handles start
				dt = new DispatcherTimer(interval, DispatcherPriority.Background, handler, this.Dispatcher);

			if (!dt.IsEnabled)
			{
				dt.Tick -= handler;
				dt.Tick += handler;
				dt.Start();
			}
		}
		#endregion

		#region commands from command bindings, commands later in this document
		#region top left 
		private void ExecuteCommandRollMapOnlineStatus(object o)
		{ }

        /// <summary>
        /// Refuses to switch online through this command while offline; switching offline, or
        /// setting true while already online, is applied.
        /// </summary>
        private void SetRollMapOnline(bool p)
		{ // refuse switching online if it would not switch, but switch offline is always possible
			if ((!IsRollMapOnline) & p)
			{ return; }

			IsRollMapOnline = p;
		}
		#endregion
		#region top right: controls: settings + close

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
            MinClose();
        }
		#endregion

		#region bottom left: Rollmap zoom tools
		private void buttonFullScale_Click(object sender, RoutedEventArgs e)
		{
			rollMap.ToggleFullScale();
			rollMap.UnFreeze(true);
		}

		private void btnRollMapZoomIn_Click(object sender, RoutedEventArgs e)
		{
			rollMap.ZoomIn();
		}

		/// <summary>
		/// Also used once by ArrangeOverride to show the whole roll up to its last repeat.
		/// </summary>
		private void btnRollMapZoom100_Click(object sender, RoutedEventArgs e)
		{
			rollMap.Zoom100();
			rollMap.NavigateViewToMaximum();
		}

		private void btnRollMapZoomOut_Click(object sender, RoutedEventArgs e)
		{
			rollMap.ZoomOut();
		}

		#endregion

		#region exposed Commands 
		public TubeWpfControls.Commands.ActionCommand CommandSettings { get; private set; }
		public TubeWpfControls.Commands.ActionCommand CommandSettingsForce { get; private set; }

		/// <summary>
		/// Created lazily. Whether it can run and which label it shows depend on m_ConnectionMode,
		/// and its checked state is read from IsRollMapOnline and written through SetRollMapOnline.
		/// </summary>
		public ICommand CommandRollMapOnlineStatus
		{
			get
			{
				if (commandRollMapOnlineStatus == null)
				{
					commandRollMapOnlineStatus = new CheckedTextRelayCommand(this, (o) => ExecuteCommandRollMapOnlineStatus(o),
						  p => m_ConnectionMode == QLinkConnectionMode.Online,
						  p => m_ConnectionMode == QLinkConnectionMode.Offline,
						  "DEMO",
						  "OFFLINE",
						  "ONLINE",
						  p => SetRollMapOnline(p),
						  p => IsRollMapOnline);
				}
				return commandRollMapOnlineStatus;
			}
		}

		/// <summary>
		/// Always executable; checking it sets rollMap.IsRunning and unchecking clears it.
		/// </summary>
		public ICommand CommandRollMapRunning
		{
			get
			{
				if (commandRollMapRunning == null)
				{
					commandRollMapRunning = new CheckedRelayCommand(this, null,
						  p => true,
						  p => SetRollMapRunning(p),
						  p => IsRollMapRunning);
				}
				return commandRollMapRunning;
			}
		}

		public bool IsRollMapRunning
		{
			get { return rollMap.IsRunning; }
			set { rollMap.IsRunning = value; }
		}

		public void SetRollMapRunning(bool value)
		{
			IsRollMapRunning = value;
		}

		/// <summary>
		/// Usable only while CanEdit is true; toggling it turns waste-zone dragging on or off.
		/// </summary>
		public ICommand CommandWasteZone
		{
			get
			{
				if (commandWasteZone == null)
				{
					commandWasteZone = new CheckedRelayCommand(this, null,
						  p => CanEdit,
						  p => SetDraggingUserWasteZoneEnabled(p),
						  p => IsDraggingUserWasteZoneEnabled);
				}
				return commandWasteZone;
			}
		}

		/// <summary>
		/// Hides the selection visuals and resets the selection, so ToggleSomething no longer sees
		/// a selected defect.
		/// </summary>
		public void DeactivateSelectedDefect()
		{
			rollMap.HideSelectedDefectAndEventVisuals();
			m_SelectedDefect = new SelectedDefect();
		}

		/// <summary>
		/// False when no defects data is loaded; otherwise true when the workflow has selected user
		/// waste zones.
		/// </summary>
		public bool RemoveWasteZoneEnabled
		{
			get { return defectsData != null && defectsData.Workflow.HasSelectedUserWasteZones(false); }
		}

		/// <summary>
		/// The side effects of the setter run before dragging is changed on the map.
		/// </summary>
		public bool IsDraggingUserWasteZoneEnabled
		{
			get { return rollMap.IsDraggingUserWasteZoneEnabled; }
			set
			{
				SetDraggingUserWasteZoneEnabled_Setter(value);
				rollMap.IsDraggingUserWasteZoneEnabled = value;
			}
		}
		public void SetDraggingUserWasteZoneEnabled(bool value)
		{
			IsDraggingUserWasteZoneEnabled = value;
		}

		/// <summary>
		/// Keeps the tools mutually exclusive: enabling waste zones unchecks the ignore and lane
		/// tools and drops the defect selection. Disabling only unselects the waste zones.
		/// </summary>
		protected void SetDraggingUserWasteZoneEnabled_Setter(bool value)
		{
			if (value)
			{
				((CheckedRelayCommand)CommandIgnoreZone).IsChecked = false;
				((CheckedTextRelayCommand)CommandLane).IsChecked = false;
				DeactivateSelectedDefect();
			}
			else
			{
				if (defectsData != null)
					defectsData.Workflow.UnselectUserWasteZones();
			}
		}

		/// <summary>
		/// Usable only when ignore zones are selected and editing is allowed.
		/// </summary>
		public ICommand CommandIgnoreZone
		{
			get
			{
				if (commandIgnoreZone == null)
				{
					commandIgnoreZone = new CheckedRelayCommand(this, null,
						  p => RemoveIgnoreZoneEnabled && CanEdit,
						  p => SetDraggingUserIgnoreZoneEnabled(p),
						  p => IsDraggingUserIgnoreZoneEnabled);
				}
				return commandIgnoreZone;
			}
		}

		public bool IsDraggingUserIgnoreZoneEnabled
		{
			get { return rollMap.IsDraggingUserIgnoreZoneEnabled; }
			set
			{
				rollMap.IsDraggingUserIgnoreZoneEnabled = value;
			}
		}
		/// <summary>
		/// Enabling unchecks the other two tools. Disabling clears all user ignore zones, not just
		/// the selection.
		/// </summary>
		public void SetDraggingUserIgnoreZoneEnabled(bool value)
		{
			IsDraggingUserIgnoreZoneEnabled = value;
			if (value)
			{
				((CheckedRelayCommand)CommandWasteZone).IsChecked = false;
				((CheckedTextRelayCommand)CommandLane).IsChecked = false;
				DeactivateSelectedDefect();
			}
			else
			{
				if (defectsData != null)
					defectsData.Workflow.ClearAllUserIgnoreZones();
			}
		}

		public bool IsLaneSelectionEnabled
		{
			get { return rollMap.IsDraggingLaneEnabled; }
			set { rollMap.IsDraggingLaneEnabled = value; }
		}

		/// <summary>
		/// Enabling unchecks the waste and ignore tools; disabling unselects every lane.
		/// </summary>
		public void SetLaneSelectionEnabled(bool value)
		{
			IsLaneSelectionEnabled = value;
			if (value)
			{
				((CheckedRelayCommand)CommandWasteZone).IsChecked = false;
				((CheckedRelayCommand)CommandIgnoreZone).IsChecked = false;
				DeactivateSelectedDefect();
			}
			else
			{
				if (defectsData != null)
					defectsData.Workflow.UnselectAllLanes();
			}
		}

		/// <summary>
		/// False when no defects data is loaded.
		/// </summary>
		public bool RemoveIgnoreZoneEnabled
		{
			get { return defectsData != null && defectsData.Workflow.HasSelectedUserIgnoreZones(); }
		}

		/// <summary>
		/// Removes the selected workflow objects; usable only when something removable is selected
		/// and editing is allowed.
		/// </summary>
		public ICommand CommandWorkflowObject
		{
			get
			{
				if (commandWorkflowObject == null)
				{
					commandWorkflowObject = new RelayCommand(this,
						p => RemoveWorkflowObject(),
						p => RemoveWorkflowObjectEnabled && CanEdit);
				}
				return commandWorkflowObject;
			}
		}

		public bool RemoveWorkflowObjectEnabled
		{
			get
			{
				return RemoveWasteZoneEnabled || RemoveIgnoreZoneEnabled;
			}
		}

		/// <summary>
		/// Created on first access; runs ToggleOperation while CanEdit is true.
		/// </summary>
		public RelayCommand ToggleRollMapObject =>
			toggleRollMapObject ?? (toggleRollMapObject = new RelayCommand(this, p => ToggleOperation(), p => CanEdit));
		#endregion
		#region other controls
		/// <summary>
		/// Runs ToggleLane with the current disabled state of the selected lane. Lane selection
		/// mode is switched through SetLaneSelectionEnabled and read from IsLaneSelectionEnabled.
		/// </summary>
		public ICommand CommandLane
		{
			get
			{
				if (commandLane == null)
				{
					commandLane = new CheckedTextRelayCommand(this,
						  p => ToggleLane(IsSelectedLaneDisabled),
						  p => HasSelectedLane,
						  p => IsSelectedLaneDisabled && CanEdit,
						  "<X>",
						  "Off",
						  "On",
						  p => SetLaneSelectionEnabled(p),
						  p => IsLaneSelectionEnabled);
				}
				return commandLane;
			}
		}
		public bool HasSelectedLane
		{
			get { return defectsData != null && defectsData.Workflow.HasSelectedLane(); }
		}

		public bool IsSelectedLaneDisabled
		{
			get
			{
				return defectsData != null && defectsData.Workflow.IsSelectedLaneDisabled();
			}
		}

		/// <summary>
		/// A disabled selection is enabled, and an enabled one is disabled.
		/// </summary>
		private void ToggleLane(bool IsSelectedLaneDisbled)
		{
			if (IsSelectedLaneDisbled)
			{
				defectsData.Workflow.EnableSelectedLanes();
			}
			else
			{
				defectsData.Workflow.DisableSelectedLanes();
			}
		}

		/// <summary>
		/// When both kinds are selected, only the ignore zones are removed. Net counters are
		/// recomputed only after waste zones are removed.
		/// </summary>
		private void RemoveWorkflowObject()
		{
			if (RemoveWasteZoneEnabled && !RemoveIgnoreZoneEnabled)
			{
				defectsData.Workflow.RemoveSelectedtUserWasteZones();
				recalculateNetCountersAndSendIffOnline();
			}
			else if (RemoveIgnoreZoneEnabled)
			{
				defectsData.Workflow.RemoveSelectedUserIgnoreZones();
			}
		}

		private void Button_Defect_Toggle_Click(object sender, RoutedEventArgs e)
		{
			ToggleOperation();
		}

		/// <summary>
		/// Moves to the next defect after the current position, then forces a full collection,
		/// waits for finalizers and collects again. The same pattern follows the previous-defect
		/// jump below.
		/// </summary>
		private void SelectNextDefect()
		{
			rollMap.TryFindAndSelectNextDefect(m_SelectedDefect.DefectPosition);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		private void SelectPreviousDefect()
		{
			rollMap.TryFindAndSelectPreviousDefect(m_SelectedDefect.DefectPosition);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}
		#endregion // controls

		#endregion

		#region loading and unloading
		/// <summary>
		/// The same roll returns true without reloading. All tools are switched off before loading.
		/// On a failed setup the roll is unregistered, and CurrentRoll changes only after success.
		/// RollTicketLockedException passes through to the caller.
		/// </summary>
		private bool LoadOfflineRoll(IRollTicket roll)
		{
			if (!roll.IsSameRollAs(CurrentRoll))
			{
				logger.Info("Try to load roll map data from \"{directory}\".", roll.DeserializedFrom);
				SetDraggingUserIgnoreZoneEnabled(false);
				SetLaneSelectionEnabled(false);
				SetDraggingUserWasteZoneEnabled(false);

				bool setupSuccessful = OfflineSetupRollMap(roll);
				if (setupSuccessful)
				{
					logger.Info("Successfully loaded roll \"{roll}\"", roll);

					CurrentRoll = roll;
					return true;
				}
				else
				{
					UnregisterRoll(roll);
					return false;
				}
			}
			else
			{ return true; }
		}

		/// <summary>
		/// Checks the mode from the settings rather than the ViewerMode dependency property;
		/// without defects data nothing is saved.
		/// </summary>
		private void SaveWorkflow(TubeContracts.QLink.IRollTicket roll)
		{
			if (m_EditorSettings.ViewerMode != WorkflowEditorMode.Editor)
			{
				return;
			}
			if (defectsData is null)
			{
				return;
			}
			defectsData.SaveWorkflow(roll);
        }

        /// <summary>
        /// Copies the job data into the production info and ActiveLanes. The repeat totals go
        /// straight into the fields through the out arguments. Errors are logged at Info level and
        /// leave the earlier values in place.
        /// </summary>
        private void UpdateJobAndProductData()
        {
            ProductionStateID productionState = default(ProductionStateID);
            string machineSerialNumber = null;
            int activeLanes = 0;
            string operatorName = null;
            string sapOrderNr = null;
            string rollID = null;
            string uniqueRollID = null;
            string docuNr = null;
            string articleID = null;
            int rollNumber = 0;
            try
            {
                wcfJob.GetAllData(
                out productionState, out machineSerialNumber, out activeLanes, out operatorName,
                out rollID, out sapOrderNr, out uniqueRollID, out articleID, out docuNr,
                out rollNumber, out RepeatCounterTotal, out DefectiveRepeatCounterTotal);
                ActiveLanes = activeLanes;
                m_CurrentProductionInfo.Operator = operatorName;
                m_CurrentProductionInfo.ArticleID = articleID;
                m_CurrentProductionInfo.RollNumber = rollNumber;
                m_CurrentProductionInfo.MachineSerialNumber = machineSerialNumber;
                m_CurrentProductionInfo.ProductionState = productionState;
                m_CurrentProductionInfo.UniqueRollID = uniqueRollID;
                m_CurrentProductionInfo.RollID = rollID;
                localPressQueues.UpdateCurrentProductionRoll(m_CurrentProductionInfo.UniqueRollID, m_CurrentProductionInfo.RollID, this.RepeatCounterTotal, this.DefectiveRepeatCounterTotal);
            }
            catch (Exception e)
            {
                logger.Info(e, $"Could not read all data from wcf job channel: {nameof(UpdateJobAndProductData)}");
            }
        }

        /// <summary>
        /// Only renames the current production roll: RollID is replaced when the unique ID matches
        /// and the readable ID differs.
        /// </summary>
        private void UpdateCurrentProductionInfo()
        {
            ProductionStateID productionState = default(ProductionStateID);
            string machineSerialNumber = null;
            int activeLanes = 0;
            string operatorName = null;
            string sapOrderNr = null;
            string rollID = null;
            string uniqueRollID = null;
            string docuNr = null;
            string articleID = null;
            int rollNumber = 0;
            try
            {
                wcfJob.GetAllData(
                out productionState, out machineSerialNumber, out activeLanes, out operatorName,
                out rollID, out sapOrderNr, out uniqueRollID, out articleID, out docuNr,
                out rollNumber, out RepeatCounterTotal, out DefectiveRepeatCounterTotal);
                if (uniqueRollID == m_CurrentProductionInfo.UniqueRollID && !string.Equals(m_CurrentProductionInfo.RollID, rollID))
                {
                    m_CurrentProductionInfo.RollID = rollID;
                }
            }
            catch (Exception e)
            {
                logger.Info(e, $"Could not read all data from wcf job channel: {nameof(UpdateCurrentProductionInfo)}");
            }
        }

        /// <summary>
        /// Refreshes the production info and the queue's production roll from the job channel, when
        /// the job client exists. With AutoRollLoad and no roll loaded, production going on leads
        /// to the online roll, unless AutoSwitchToNextOnlineRoll is off. Otherwise pending tickets
        /// lead to SwitchOnlineToPending. Errors are logged at Info level.
        /// </summary>
        private async Task UpdateCurrentTubeScanJobAndProductData()
        {
            try
            {
                if (wcfJob != null)
                {
                    ProductionStateID productionState = default(ProductionStateID);
                    string machineSerialNumber = null;
                    int activeLanes = 0;
                    string operatorName = null;
                    string sapOrderNr = null;
                    string rollID = null;
                    string uniqueRollID = null;
                    string docuNr = null;
                    string articleID = null;
                    int rollNumber = 0;
                    wcfJob.GetAllData(
                        out productionState, out machineSerialNumber, out activeLanes,
                        out operatorName, out rollID, out sapOrderNr, out uniqueRollID, out articleID, out docuNr,
                        out rollNumber, out RepeatCounterTotal, out DefectiveRepeatCounterTotal);

                    m_CurrentProductionInfo.Operator = operatorName;
                    m_CurrentProductionInfo.ArticleID = articleID;
                    m_CurrentProductionInfo.RollNumber = rollNumber;
                    m_CurrentProductionInfo.MachineSerialNumber = machineSerialNumber;
                    m_CurrentProductionInfo.ProductionState = productionState;
                    m_CurrentProductionInfo.UniqueRollID = uniqueRollID;
                    if (m_CurrentProductionInfo.RollID != rollID)
                    {
                        m_CurrentProductionInfo.RollID = rollID;
                    }
                    localPressQueues.UpdateCurrentProductionRoll(m_CurrentProductionInfo.UniqueRollID, m_CurrentProductionInfo.RollID, this.RepeatCounterTotal, this.DefectiveRepeatCounterTotal);

                    // proactive switch to online mode
                    if (m_EditorSettings.AutoRollLoad)
                    {
                        if (productionState == ProductionStateID.InProduction && CurrentRoll.IsEmpty)
                        {
                            if (!m_EditorSettings.AutoSwitchToNextOnlineRoll)
                            {
                                // proactive switch to online roll is disabled
                                return;
                            }
                            SwitchOfflineToOnline(null);
                        }
                        else if (localPressQueues.Pending.Count > 0 && CurrentRoll.IsEmpty)
                        {
                            await SwitchOnlineToPending();
                        }
                    }
                    // proactive switch end
                }
            }
            catch (Exception e)
            {
                logger.Info(e, $"Could not read all data from wcf job channel: {nameof(UpdateCurrentTubeScanJobAndProductData)}");
                return;
            }
        }

        /// <summary>
        /// A null next roll, or a different one, is replaced by the current roll, so the saves
        /// always concern the current roll. The next ticket is saved when its directory exists. The
        /// current ticket is saved again only when it lives in another existing directory. The roll
        /// ticket file is rewritten only for an editable offline roll that is not changing state.
        /// </summary>
        private void SaveAndClearWorkflowAndRollData(TubeContracts.QLink.IRollTicket nextRoll, bool stateChanging = false)
		{
			if (defectsData != null)
			{
				if (CurrentRoll != null && !CurrentRoll.IsEmpty)
				{
					if (nextRoll is null || nextRoll.IsSameRollAs(CurrentRoll) == false) // unload for shutdown
					{
						nextRoll = CurrentRoll;
					}
					if (Directory.Exists(nextRoll.AbsoluteDirectory) && CurrentRoll.IsSameRollAs(nextRoll))
                    {
                        SaveWorkflow(nextRoll);
                    }
                    if (Directory.Exists(CurrentRoll.AbsoluteDirectory) && CurrentRoll.AbsoluteDirectory != nextRoll.AbsoluteDirectory)
                    {
                        SaveWorkflow(CurrentRoll);
                    }
                    rollMap.Position = 0;
					rollMap.Maximum = 0;
					defectsData.Clear();

					// Reads IsRollMapOnline before UnloadRoll resets it, so a roll that was live
					// is never written back to disk here.
					if (!IsRollMapOnline && !stateChanging && CanEdit)
					{
						FileInfo rtiFile = new FileInfo(Path.Combine(CurrentRoll.DeserializedFrom, CurrentRoll.FileNameWithoutExt + ".item"));
						CurrentRoll.WriteToDirectory(rtiFile, false);
					}
				}
			}
			UnselectTools();
		}

		#endregion

		/// <summary>
		/// Applies the requested state to all selected lanes and logs it; any other value does
		/// nothing.
		/// </summary>
		private void ToggleLaneToState(DefectWorkflowData.ToggleBool state)
		{
			switch (state)
			{
				case DefectWorkflowData.ToggleBool.True:
					defectsData.Workflow.EnableSelectedLanes();
					logger.Info("Toggle: enabled selected Lane");
					break;
				case DefectWorkflowData.ToggleBool.False:
					defectsData.Workflow.DisableSelectedLanes();
					logger.Info("Toggle: disable selected lane");
					break;
				case DefectWorkflowData.ToggleBool.Toggle:
					defectsData.Workflow.ToggleSelectedLanes();
					logger.Info("Toggle: toggle selected lane");
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Does nothing without edit rights. Net counters are recomputed only when something was
		/// actually toggled.
		/// </summary>
		private bool ToggleOperation()
		{
			if (!CanEdit) { return false; }

			bool processed = ToggleSomething();

			if (processed)
				recalculateNetCountersAndSendIffOnline();

			return processed;
		}

		/// <summary>
		/// Priority: the lane tool toggles the selected lanes, then the ignore tool toggles the
		/// defects in ignore zones, then a selected defect, where DefectPosition &gt;= 0, is
		/// toggled. Otherwise nothing happens.
		/// </summary>
		private bool ToggleSomething()
		{
			if (IsLaneSelectionEnabled)
			{
				ToggleLaneToState(DefectWorkflowData.ToggleBool.Toggle);
				return true;
			}
			else if (IsDraggingUserIgnoreZoneEnabled)
			{
				return defectsData.Workflow.ToggleDefectsInIgnoreZone();
			}
			else if (m_SelectedDefect.DefectPosition >= 0)
			{
				return defectsData.ToggleDefect(m_SelectedDefect, rollMap.ActiveLanes, default(bool?));
			}

			return false;
		}

		/// <summary>
		/// Refused while a timer tick runs. On an online station with an offline map, the job data
		/// is first refreshed synchronously, so the roll lists show the current production roll.
		/// </summary>
		private void Button_RollManagement_Click(object sender, RoutedEventArgs e)
		{
			if (TimerExecuting)
			{
				nqMessageBox.Show(Translations.WAITING_FOR_ROLL_LIST, nqMessageBox.nqMessageBoxButton.OK, true);
				return;
			}

			if (m_ConnectionMode == QLinkConnectionMode.Online && !IsRollMapOnline)
			{
				AsyncHelpers.RunSync(async () =>
				{
					await UpdateCurrentTubeScanJobAndProductData();
				});
			}

			if (m_RollManagementWindow != null)
			{
				m_RollManagementWindow.EnableUserInteraction(CurrentRoll);
			}
		}

		private void Button_Jump_Previous_Command(object sender, ExecutedRoutedEventArgs e)
		{
			SelectPreviousDefect();
		}

		private void Button_Jump_Next_Command(object sender, ExecutedRoutedEventArgs e)
		{
			SelectNextDefect();
		}

		/// <summary>
		/// Same action as the defect toggle button, reached through a command binding.
		/// </summary>
		private void Button_Command_Defect_Toggle(object sender, ExecutedRoutedEventArgs e)
		{
			ToggleOperation();
		}
	}
}
