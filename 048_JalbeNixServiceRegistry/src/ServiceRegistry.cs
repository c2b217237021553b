/*
 * Shared plumbing for services looked up by ServiceType: static accessors that cast registry
 * entries, a settings object whose change event does nothing, a distortion distance helper, and
 * the abstract base for inspection feature services. The base registers itself on construction.
 * Initialize then resolves the services and settings it depends on and subscribes to settings,
 * reference validation, inspection and lane events only once every one of them is present.
 * Subclasses supply the feature-specific behaviour behind the abstract members, and the protected
 * OpenEditor sizes and shows their editor windows modally.
 */
using Brilato.Licensing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.IO;

namespace JalbeNix.ServiceRegistry {
	/// <summary>
	/// Each accessor indexes the registry singleton and casts with as, so it yields null when
	/// nothing is registered for that ServiceType or when the entry has another type.
	/// </summary>
	public static class ServiceAccess {
		public static IStorageService StorageService => ServiceRegistry.Instance[ServiceType.Storage] as IStorageService;
		public static ILicenseService LicenseService => ServiceRegistry.Instance[ServiceType.License] as ILicenseService;
		/// <summary>
		/// These three resolve to the abstract InspectionTaskService base, so callers get only its
		/// shared members unless they cast further.
		/// </summary>
		public static InspectionTaskService DeltaEService => ServiceRegistry.Instance[ServiceType.DeltaE] as InspectionTaskService;
		public static InspectionTaskService BarcodeService => ServiceRegistry.Instance[ServiceType.Barcode] as InspectionTaskService;
		public static InspectionTaskService NumberRecognitionService => ServiceRegistry.Instance[ServiceType.NumberRecognition] as InspectionTaskService;
		public static ISettingsService SettingsService => ServiceRegistry.Instance[ServiceType.Settings] as ISettingsService;
		public static ILibraryService LibraryService => ServiceRegistry.Instance[ServiceType.Library] as ILibraryService;
		public static IReferenceValidationService ReferenceValidationService => ServiceRegistry.Instance[ServiceType.ReferenceValidation] as IReferenceValidationService;
	}

	public class BaseSettingsClone : ISettings {
		public IEnumerable<SettingsType> Types {
			get => m_SettingsTypes;
			// Copies the sequence into an array, so later changes to the source do not alter
			// Types; a null value throws from ToArray.
			set => m_SettingsTypes = value.ToArray();
		}
		private SettingsType[] m_SettingsTypes = new SettingsType[0];

		/// <summary>
		/// Handlers are neither stored nor raised, so subscribing to PropertyChanged here has no
		/// effect.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged {
			add { }
			remove { }
		}
	}

	public static class IDistortionServiceExtensions {

		/// <summary>
		/// Convenience method to get distance in original [mm]
		/// </summary>
		public static double GetDistanceMM(this IDistortionService me, int posPX1, int posPX2) {
			var pos1 = me.GetAbsolutePositionInsideMM(posPX1);
			var pos2 = me.GetAbsolutePositionInsideMM(posPX2);
			// The result is signed: if posPX1 maps to 10.0 mm and posPX2 to 25.5 mm the distance
			// is 15.5, and swapping the two pixels gives -15.5.
			return pos2 - pos1;
		}
	}

	public class InspectionChangedEventArgs : EventArgs {
		public bool InspectionEnabled { get; }

		public InspectionChangedEventArgs(bool enabled) {
			InspectionEnabled = enabled;
		}
	}

	public class ReadyForInspectionEventArgs : EventArgs {
		public bool Ready { get; }

		public ReadyForInspectionEventArgs(bool ready) {
			Ready = ready;
		}
	}

	/// <summary>
	/// Extend this class instead of directly implementing IInspectionService.
	/// </summary>
	public abstract class InspectionTaskService : IInitializableService {
		protected Brilato.Licensing.ILicenseService m_licenseService;
		protected IInspectionService m_inspectionService;
		protected ILaneService m_laneService;
		protected IDistortionService m_distortionService;
		protected IGlobalInspectionFeatureSettings m_globalSettings;
		/// <summary>
		/// Separate from m_laneService: this snapshot lane service supplies InspectionLanes and
		/// raises LanesUpdated, which triggers RecalculateLaneMasks.
		/// </summary>
		protected JalbeNix.ServiceRegistry.ServiceContracts.ISnapshotLaneService m_LaneService;
		protected IWebViewingSettings m_WebViewingSettings;
		/// <summary>
		/// Field initializers run before the constructor registers this instance. Initialize looks
		/// the roll counter up again and overwrites this value.
		/// </summary>
		protected IRollCounterWriteService m_RollCounter = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterWriteService;

		public abstract ServiceType ServiceType { get; }

		/// <summary>
		/// Tells whether the feature is enabled.
		/// The extra property "IsActive" tells whether or not the Inspection feature has active features.
		/// </summary>
		public abstract bool Enabled { get; }

		public abstract List<string> SupportedVDPTypes { get; protected set; }
		/// <summary>
		/// A feature counts as active only when it is enabled and also has zones.
		/// </summary>
		public bool IsActive => Enabled && HasZones;

		public abstract bool HasZones { get; }
		public bool Initialized { get; private set; }
		public abstract void RecalculateLaneMasks();
		/// <summary>
		/// Reads settings resolved in Initialize, so it needs a successful Initialize first;
		/// InspectionLanes below has the same precondition.
		/// </summary>
		public bool Rotated => m_WebViewingSettings.RotateLiveImage;
		public abstract void OpenEditor(Size windowSize, Point location);
		protected abstract void ApplyCalibrationOnZoneData();
		public ILane[] InspectionLanes => m_LaneService.SnapshotInspectionLanes;
		protected abstract void OnInspectionServiceInspectionChanged(object sender, InspectionChangedEventArgs args);

		public virtual event Action ZonesAccepted;
		public abstract void ClearAllZones();

		public abstract void SetResultWindowState(ResultWindowState state);
		public abstract void StopOffline();
		public abstract void OnNewReferenceImage(Bitmap newReference);
		public abstract void OnRepeatSequenceDiscontinued();

		public abstract void StartUI();

		protected abstract void OnNewVDPRegions(List<IVDPRegion> newVDPRegions);
		public abstract void OnJobLoadFinished(bool doRefreshLiveView);

		public abstract void OnActivateInspection();

		public abstract void OnNewRoll();
		public abstract void RemoveCsvFile();

		public InspectionTaskService() => ServiceExtensions.Register(this);

		/// <summary>
		/// Returns at once after a successful run, so handlers are attached only once. If any
		/// dependency is missing, it returns before subscribing and leaves Initialized false, so a
		/// later call repeats every lookup.
		/// </summary>
		public virtual void Initialize() {
			if(Initialized) return;
			IReferenceValidationService refValService = ServiceAccess.ReferenceValidationService;

			// get LicenseService
			m_licenseService = ServiceExtensions.Services[ServiceType.License] as ILicenseService;
			m_inspectionService = ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService;
			m_laneService = ServiceExtensions.Services[ServiceType.Lane] as ILaneService;
			m_RollCounter = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterWriteService;
			m_distortionService = ServiceExtensions.Services[ServiceType.Distortion] as IDistortionService;
			m_globalSettings = ServiceExtensions.Settings[SettingsType.GlobalInspectionFeature] as IGlobalInspectionFeatureSettings;
			m_LaneService = ServiceExtensions.Services[ServiceType.SnapshotLane] as JalbeNix.ServiceRegistry.ServiceContracts.ISnapshotLaneService;
			m_WebViewingSettings = ServiceExtensions.Settings[SettingsType.WebViewing] as IWebViewingSettings;

			if(refValService == null || m_licenseService == null || m_inspectionService == null || m_laneService == null || m_distortionService == null || m_RollCounter == null || ServiceAccess.StorageService == null || ServiceAccess.LicenseService == null || ServiceAccess.SettingsService == null || m_globalSettings == null || m_LaneService == null || m_WebViewingSettings == null) return;

			m_globalSettings.PropertyChanged += OnGlobalSettingsPropertyChanged;
			refValService.ReferenceValidated += OnValidationServiceReferenceValidated;
			m_inspectionService.InspectionChanged += OnInspectionServiceInspectionChanged;
			m_LaneService.LanesUpdated += RecalculateLaneMasks;
			// Set last, after every subscription, so a partial setup is never reported as
			// initialized.
			Initialized = true;
		}
		/// <summary>
		/// To ensure consistency across all inspectionfeature editors
		/// </summary>
		protected void OpenEditor(Size windowSize, Point location, System.Windows.Window window, bool hasAccepted) {
			window.Left = location.X;
			window.Top = location.Y;
			window.Width = windowSize.Width;
			window.Height = windowSize.Height;
			var ui_settings = ServiceExtensions.Settings[SettingsType.UI] as IUISettings;
			if(ui_settings.MovableMainWindow) {
				window.WindowState = System.Windows.WindowState.Normal;
				window.WindowStyle = System.Windows.WindowStyle.ThreeDBorderWindow;
			}
			// ShowDialog blocks until the editor window closes.
			window.ShowDialog();
			// hasAccepted is fixed when the method is called, so ZonesAccepted fires after the
			// dialog closes regardless of what the user did inside it.
			if(hasAccepted) ZonesAccepted?.Invoke();
		}

		private void OnGlobalSettingsPropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Only a change to SaveInspectionFeatureDebugImages refreshes the debug image saver;
			// changes to other properties are ignored.
			if(e.PropertyName == nameof(IGlobalInspectionFeatureSettings.SaveInspectionFeatureDebugImages))
				RefreshDebugImageSaver();
		}
		/// <summary>
		/// Whenever the reference has changed this method is called and the Services internal state is updated with the new VDPData from the reference.
		/// </summary>
		private void OnValidationServiceReferenceValidated() {
			// work on a copy since the collection will be modified (loss of variables)
			var vdpRegions = ServiceAccess.ReferenceValidationService.VDPRegions.ToList().Where(v => SupportedVDPTypes.Contains(v.Type.ToLower())).ToList();
			// Region types are lowercased before the lookup, so SupportedVDPTypes entries must be
			// lowercase: a region typed "Barcode" matches only an entry "barcode".
			OnNewVDPRegions(vdpRegions);
		}

		public abstract void RefreshDebugImageSaver();

		public abstract void CleanUpCsvDirectory();
	}
}
