/*
 * Drives a digital-input interrupt controller from the pin configurations in Settings. Initialize
 * resolves the required services and throws if any is missing. It then creates the controller,
 * resizes the pin list to the device's interrupt channel count and, when enabled, programs each
 * channel and starts snapping. Finally it subscribes to changes of the settings, the pin
 * collection and each pin; those handlers keep the hardware in step by stopping the snap,
 * reprogramming channels and starting it again. Uninitialize disables every channel, stops
 * snapping and disposes the controller.
 */
using Automation.BDaq;
using NLog;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows.Threading;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeRecorder;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.DigitalIO
{
    public static partial class DigitalIO
    {
        public static void Initialize()
        {
            // The guard is keyed on the controller field, which is null again after a device setup
            // that failed under a debugger, so a later call then runs the whole body again.
            if (s_DigitalIOControl == null)
            {
                CustomXmlDeserializer.AddTypeMapping<PinConfig>(typeof(IPinConfig));
                // Each required service is fetched from the registry and cast; a missing or
                // wrongly typed entry stops initialization with an exception before any device is
                // created.
                s_DefectFileService = Services[ServiceType.DefectFile] as DefectFileService;
                if (s_DefectFileService == null)
                    throw new Exception("DefectFileService not found!");

                s_InspectionService = Services[ServiceType.Inspection] as IInspectionService;
                if (s_InspectionService == null)
                    throw new Exception("InspectionService not found!");

                s_CameraInfoService = Services[ServiceType.CameraInfo] as ICameraInfoService;
                if (s_CameraInfoService == null)
                    throw new Exception("CameraInfoService not found!");

                s_SignalQueueSettings = ServiceExtensions.Settings[SettingsType.SignalQueue] as ISignalQueueSettings;
                if (s_SignalQueueSettings == null)
                    throw new Exception("SignalQueueSettings not found!");

                s_DefectQueueService = Services[ServiceType.DefectQueue] as IDefectQueueService;
                if (s_DefectQueueService == null)
                    throw new Exception("DefectQueueService not found!");

                s_ApplicationService = Services[ServiceType.Application] as TubeContracts.Infrastructure.IApplicationService;
                if (s_ApplicationService == null)
                    throw new Exception("ApplicationService not found!");

                s_QLinkConnectService = Services[ServiceType.QLinkConnect] as IQLinkConnectService;
                if (s_QLinkConnectService == null)
                    throw new Exception("QLinkConnectService not found!");

                // Settings.Register runs only when the registry's settings entry is an
                // ISettingsService.
                if (Services[ServiceType.Settings] is ISettingsService)
                    Settings.Register();

                s_DigitalIOControl = new InstantDiCtrl();
                // The handler is attached before SnapStart below, so interrupts from the very
                // first snap reach OnInterrupt.
                s_DigitalIOControl.Interrupt += OnInterrupt;
                try
                {
                    // Any failure from here on, including a device without interrupt channels,
                    // ends in the catch below.
                    s_DigitalIOControl.SelectedDevice = new DeviceInformation(Settings.DeviceIndex);
                    var channels = s_DigitalIOControl.DiintChannels;
                    if (channels == null)
                        throw new Exception("The device doesn't support DI channel interrupt!");

                    // The pin list is made to match the device's channel count: with 4 channels
                    // and 2 stored pins, pins 2 and 3 are added; with 4 channels and 6 pins,
                    // indexes 5 then 4 are removed from the end; with equal counts neither loop
                    // runs.
                    if (channels.Length > Settings.PinConfigs.Count)
                        for (int channel = Settings.PinConfigs.Count; channel < channels.Length; channel++)
                            Settings.PinConfigs.Add(new PinConfig(channel));
                    else
                        for (int channel = Settings.PinConfigs.Count - 1; channel >= channels.Length; --channel)
                            Settings.PinConfigs.RemoveAt(channel);

                    // Channels are programmed before snapping starts so the device begins with
                    // each pin's edge and enable state.
                    if (Settings.Enabled)
                    {
                        ConfigChannels();
                        // Unlike the SnapStart wrapper, a failure here throws and therefore lands
                        // in the catch.
                        var errorCode = s_DigitalIOControl.SnapStart();
                        if (BioFailed(errorCode))
                            throw new Exception($"Couldn't start listening for Digital Input interrupts! {errorCode}");
                    }
                }
                catch
                {
                    // A failed setup disposes and clears the controller; the exception propagates
                    // only without a debugger, so under a debugger execution continues with
                    // in-memory pins only.
                    s_DigitalIOControl.Dispose();
                    s_DigitalIOControl = null;

                    if (!System.Diagnostics.Debugger.IsAttached)
                        throw;
                }

                var fakeInputSignalCommand = new FakeInputSignalCommand();

                // No device available just use memory pin config
                if (s_DigitalIOControl == null)
                    for (int channel = Settings.PinConfigs.Count; channel < 8; channel++)
                        Settings.PinConfigs.Add(new PinConfig(channel));
               
                // Every pin present now, including ones just added, gets the property handler;
                // pins added later are wired by the collection handler.
                foreach (var config in Settings.PinConfigs)
                    if (config is INotifyPropertyChanged pc)
                        pc.PropertyChanged += PinConfigChanged;

                Settings.PinConfigs.CollectionChanged += PinConfigs_CollectionChanged;
                Settings.PropertyChanged += OnSettingsChanged;
            }
        }

        private static void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the Enabled flag matters: switching it on reprograms all channels and starts
            // snapping, switching it off only stops snapping and leaves channel settings as they
            // are.
            if (e.PropertyName == nameof(Settings.Enabled))
            {
                if (Settings.Enabled)
                {
                    ConfigChannels();
                    SnapStart();
                }
                else
                {
                    SnapStop();
                }
            }
        }

        private static void PinConfigs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed pins are unhooked so they no longer reach the hardware.
            if (e.OldItems != null)
                foreach (var oldConfig in e.OldItems)
                    if (oldConfig != null && oldConfig is INotifyPropertyChanged pc)
                        pc.PropertyChanged -= PinConfigChanged;

            if (e.NewItems != null)
                foreach (var newConfig in e.NewItems)
                    if (newConfig != null && newConfig is INotifyPropertyChanged pc)
                    {
                        // Removing before adding ensures a pin that is already wired is never
                        // subscribed twice.
                        pc.PropertyChanged -= PinConfigChanged;
                        pc.PropertyChanged += PinConfigChanged;
                    }
            // Any add, remove or replace while enabled stops snapping, reprograms every pin and
            // restarts.
            if (Settings.Enabled)
            {
                SnapStop();
                ConfigChannels();
                SnapStart();
            }
        }

        private static void SnapStart()
        {
            if (s_DigitalIOControl != null)
            {
                // Both wrappers do nothing without a controller and only log a failed error code
                // instead of throwing.
                var error = s_DigitalIOControl.SnapStart();
                if (BioFailed(error))
                    log.Error("Couldn't start snapping: {0}", error);
            }
        }

        private static void SnapStop()
        {
            if (s_DigitalIOControl != null)
            {
                var error = s_DigitalIOControl.SnapStop();
                if (BioFailed(error))
                    log.Warn("Unexpected error when stopping snap: {0}", error);
            }
        }

        private static void PinConfigChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Enabled and Trigger reach the hardware; function, channel or debounce changes
            // cause no reprogramming, and snapping is paused around the single-channel update.
            switch (e.PropertyName)
            {
                case nameof(IPinConfig.Enabled):
                case nameof(IPinConfig.Trigger):
                    if (Settings.Enabled)
                    {
                        SnapStop();
                        ConfigChannel(sender as PinConfig);
                        SnapStart();
                    }
                    break;
            }
        }

        private static void ConfigChannels()
        {
            int count = Settings.PinConfigs.Count;
            for (int i = 0; i < count; i++)
                ConfigChannel(Settings.PinConfigs[i]);
        }

        private static void ConfigChannel(IPinConfig config)
        {
            if (s_DigitalIOControl != null)
            {
                // config.Channel indexes the device's interrupt channel array directly, so it must
                // be below the device channel count that Initialize sized the pin list to.
                var channel = s_DigitalIOControl.DiintChannels[config.Channel];
                channel.TrigEdge = TriggersToActiveSignal(config.Trigger);
                channel.Enabled = config.Enabled;
            }
        }

        /// <summary>
        /// Dispatcher.CurrentDispatcher returns, or creates, the dispatcher of whichever thread
        /// first initializes this type.
        /// </summary>
        private static readonly Dispatcher s_Dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// FallingEdge and BothEdges map to their device counterparts; any other trigger value,
        /// RisingEdge included, becomes a rising edge.
        /// </summary>
        private static ActiveSignal TriggersToActiveSignal(Triggers trigger) =>
            trigger == Triggers.FallingEdge ? ActiveSignal.FallingEdge :
            trigger == Triggers.BothEdges ? ActiveSignal.BothEdge :
            ActiveSignal.RisingEdge;

        public static void Uninitialize()
        {
            if (s_DigitalIOControl != null)
            {
                // Channels are disabled before the snap stops; errors are only logged, and
                // clearing the field lets the guard in Initialize pass again.
                foreach (var interruptChannel in s_DigitalIOControl.DiintChannels)
                    interruptChannel.Enabled = false;

                ErrorCode ret = s_DigitalIOControl.SnapStop();
                if (BioFailed(ret))
                    log.Warn( "Error stopping DigitalIOControl: {0}", ret);

                s_DigitalIOControl.Dispose();
                s_DigitalIOControl = null;
            }
        }

        private static bool BioFailed(ErrorCode err)
        {
            // Failure is a code ordered from ErrorHandleNotValid up to but not including Success;
            // Success or anything above it counts as success, and codes below ErrorHandleNotValid
            // are not reported as failures.
            return err < ErrorCode.Success && err >= ErrorCode.ErrorHandleNotValid;
        }

        /// <summary>
        /// Null whenever no device is active; SnapStart, SnapStop, ConfigChannel and Uninitialize
        /// check it first.
        /// </summary>
        private static InstantDiCtrl s_DigitalIOControl;
        private static ICameraInfoService s_CameraInfoService;
        private static ISignalQueueSettings s_SignalQueueSettings;
        private static IDefectQueueService s_DefectQueueService;
        private static IInspectionService s_InspectionService;
        private static TubeContracts.Infrastructure.IApplicationService s_ApplicationService;
        private static IQLinkConnectService s_QLinkConnectService;
        private static DefectFileService s_DefectFileService;

        /// <summary>
        /// Initialize subscribes to this instance and its pin collection, so assigning a new object
        /// afterwards leaves the handlers on the old one.
        /// </summary>
        public static DigitalIOSettings Settings = new DigitalIOSettings();
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }
}
