using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Brilato.Licensing;
using Castle.DynamicProxy;
using JalbeNix.Controller.Contracts;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.Processing;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using Xunit;

// The registry and settings service are per thread under tests; the machine runs one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalbeNix.Signaling.Tests
{
    /// <summary>
    /// Stand-in for an interface: answers what it was told (converted to the member's type),
    /// defaults otherwise, and keeps the event handlers added to it so a test can raise them.
    /// </summary>
    public class Fake : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        private readonly Dictionary<string, Func<object[], object>> m_Answers = new Dictionary<string, Func<object[], object>>();
        private readonly Dictionary<string, Delegate> m_Handlers = new Dictionary<string, Delegate>();

        public object Proxy { get; private set; }
        public List<string> Calls { get; } = new List<string>();

        public static Fake Of(Type main, params Type[] more) => Of(new Fake(), main, more);

        public static Fake Of(Fake fake, Type main, params Type[] more)
        {
            fake.Proxy = s_Generator.CreateInterfaceProxyWithoutTarget(main, more.Where(t => !t.IsAssignableFrom(main)).ToArray(), fake);
            return fake;
        }

        /// <summary>An initialized service of the given type, registered in this thread's registry.</summary>
        public static Fake Service(ServiceType type, Type main, Fake fake = null)
        {
            fake = Of(fake ?? new Fake(), main, typeof(IInitializableService)).Answer("ServiceType", type).Answer("Initialized", true);
            ((IService)fake.Proxy).Register();
            return fake;
        }

        /// <summary>A settings object of the given type, registered in this thread's settings service.</summary>
        public static Fake Setting(SettingsType type, Type main)
        {
            var fake = Of(main, typeof(ISettings)).Answer("Types", new[] { type });
            ((ISettings)fake.Proxy).Register();
            return fake;
        }

        public Fake Answer(string property, object value) => On("get_" + property, _ => value);

        public Fake On(string method, Func<object[], object> answer)
        {
            m_Answers[method] = answer;
            return this;
        }

        public void Raise(string evt, params object[] args) => m_Handlers[evt].DynamicInvoke(args);

        public virtual void Intercept(IInvocation invocation)
        {
            string name = invocation.Method.Name;
            Type type = invocation.Method.ReturnType;
            if (name.StartsWith("add_") || name.StartsWith("remove_"))
            {
                string evt = name.Substring(name.IndexOf('_') + 1);
                m_Handlers.TryGetValue(evt, out var current);
                m_Handlers[evt] = name.StartsWith("add_")
                    ? Delegate.Combine(current, (Delegate)invocation.Arguments[0])
                    : Delegate.Remove(current, (Delegate)invocation.Arguments[0]);
                return;
            }
            Calls.Add(name);
            if (m_Answers.TryGetValue(name, out var answer))
            {
                object value = answer(invocation.Arguments);
                invocation.ReturnValue = value is IConvertible && type.IsPrimitive ? Convert.ChangeType(value, type) : value;
            }
            else if (type.IsValueType && type != typeof(void))
            {
                invocation.ReturnValue = Activator.CreateInstance(type);
            }
        }
    }

    /// <summary>
    /// Stand-in for the IO controller board: keeps the output pins the signaling sets and resets.
    /// </summary>
    public class Board : Fake
    {
        private readonly object m_Lock = new object();
        private IOPins m_Outputs;

        public IOPins Outputs { get { lock (m_Lock) return m_Outputs; } }

        public override void Intercept(IInvocation invocation)
        {
            var a = invocation.Arguments;
            lock (m_Lock)
            {
                switch (invocation.Method.Name)
                {
                    case "SetIO":
                        bool high = a.Length == 2 || (bool)a[1];
                        m_Outputs = high ? m_Outputs | (IOPins)a[0] : m_Outputs & ~(IOPins)a[0];
                        return;
                    case "ResetIO":
                        m_Outputs &= ~(IOPins)a[0];
                        return;
                }
            }
            base.Intercept(invocation);
        }
    }

    /// <summary>
    /// The services around the signaling, as stand-ins, and the signaling services started as the
    /// program starts them. Geometry: one repeat is 100 lines and 100 mm, the camera stripe is
    /// half a repeat, camera to defect output 5 repeats, camera to target 10 repeats, signal
    /// duration 2 repeats, alarm 500 ms; at the speed of 1 m/s slow-down takes 5 repeats and final stop 2.
    /// </summary>
    public class Machine
    {
        public Fake Camera, Inspection, Licence, IOSettings, Placement, BrakingCurve, StatusMessage, Lanes, Waste, Rewinder;
        public Board Board;
        public ISignalQueue Queue;
        public SignalOutputContext Output;
        public ISignalConfigurator Configurator;
        public readonly List<string> Started = new List<string>(), Reached = new List<string>();

        /// <summary>Runs the body on its own thread, which gets its own registry.</summary>
        public static void Run(Action<Machine> body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { body(new Machine()); }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        private Machine()
        {
            ServiceExtensions.NoStorageSystem = true;
            Camera = Fake.Service(ServiceType.CameraInfo, typeof(ICameraInfoService))
                .Answer("MaxSignalLine", 1000000).Answer("MaxCameraRepeat", 10000).Answer("CurrentSpeed", 1.0);
            Inspection = Fake.Service(ServiceType.Inspection, typeof(IInspectionService)).Answer("RepeatLines", 100);
            Licence = Fake.Service(ServiceType.License, typeof(ILicenseService)).On("IsLicenseFeatureEnabled", _ => true);
            Board = new Board();
            Fake.Service(ServiceType.IOControl, typeof(IIOControlService), Board);
            StatusMessage = Fake.Service(ServiceType.StatusMessage, typeof(IStatusMessageService));
            Waste = Fake.Service(ServiceType.WasteRemovalDetection, typeof(IWasteRemovalDetection));
            Lanes = Fake.Service(ServiceType.SnapshotLane, typeof(ISnapshotLaneService));
            Fake.Service(ServiceType.RollCounter, typeof(IRollCounterReadService));
            Fake.Service(ServiceType.Lane, typeof(ILaneService));

            Placement = Fake.Setting(SettingsType.Placement, typeof(IPlacementSettings))
                .Answer("RepeatHeight", 100).Answer("CameraToDefect", 500).Answer("CameraToTarget", 1000)
                .Answer("SignalDurationLines", 200).Answer("AlarmSignalDuration_ms", 500)
                .Answer("MaxSpeed_mpmin", 120).Answer("DecelTime_s", 2)
                .Answer("SlowDownSpeed_mpmin", 60).Answer("SlowDownDistance_mm", 200)
                .Answer("ClearSlowDownOnRisingFinalStop", true).Answer("PharmaForwardReverseRepeats", 2)
                .Answer("PharmaSlowDownAtFirstDefect", true).Answer("NewStopSignalOnlyAfterMachineStopDistanceLimit_mm", 10000);
            Fake.Setting(SettingsType.Roll, typeof(IRollSettings)).Answer("ImagesPerLane", 1);
            Fake.Setting(SettingsType.ScanModeInspection, typeof(IScanModeInspectionSetting)).Answer("CameraStripeHeight_lines", 50);
            Rewinder = Fake.Setting(SettingsType.QLinkRewinder, typeof(IQLinkRewinderSettings));
            Fake.Setting(SettingsType.Inspection, typeof(IInspectionSettings));
            BrakingCurve = Fake.Setting(SettingsType.BrakingCurve, typeof(IBrakingCurveSettings));
            IOSettings = Fake.Setting(SettingsType.IOControl, typeof(IIOControlSettings))
                .Answer("OutputSignalsEnabled", true).Answer("EnabledSignals", SignalTypes.Inspection);

            // The program registers the signaling once per process; under tests every thread has
            // its own registry, so the guard is cleared for each machine.
            typeof(Initializer).GetField("s_registered", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Initializer.RegisterServices();
            SettingsService.Register();
            Assert.True(ServiceExtensions.Services.Initialize());

            Queue = (ISignalQueue)ServiceExtensions.Services[ServiceType.SignalQueue];
            Output = (SignalOutputContext)ServiceExtensions.Services[ServiceType.SignalOutput];
            Configurator = (ISignalConfigurator)ServiceExtensions.Services[ServiceType.SignalConfigurator];
            Output.SignalStarted += (s, pin) => Started.Add($"{s.StopPosition}:{pin}");
            Output.SignalReached += s => Reached.Add(s.StopPosition.ToString());
        }

        /// <summary>Sets the IO control settings and lets the configurator register the strategies.</summary>
        public Machine Configure(params (string setting, object value)[] settings)
        {
            foreach (var (setting, value) in settings) IOSettings.Answer(setting, value);
            Configurator.ReconfigureOutputs();
            return this;
        }

        public ISignal Add(int repeat, SignalTypes types = SignalTypes.Inspection)
        {
            var signal = Queue.CreateSignal(repeat, 1, types);
            Queue.Add(signal);
            return signal;
        }

        /// <summary>The camera acquires a stripe ending at the given repeat.</summary>
        public void Line(double repeat) => Camera.Raise("AcquiredLine", Stripe(repeat));

        public static CameraStripeInfo Stripe(double repeat) => new CameraStripeInfo { SignalLine = (long)Math.Round(repeat * 100) };

        /// <summary>
        /// Feeds the camera positions one after the other and gives, per pin, its level after each
        /// line ('1' set, '0' reset).
        /// </summary>
        public Dictionary<IOPins, string> Travel(params double[] repeats)
        {
            var pins = new[] { IOPins.Out1, IOPins.Out3, IOPins.Out4 };
            var levels = pins.ToDictionary(p => p, p => new StringBuilder());
            foreach (var r in repeats)
            {
                Line(r);
                foreach (var p in pins) levels[p].Append((Board.Outputs & p) != 0 ? '1' : '0');
            }
            return levels.ToDictionary(x => x.Key, x => x.Value.ToString());
        }

        public static double[] Steps(double from, double to)
        {
            var list = new List<double>();
            double step = from <= to ? 0.5 : -0.5;
            for (double r = from; step > 0 ? r <= to : r >= to; r += step) list.Add(r);
            return list.ToArray();
        }
    }
}
