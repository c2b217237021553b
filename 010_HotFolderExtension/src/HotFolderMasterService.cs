/*
 * Mirrors local machine events to client hot folders when this station runs as master. Initialize
 * pulls two settings objects and seven services from the registry. Only if every one resolved does
 * it create one MasterRequestSerializerQueue per configured client folder and subscribe to lane,
 * roll, reference image, inspection, storage, roll counter and camera events. Each handler turns
 * its event into a request object and hands it to Serialize, which adds it under a lock to every
 * queue with a fixed file name. BeforeLoad and AfterLoad bracket a window in which only forced
 * requests, here job loads, pass.
 */
using NLog;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System;
using System.Collections.Generic;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using static AuxiliaryFunctions.Processes;
using System.Linq;
using TubeContracts.Hardware;
using TubeContracts.Inspection;
using JalbeNix.Serialization.Xml;
using Grapevine.Server;
using System.IO;
using JalbeNix.Serialization;
using System.Security.Principal;
using System.ComponentModel;
using Grapevine.Interfaces.Shared;

namespace HotFolderExtension
{
	internal class HotFolderMasterService : IInitializableService, IService
	{
		private static NLog.Logger log = LogManager.GetCurrentClassLogger();

		private static RestServer s_server = null;

		private HotFolderExtensionSettings m_HotFolderExtensionSettings;

		private ILaneService m_LaneService;

		private IStatusMessageService m_StatusMessageService;

		private IRollSettings m_RollSettings;

		private IInspectionService m_InspectionService;
		
		private IStorageService m_StorageService;

		private IReferenceImageService m_ReferenceImageService;

		private IRollCounterReadService m_RollCounterService;

		private ICameraInfoService m_CameraInfoService;
		private bool m_WaitForJobLoad;

		public ServiceType ServiceType => ServiceType.HotFolderMaster;
		/// <summary>
		/// Needs all nine dependencies; if it is false after Initialize, no queues exist and no
		/// events are subscribed, so nothing is ever sent.
		/// </summary>
		public bool Initialized => m_HotFolderExtensionSettings != null && m_LaneService != null && m_RollSettings != null && m_InspectionService != null && m_StatusMessageService != null && m_StorageService != null && m_RollCounterService != null && m_ReferenceImageService != null && m_CameraInfoService != null;

		private List<MasterRequestSerializerQueue> m_Serializers = new List<MasterRequestSerializerQueue>();
		private HashSet<string> m_WarnedDirectories = new HashSet<string>();
		private Dictionary<(string Filename, string Folder), DateTime> m_SentRequests = new Dictionary<(string Filename, string Folder), DateTime>();

		private object m_Lock = new object();

		public HotFolderMasterService()
		{
			// Dependencies are resolved now only if the registry is already initialized; otherwise
			// the fields stay null and Initialized is false until Initialize runs.
			if (global::JalbeNix.ServiceRegistry.ServiceExtensions.Services.Initialized)
			{
				Initialize();
			}

			this.Register();
		}

		public void Initialize()
		{
			m_HotFolderExtensionSettings = ServiceExtensions.Settings[SettingsType.Hotfolder] as HotFolderExtensionSettings;
			m_LaneService = ServiceExtensions.Services[ServiceType.Lane] as ILaneService;
			m_RollSettings = ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;
			m_InspectionService = ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService;
			m_StatusMessageService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
			m_CameraInfoService = ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;
			m_StorageService = ServiceExtensions.Services[ServiceType.Storage] as IStorageService;
			m_RollCounterService = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
			m_ReferenceImageService = ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService;

			if (Initialized)
			{
				// Client folders are read once; later changes to ClientFolders add or remove no
				// queues.
				foreach (var item in m_HotFolderExtensionSettings.ClientFolders)
				{
					m_Serializers.Add(new MasterRequestSerializerQueue(item));
				}

				m_LaneService.LanesChangeFinalized += OnLanesHaveChanged;
				m_RollSettings.PropertyChanged += OnRollSettingsChanged;
				m_ReferenceImageService.ReferenceImageRequested += OnReferenceImageRequested;
				m_InspectionService.InspectionChanged += OnInspectionChanged;
				m_StorageService.JobLoad += OnJobLoad;
				m_StorageService.BeforeLoad += OnBeforeLoad;
				m_StorageService.AfterLoad += OnAfterLoad;
				m_RollCounterService.AfterReset += OnRollReset;
				m_CameraInfoService.CameraPaused += OnCameraPaused;
				m_CameraInfoService.CameraResumed += OnCameraResumed;
			}
		}

		private void OnCameraPaused(object sender, CameraStripeEventArgs args)
		{
			// Only the camera state is meaningful; DontChange tells the client to leave the other
			// states as they are.
			SystemStates systemstates = new SystemStates
			{
				Camera = SystemState.Off,
				Reference = SystemState.DontChange,
				Inspection = SystemState.DontChange,
				Production = SystemState.DontChange
			};
			Serialize(systemstates, "SystemStateRequest");
		}
		/// <summary>
		/// Same request as OnCameraPaused, but it switches the client camera on.
		/// </summary>
		private void OnCameraResumed(object sender, CameraStripeEventArgs args)
		{
			SystemStates systemstates = new SystemStates
			{
				Camera = SystemState.On,
				Reference = SystemState.DontChange,
				Inspection = SystemState.DontChange,
				Production = SystemState.DontChange
			};
			Serialize(systemstates, "SystemStateRequest");
		}

		/// <summary>
		/// oldCount is not forwarded; clients only receive Reset = true.
		/// </summary>
		private void OnRollReset(int oldCount)
		{
			var resetRequest = new CounterResetRequest() { Reset = true };
			Serialize(resetRequest, "CounterResetRequest", overwrite: true);
		}

		private void OnJobLoad(IStorage obj)
		{
			// Only storage events that carry article info produce a request; the article ID
			// becomes the job name.
			if (obj.Info is IArticleStorageEventArgs articleInfo)
			{
				var path = articleInfo.ArticleID;
				JobLoadRequest request = new JobLoadRequest
				{
					JobName = path
				};
				// force lets this request through even while m_WaitForJobLoad is set between
				// BeforeLoad and AfterLoad.
				Serialize(request, nameof(JobLoadRequest), overwrite: true, force: true);
			}
		}

		private void OnAfterLoad(IStorage arg1, IStorage arg2)
		{
			m_WaitForJobLoad = false;
		}

		/// <summary>
		/// From here until AfterLoad, Serialize drops every unforced request, so events raised
		/// while loading are not sent to clients.
		/// </summary>
		private void OnBeforeLoad(IStorage arg1, IStorage arg2)
		{
			m_WaitForJobLoad = true;
		}

		private void OnInspectionChanged(object sender, InspectionChangedEventArgs args)
		{
			SystemStates systemstates = new SystemStates
			{
				Camera = SystemState.DontChange,
				Reference = SystemState.DontChange,
				Inspection = args.InspectionEnabled ? SystemState.On : SystemState.Off,
				Production = SystemState.DontChange
			};
			Serialize(systemstates, "SystemStateRequest");
		}

		/// <summary>
		/// Besides forcing a reference, this also sets the client camera to On.
		/// </summary>
		private void OnReferenceImageRequested()
		{
			SystemStates systemstates = new SystemStates
			{
				Camera = SystemState.On,
				Reference = SystemState.ForceReference,
				Inspection = SystemState.DontChange,
				Production = SystemState.DontChange
			};
			Serialize(systemstates, "SystemStateRequest");
		}

		private void OnLanesHaveChanged()
		{
			// An empty lane list makes lanes[0] throw. Example: a first lane at LeftMM 10 and
			// widths 100 and 120 give LaneOffset 10 and Lanes [100, 120].
			var lanes = m_LaneService.GetWebLanes();
			LaneChangeRequest request = new LaneChangeRequest
			{
				LaneOffset = lanes[0].LeftMM,
				Lanes = lanes.Select(lane => lane.WidthMM).ToArray()
			};
			Serialize(request, nameof(LaneChangeRequest), overwrite: true);
		}

		private void OnRollSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// A change to either property sends both current values together in one request.
				case nameof(IRollSettings.PhysicalRepeatHeight_mm):
				case nameof(IRollSettings.ImagesPerLane):
					var request = new RepeatChangeRequest()
					{
						ImagesPerLane = m_RollSettings.ImagesPerLane,
						RepeatHeight = m_RollSettings.PhysicalRepeatHeight_mm
					};
					Serialize(request, nameof(RepeatChangeRequest), overwrite: true);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Requests are dropped, not deferred, when SynchronizeClients is off or a load is pending
		/// without force.
		/// </summary>
		private void Serialize(object req, string fileName, bool overwrite = false, bool force = false)
		{
			if (m_HotFolderExtensionSettings.SynchronizeClients && (!m_WaitForJobLoad || force))
			{
				// Holding the lock for the whole loop makes every queue receive concurrent
				// requests in the same order.
				lock (m_Lock)
				{
					foreach (var item in m_Serializers)
					{
						item.Add(req, fileName, overwrite);
					}
				}
			}
		}
	}
}
