/*
 * Sets up the I/O controller and, when a traversing camera is present, the traversing-camera link.
 * It then keeps image spacing, trigger offset, special modes and flash durations in step with the
 * settings. The constructor picks the I2C writers and FPGA version, may block for about three
 * seconds to read the controller version, and pushes the initial hardware settings to the I/O
 * control service. Spacing and trigger offset are stored in hardware encoder pulses after a
 * conversion from full pulses, and the millimetre getters invert that conversion. EagleView calls
 * need the traversing link, and each change to it is announced through the three events.
 */
using NLog;
using JalbeNix.ServiceRegistry;
using JalbeNix.Controller;
using JalbeNix.Controller.Contracts;
using JalbeNix.Controller.V4;
using JalbeNix.Controller.V4.SocketHandling;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TubeContracts.Configuration;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeHardware;
using JalbeNix.CameraLogic.Illumination;
using JalbeNix.CameraLogic.I2c;
using JalbeNix.CameraLogic.CameraControl;

namespace JalbeNix.CameraLogic
{
	public class ControllerConfigurator: nqIHardwareInfo
	{
		public ITraversingCameraCommunication TraversingComms
		{
			get
			{
				return m_TraversingComms;
			}
		}

		/// <summary>
		/// Reads the special-mode word from the traversing link, so it needs a traversing camera;
		/// m_TraversingComms is null otherwise.
		/// </summary>
		ushort nqIHardwareInfo.CurrentSpecialModes
		{
			get
			{
				return m_TraversingComms.SpecialModes;
			}
		}

		/// <summary>
		/// Reported in millimetres using the hardware encoder resolution, through the inverse
		/// conversion in CurrentDistanceBetweenImages_mm.
		/// </summary>
		double nqIHardwareInfo.CurrentDistanceBetweenImages_mm
		{
			get
			{
				return this.CurrentDistanceBetweenImages_mm(m_HardwareSettings.TraversingCamera_EncoderResolution_mm);
			}
		}

		double nqIHardwareInfo.CurrentCurrentTriggerOffset_mm
		{
			get
			{
				return this.GetCurrentTriggerOffset_mm(m_HardwareSettings.TraversingCamera_EncoderResolution_mm);
			}
		}

		/// <summary>
		/// The empty default handlers let the class raise these events without a null check when
		/// nobody subscribes.
		/// </summary>
		public event NotifyUpdateSpecialModesHandler NotifyUpdateSpecialModes = delegate(bool c, ushort e)
		{
		};

		public event NotifyUpdateDistanceBetweenImagesHandler NotifyUpdateDistanceBetweenImages = delegate(bool c, int e, ResetTriggerOffsetControl p)
		{
		};

		public event NotifyUpdateTriggerOffsetHandler NotifyUpdateTriggerOffset = delegate(bool c, int e)
		{
		};

		/// <summary>
		/// The settings and service fields are resolved before this body runs. The steps below run
		/// in order: writers and links first, then the optional version read, then the I/O service
		/// setup ending in Refresh.
		/// </summary>
		public ControllerConfigurator(InqEye traversingCamera, InqEye masterCamera, bool vision, int stripeHeight)
		{

			// Starts at V2 and is raised to V3 when the firmware revision is 3 or higher; in
			// non-vision simulation it becomes Simulation instead. m_HardwareSettings is already set
			// here because field initializers run before the constructor body.
			FPGAVersion fpgaversion = FPGAVersion.V2;
			if (this.m_HardwareSettings.FirmwareRevision >=3) //If firmware revision is 3 or higher use FPGAVersion 3
			{
				fpgaversion = FPGAVersion.V3;
			}
			this.m_Vision = vision;
            if (vision)
            {
				// Vision mode reuses the master and socket writers held by the shared stripe
				// camera control instead of creating its own.
				this.m_Master = CameraControl.StripeCameraControl.Instance.MasterComms;
				this.m_Sockets = CameraControl.StripeCameraControl.Instance.SocketComms;
			}
            else
            {
				this.m_MasterCamera = masterCamera;
				if (!nqEyeSimulation.UseSimulation)
				{
					this.m_Master = new I2CWriter(masterCamera);
				}
                else
                {
					// In simulation no master writer is created, so m_Master stays null and the
					// controller is built for the simulation FPGA version.
					fpgaversion = FPGAVersion.Simulation;
				}
			}
            // Without a traversing camera m_TraversingComms stays null. EagleView illumination
            // calls then return early, while SendSpecialModes and the distance and offset senders
            // expect it to be set.
            if (traversingCamera != null)
            {
				this.m_TraversingCamera = traversingCamera;
				this.m_Traversing = new TraversingI2CWriter(traversingCamera);
				// The traversing link is always built with V2, whatever firmware revision was read
				// above.
				this.m_TraversingComms = ControllerFactory.CreateTraversing(this.m_Traversing, FPGAVersion.V2);
			}
			ICachedFPGACommunication controller = ControllerFactory.CreateInstance(this.m_Master, fpgaversion);
            // ControllerInfos is static, so once any instance has stored a result (a version or a
            // timeout error), later instances skip the blocking read.
            if (ControllerInfos == null && controller.ReadSupported)
            {
				this.RequestControllerVersion();
			}
			this.m_IOControlService.SetController(controller);
            this.m_IOControlService.SetCPMode(this.m_HardwareSettings.IsCPCamera);
            this.m_IOControlService.SetIsoGnd(this.m_HardwareSettings.IsoGnd);
            this.m_IOControlService.SetIsoV24(this.m_HardwareSettings.IsoV24);
            this.m_IOControlService.SetEncoderMultiplier(this.m_HardwareSettings.ControllerMultiplier);
            // EV mode is on exactly when a traversing camera was passed in.
            this.m_IOControlService.SetEVMode(traversingCamera != null);
            this.m_IOControlService.SetSoftwareTrigger(0d);
            this.m_IOControlService.SetStripeHeight(stripeHeight);
            this.m_IOControlService.SetIO(IOPins.Out1, false);
			// Called after every setter, so the refresh sees the complete initial configuration.
			this.m_IOControlService.Refresh(true);
		}


		/// <summary>
		/// Reads the controller version over a SLIP-framed socket link on the socket writer. The
		/// work runs on a pool task, but Wait() blocks the caller until it ends, roughly three
		/// seconds at most.
		/// </summary>
		private void RequestControllerVersion()
		{
            I2CConnector connector = new I2CConnector(this.m_Sockets);

            Slip link = new Slip (new ReadChar(connector.HasByte), new WriteChar(connector.AppendByte));
            LinkLayerSocketManager socketManager = new LinkLayerSocketManager(link, 0);
            VersionHandler versionHandler = new VersionHandler(socketManager, 4);
            Task.Run(()=>
            {
                DateTime start = DateTime.Now;
                bool canRequestVersion = false;
                bool ready = false;
                // MaxValue marks "not yet closed". Now minus MaxValue is negative, so the
                // one-second drain check below stays false until closedSince is set.
                DateTime closedSince = DateTime.MaxValue;
                byte[] data = null;

                for (; ; )
                {
                    var lls = socketManager.Receive(out data);
                    // Only packets whose source matches the version handler's socket are passed
                    // on; any other received packet is ignored.
                    if (lls != null && versionHandler.Socket.Src == lls.Src)
                    {
                        versionHandler.Received(data);
                    }

                    if (!canRequestVersion)
                    {
                        // Retried on each pass until RequestControllerVersions returns true.
                        canRequestVersion = versionHandler.RequestControllerVersions();
                    }

                    if (canRequestVersion)
                    {
                        if (!ready)
                        {
                            ready = versionHandler.ControllerInfos.Ready;

                            if (ready)
                            {
                                log.Info("Controller: {0}", versionHandler.ControllerInfos.Overview);
                                ControllerInfos = versionHandler.ControllerInfos;
                                // Closing starts here. The loop keeps reading until AllClosed is
                                // reported, then for one more second, so late bytes from the
                                // controller are consumed.
                                socketManager.CloseAll(false);
                            }
                        }

                        if (socketManager.AllClosed && closedSince == DateTime.MaxValue)
                        {
                            closedSince = DateTime.Now;
                        }
                    }

                    // This success exit returns before the code after the loop, so the timeout
                    // error is not stored.
                    if ((DateTime.Now.Subtract(closedSince)).TotalSeconds > 1) // wait 1 sec. if there are any extra bytes from controller
                    {
                        connector.Dispose();
                        return;
                    }

                    if ((DateTime.Now.Subtract(start)).TotalSeconds > 3) // Max time to read controller version is 3 sec.
                    {
                        break;
                    }
                }
                socketManager.CloseAll(true);
                connector.Dispose();

                // After a timeout ControllerInfos holds only an error, but it is no longer null,
                // so later constructors will not retry.
                ControllerInfos = new ControllerInfos { Error = "Timeout reading controller version." };
                log.Warn("Controller: Timeout reading version");
            }).Wait();
        }



		/// <summary>
		/// Writes durations for all four devices to the strobe registers first, then the EagleView
		/// ones. The EagleView half does nothing without a traversing camera, and it resends
		/// special modes on each call.
		/// </summary>
		public void InitializeIlluminationOnFpga()
		{
			UpdateIllumination(IlluminationDevice.FrontLight, false);
			UpdateIllumination(IlluminationDevice.UVLight, false);
			UpdateIllumination(IlluminationDevice.BackLight1, false);
			UpdateIllumination(IlluminationDevice.BackLight2, false);
			UpdateIllumination(IlluminationDevice.FrontLight, true);
			UpdateIllumination(IlluminationDevice.UVLight, true);
			UpdateIllumination(IlluminationDevice.BackLight1, true);
			UpdateIllumination(IlluminationDevice.BackLight2, true);
		}

		/// <summary>
		/// Rewrites the front-light duration in both the strobe and the EagleView register sets.
		/// </summary>
		public void UpdateFrontLightIlluminationForStripeCameras()
		{
			UpdateIllumination(IlluminationDevice.FrontLight, false);
			this.UpdateIllumination(IlluminationDevice.FrontLight, true);
		}

		/// <summary>
		/// Starts from the strobe settings and replaces them with the EagleView settings when
		/// isEagleView is set. A disabled device gets a zero duration instead of its configured
		/// flash time.
		/// </summary>
		public void UpdateIllumination(IlluminationDevice device, bool isEagleView)
		{
			if(isEagleView && m_TraversingComms == null)
			{
				return;
			}
			IlluminationDeviceInfo illuminationInfo = IlluminationSettings.GetIlluminationInfo(m_StrobeIlluminationSettings, device);
			if (isEagleView)
			{
				illuminationInfo = IlluminationSettings.GetIlluminationInfo(m_EagleViewIlluminationSettings, device);
				// Special modes are resent before the duration is written, once for each device
				// update.
				this.SendSpecialModes();
			}
			TimeSpan timeSpan = (!illuminationInfo.DeviceEnabled) ? default : illuminationInfo.FlashDuration;

			this.m_IOControlService.SetDuration(ToTimeRegister(device), isEagleView, timeSpan);
		}


		/// <summary>
		/// Writes the given duration directly. It skips the enabled flag, the settings lookup and
		/// the traversing-link check.
		/// </summary>
		public void UpdateIllumination(IlluminationDevice device, bool isEagleView, TimeSpan duration)
		{
			m_IOControlService.SetDuration(ToTimeRegister(device), isEagleView, duration);
		}

		/// <summary>
		/// Any device other than UV, BackLight1 and BackLight2 falls through to the front-light
		/// register.
		/// </summary>
		private static TimeRegister ToTimeRegister(IlluminationDevice device)
		{
			switch (device)
			{
				case IlluminationDevice.UVLight:
					return TimeRegister.UVLight;
				case IlluminationDevice.BackLight1:
					return TimeRegister.BackLight1;
				case IlluminationDevice.BackLight2:
					return TimeRegister.BackLight2;
				default:
					return TimeRegister.FrontLight;
			}
		}

		/// <summary>
		/// Pushes the LED flags, full-resolution mode, stabilization trigger flag and light mask to
		/// the traversing link. It then reports the mode and the current spacing in encoder pulses,
		/// and needs m_TraversingComms to be set.
		/// </summary>
		public void SendSpecialModes()
		{
			this.m_TraversingComms.ConfigureSpecialModes(LocateLedsLive, LocateLedsInCalibrationMode, this.m_ImageAcquisitionSettings.TraversingCamera_IsHardwareFullResolutionMode, UseHardwareTriggerForStabilization, EagleViewLights);

			this.NotifyUpdateSpecialModes(this.m_ImageAcquisitionSettings.TraversingCamera_IsHardwareFullResolutionMode, this.CurrentDistanceBetweenImages_EncoderPulses);
		}

		/// <summary>
		/// Built from the strobe illumination enabled flags, not the EagleView ones. BackLight2
		/// never enters the mask, and with nothing enabled the mask is 0.
		/// </summary>
		private TimeRegister EagleViewLights
		{
			get
			{
				TimeRegister timeRegister = 0;
				if (this.m_StrobeIlluminationSettings.UVLightEnabled)
				{
					timeRegister |= TimeRegister.UVLight;
				}
				if (this.m_StrobeIlluminationSettings.FrontLightEnabled)
				{
					timeRegister |= TimeRegister.FrontLight;
				}
				if (this.m_StrobeIlluminationSettings.BackLight1Enabled)
				{
					timeRegister |= TimeRegister.BackLight1;
				}
				return timeRegister;
			}
		}

		/// <summary>
		/// Order of steps: force live LED location and resend special modes, whose event still
		/// carries the old spacing; convert and send the new spacing; notify; then adjust the
		/// trigger offset according to aResetTriggerOffset.
		/// </summary>
		public void SendDistanceBetweenImages_FullEncoderPulses(int aDistanceBetweenImages_FullEncoderImpulses, ResetTriggerOffsetControl aResetTriggerOffset)
		{
			bool isHardwareFullResolutionMode = this.m_ImageAcquisitionSettings.TraversingCamera_IsHardwareFullResolutionMode;
			this.LocateLedsLive = true;
			this.SendSpecialModes();
			this.CalcDistanceBetweenImages(aDistanceBetweenImages_FullEncoderImpulses, isHardwareFullResolutionMode);
			this.m_TraversingComms.SetDistanceBetweenImages(this.CurrentDistanceBetweenImages_EncoderPulses);
			this.NotifyUpdateDistanceBetweenImages(isHardwareFullResolutionMode, this.CurrentDistanceBetweenImages_EncoderPulses, aResetTriggerOffset);
			if (aResetTriggerOffset == ResetTriggerOffsetControl.tocResetToZero)
			{
				// Zero becomes 1 through the floor in the offset conversion, and may then be
				// clamped against the new spacing.
				this.SendTriggerOffset_FullEncoderPulses(0);
				return;
			}
			
			// tocDontChange resends only when the offset is not below the new spacing; passing the
			// spacing itself then lets the clamp pull the offset to spacing minus 2.
			if(aResetTriggerOffset == ResetTriggerOffsetControl.tocDontChange && CurrentDistanceBetweenImages_EncoderPulses <= CurrentTriggerOffset_EncoderPulses)
			{
				SendTriggerOffset_FullEncoderPulses(aDistanceBetweenImages_FullEncoderImpulses);
			}
			
		}

		/// <summary>
		/// Converts full pulses the same way as the spacing: halved outside full-resolution mode,
		/// minus 2, floored at 1. The result is then clamped to Math.Max(2, spacing - 2) if it is
		/// not below the spacing. Example: half mode, 100 full pulses and spacing 40 give 50, then
		/// 48, then 38.
		/// </summary>
		public void SendTriggerOffset_FullEncoderPulses(int aTriggerOffset_FullEncoderPulses)
		{
			DateTime now = DateTime.Now;
			double totalMilliseconds = (now - this.lastSendTriggerOffset).TotalMilliseconds;
			int triggerOffset_EncoderPulses = (this.m_ImageAcquisitionSettings.TraversingCamera_IsHardwareFullResolutionMode ? aTriggerOffset_FullEncoderPulses : (aTriggerOffset_FullEncoderPulses >> 1));
			triggerOffset_EncoderPulses -= 2;
			if (triggerOffset_EncoderPulses <= 0)
			{
				triggerOffset_EncoderPulses = 1;
			}
			// The ushort cast keeps only the low 16 bits of larger values.
			this.CurrentTriggerOffset_EncoderPulses = (ushort)triggerOffset_EncoderPulses;
			if (this.CurrentTriggerOffset_EncoderPulses >= this.CurrentDistanceBetweenImages_EncoderPulses)
			{
				this.CurrentTriggerOffset_EncoderPulses = (ushort)Math.Max(2, this.CurrentDistanceBetweenImages_EncoderPulses - 2);
			}
			this.m_TraversingComms.SetTriggerOffset(this.CurrentTriggerOffset_EncoderPulses);
			this.lastSendTriggerOffset = now;
			this.NotifyUpdateTriggerOffset(this.m_ImageAcquisitionSettings.TraversingCamera_IsHardwareFullResolutionMode, this.CurrentTriggerOffset_EncoderPulses);
		}

		/// <summary>
		/// Sets both LED flags and sends them together through SendSpecialModes.
		/// </summary>
		public void SetLedsParams(bool aLocateLedsLive, bool aLocateLedsInCalibrationMode)
		{
			this.LocateLedsLive = aLocateLedsLive;
			this.LocateLedsInCalibrationMode = aLocateLedsInCalibrationMode;
			this.SendSpecialModes();
		}

		/// <summary>
		/// Inverts CalcDistanceBetweenImages by adding the 2 back and doubling outside
		/// full-resolution mode. Because + binds tighter than &lt;&lt;, a stored 48 gives (48 + 2)
		/// &lt;&lt; 1 = 100 full pulses, times the resolution. A value that was floored to 1 does
		/// not map back to its input.
		/// </summary>
		private double CurrentDistanceBetweenImages_mm(double aEncoderResolution_mm)
		{
			int distanceBetweenImages_FullEncoderPulses = (this.m_ImageAcquisitionSettings.TraversingCamera_IsHardwareFullResolutionMode ? (this.CurrentDistanceBetweenImages_EncoderPulses + 2) : (this.CurrentDistanceBetweenImages_EncoderPulses + 2 << 1));
			return aEncoderResolution_mm * distanceBetweenImages_FullEncoderPulses;
		}

		/// <summary>
		/// hrMode true keeps full pulses; otherwise they are halved with a shift. Any result of
		/// zero or less becomes 1: 100 full pulses in half mode give 50 - 2 = 48, while 4 give 2 -
		/// 2 = 0, stored as 1.
		/// </summary>
		private void CalcDistanceBetweenImages(int aDistanceBetweenImages_FullEncoderImpulses, bool hrMode)
		{
			int distanceBetweenImages_EncoderPulses = (hrMode ? aDistanceBetweenImages_FullEncoderImpulses : (aDistanceBetweenImages_FullEncoderImpulses >> 1));
			distanceBetweenImages_EncoderPulses -= 2;
			if (distanceBetweenImages_EncoderPulses <= 0)
			{
				distanceBetweenImages_EncoderPulses = 1;
			}
			this.CurrentDistanceBetweenImages_EncoderPulses = (ushort)distanceBetweenImages_EncoderPulses;
		}

		/// <summary>
		/// Applies the same inverse conversion as the spacing getter to the stored trigger offset.
		/// </summary>
		private double GetCurrentTriggerOffset_mm(double aEncoderResolution_mm)
		{
			int triggerOffset_FullEncoderPulses = (this.m_ImageAcquisitionSettings.TraversingCamera_IsHardwareFullResolutionMode ? (this.CurrentTriggerOffset_EncoderPulses + 2) : (this.CurrentTriggerOffset_EncoderPulses + 2 << 1));
			return aEncoderResolution_mm * triggerOffset_FullEncoderPulses;
		}

		/// <summary>
		/// True only when stabilization uses both the hardware signal and the sensor.
		/// </summary>
		public bool UseHardwareTriggerForStabilization
		{
			get
			{
				return this.m_EagleViewSettings.Stabilization.UseHardwareSignal && this.m_EagleViewSettings.Stabilization.UseSensor;
			}
		}

		/// <summary>
		/// Reaches the hardware only with the next SendSpecialModes call.
		/// </summary>
		public bool LocateLedsInCalibrationMode;

		/// <summary>
		/// Starts true and is forced back to true by SendDistanceBetweenImages_FullEncoderPulses.
		/// </summary>
		public bool LocateLedsLive { get; private set; } = true;

		public ushort CurrentDistanceBetweenImages_EncoderPulses { get; private set; }

		public ushort CurrentTriggerOffset_EncoderPulses { get; private set; }

		/// <summary>
		/// Static and shared by all instances. RequestControllerVersion sets it to either the read
		/// result or a timeout error.
		/// </summary>
		public static ControllerInfos ControllerInfos { get; private set; }

		/// <summary>
		/// Empty while no version is stored or the stored one is not Ready.
		/// </summary>
		public string ControllerInfoText
		{
			get
			{
				if (ControllerInfos == null || !ControllerInfos.Ready)
				{
					return string.Empty;
				}
				return ControllerInfos.ShortOverview;
			}
		}

		private DateTime lastSendTriggerOffset = DateTime.Now;

		/// <summary>
		/// These are looked up when the instance is created, before the constructor body runs. An
		/// entry of another type yields null through as.
		/// </summary>
		private IIOControlService m_IOControlService = ServiceExtensions.Services[ServiceType.IOControl] as IIOControlService;

		private IEagleViewCameraImage m_EagleViewSettings = ServiceExtensions.Settings[SettingsType.EagleViewCameraImage] as IEagleViewCameraImage;

		private IIlluminationSettings m_StrobeIlluminationSettings = ServiceExtensions.Settings[SettingsType.StrobeIllumination] as IIlluminationSettings;

		private IHardwareSettings m_HardwareSettings = ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;

		private IIlluminationSettings m_EagleViewIlluminationSettings = ServiceExtensions.Settings[SettingsType.EagleViewIllumination] as IIlluminationSettings;

		private TubeContracts.Configuration.IImageAcquisitionSettings m_ImageAcquisitionSettings = ServiceExtensions.Settings[SettingsType.ImageAcquisition] as TubeContracts.Configuration.IImageAcquisitionSettings;

		private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

		private const int TriggerOffsetMinPulsesFromMax = 2;

		private II2CWriter m_Master;

		private II2CWriter m_Sockets;

		private II2CWriter m_Traversing;

		private ITraversingCameraCommunication m_TraversingComms;

		private InqEye m_TraversingCamera;

		private InqEye m_MasterCamera;

		private bool m_Vision;
	}
}
