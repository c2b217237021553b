/*
 * Fake builds an interface proxy with Castle DynamicProxy and handles every call itself. It logs
 * the arguments of each call, keeps event handlers so a test can raise them, stores setter values
 * as later getter answers, and otherwise returns a registered callback result, a fixed answer or a
 * default value. Rig uses these fakes to register the services and settings that
 * VDPDatabaseService looks up, together with a roll ticket rooted in a temporary folder. The
 * folder is also registered as the replacement for "data", which zone database paths use as
 * "%data%". Helpers on Rig add CSV-backed barcode zones, build VDP results, and raise
 * repeat-inspected and production-state events on the fakes. Rig.Run executes a test body on a
 * fresh thread and rethrows its failure on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using AuxiliaryFunctions;
using Castle.DynamicProxy;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Enums.QLink;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.Features.OCR;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeContracts.QLink.Production;
using TubeSystem.Objects.Storage;

namespace JalbeNix.VDPDatabase.Tests
{
    /// <summary>
    /// Stand-in for an interface: answers what it was told, keeps what is set, defaults otherwise,
    /// keeps added event handlers so a test can raise them, and records calls.
    /// </summary>
    public class Fake : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        /// <summary>
        /// Answers are keyed by accessor name, so every fake reports Initialized as true unless a
        /// test overrides it.
        /// </summary>
        private readonly Dictionary<string, object> m_Answers = new Dictionary<string, object> { ["get_Initialized"] = true };
        /// <summary>
        /// Callbacks are keyed by method name and win over fixed answers. Overloads share a single
        /// entry.
        /// </summary>
        private readonly Dictionary<string, Func<object[], object>> m_Calls = new Dictionary<string, Func<object[], object>>();
        /// <summary>
        /// This holds the combined delegate of every handler currently added, per event name.
        /// </summary>
        private readonly Dictionary<string, Delegate> m_Handlers = new Dictionary<string, Delegate>();

        public object Proxy { get; private set; }
        /// <summary>
        /// A method that was never called yields a new empty list that is not stored.
        /// </summary>
        public List<object[]> Calls(string method) => m_Log.TryGetValue(method, out var l) ? l : new List<object[]>();
        private readonly Dictionary<string, List<object[]>> m_Log = new Dictionary<string, List<object[]>>();

        public static Fake Service(ServiceType type, Type contract)
        {
            // The proxy also implements IInitializableService unless the contract already does. It
            // answers its ServiceType and is registered before it is returned.
            var fake = Of(contract, typeof(IInitializableService)).Answer("ServiceType", type);
            ((IService)fake.Proxy).Register();
            return fake;
        }

        public static Fake Settings(SettingsType type, Type contract)
        {
            var fake = Of(contract, typeof(ISettings)).Answer("Types", new[] { type });
            ((ISettings)fake.Proxy).Register();
            return fake;
        }

        public static Fake Of(Type main, Type more = null)
        {
            var fake = new Fake();
            // An extra interface is added only when the main type does not already include it;
            // passing it twice would be rejected.
            var extra = more == null || more.IsAssignableFrom(main) ? new Type[0] : new[] { more };
            fake.Proxy = s_Generator.CreateInterfaceProxyWithoutTarget(main, extra, fake);
            return fake;
        }

        public static T Of<T>(params (string, object)[] answers)
        {
            var fake = Of(typeof(T));
            // Answers are named by property, without the "get_" prefix.
            foreach (var (property, value) in answers) fake.Answer(property, value);
            return (T)fake.Proxy;
        }

        public Fake Answer(string property, object value)
        {
            // Because of the prefix, an answer serves only the property getter of that name.
            m_Answers["get_" + property] = value;
            return this;
        }

        public Fake On(string method, Func<object[], object> call)
        {
            m_Calls[method] = call;
            return this;
        }

        /// <summary>
        /// This throws if no handler was ever added for the event, because the dictionary lookup
        /// fails.
        /// </summary>
        public void Raise(string evt, params object[] args) => m_Handlers[evt].DynamicInvoke(args);

        /// <summary>
        /// The order matters: every call is logged first, including accessors, then event, setter,
        /// callback and answer handling are tried in that order. A call left unmatched returns the
        /// default of a value type, or null for a reference type.
        /// </summary>
        public void Intercept(IInvocation invocation)
        {
            string name = invocation.Method.Name;
            if (!m_Log.ContainsKey(name)) m_Log[name] = new List<object[]>();
            m_Log[name].Add(invocation.Arguments);
            if (name.StartsWith("add_") || name.StartsWith("remove_"))
            {
                // For example, "add_RepeatInspected" maps to "RepeatInspected", the same key Raise
                // uses.
                string evt = name.Substring(name.IndexOf('_') + 1);
                m_Handlers.TryGetValue(evt, out var current);
                m_Handlers[evt] = name.StartsWith("add_")
                    ? Delegate.Combine(current, (Delegate)invocation.Arguments[0])
                    : Delegate.Remove(current, (Delegate)invocation.Arguments[0]);
            }
            else if (name.StartsWith("set_")) m_Answers["get_" + name.Substring(4)] = invocation.Arguments[0];
            else if (m_Calls.TryGetValue(name, out var call)) invocation.ReturnValue = call(invocation.Arguments);
            else if (m_Answers.TryGetValue(name, out var value)) invocation.ReturnValue = value;
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }
    }

    /// <summary>As the program's ReplacementService: the string replacer registered as a service.</summary>
    public class TestReplacer : EnvironmentStringReplacer, IService
    {
        public TestReplacer() : base(false) => this.Register();
        public ServiceType ServiceType => ServiceType.Replacement;
    }

    /// <summary>
    /// The services VDPDatabaseService looks up, a roll ticket in a temporary folder, and barcode
    /// zones whose connections point at CSV files there. Registry and settings are per thread
    /// under tests, so each test body runs on its own thread.
    /// </summary>
    public class Rig
    {
        /// <summary>
        /// The GUID gives every rig its own folder, deleted by Run when the body ends.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "VDPDatabaseTests", Guid.NewGuid().ToString("N"));
        public Fake Storage, Status, QLink, Inspection, Queue, Barcodes;
        public List<IBarcodeZoneData> Zones = new List<IBarcodeZoneData>();
        public IRollTicket Ticket;
        public VDPDatabaseService Service;

        /// <summary>
        /// The service registry and settings are per thread, so a fresh thread gives each test a
        /// clean set. The failure is rethrown with its original stack trace, and the folder is
        /// deleted whether or not the body failed.
        /// </summary>
        public static void Run(Action<Rig> body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                var rig = new Rig();
                try { body(rig); }
                catch (Exception e) { error = e; }
                finally { Directory.Delete(rig.Dir, true); }
            });
            thread.Start();
            thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public Rig()
        {
            Directory.CreateDirectory(Dir);
            // AbsoluteDirectory points at Dir/roll, the folder where RollFile expects the CSV
            // files.
            Ticket = Fake.Of<IRollTicket>(("AbsoluteDirectory", Path.Combine(Dir, "roll")), ("ArticleID", "Art"), ("RollID", "R7"),
                ("RollUniqueID", "u7"), ("RollNumber", 7), ("IsProductionRoll", true));
            Storage = Fake.Service(ServiceType.Storage, typeof(IStorageService)).Answer("ConfigPreinitialized", true)
                .Answer("RollStorage", RollStorage(Ticket));
            Status = Fake.Service(ServiceType.StatusMessage, typeof(IStatusMessageService));
            QLink = Fake.Service(ServiceType.QLinkProduction, typeof(IQLinkProductionService));
            Inspection = Fake.Service(ServiceType.Inspection, typeof(IInspectionService));
            Queue = Fake.Service(ServiceType.AsyncEventQueue, typeof(IAsyncEventQueueService))
                .On("Enqueue", a => { ((Action)a[0])(); return true; });
            new TestReplacer().RegisterReplacement("data", Dir);
            // The answer holds the same Zones list object, so zones added later through Zone are
            // visible to the service.
            Barcodes = Fake.Settings(SettingsType.BarcodeZones, typeof(IBarcodeZoneSettings)).Answer("Zones", Zones);
            // Number recognition zones are answered with an empty list rather than the default
            // null.
            Fake.Settings(SettingsType.NumberRecognitionZones, typeof(INumberRecognitionZoneSettings))
                .Answer("Zones", new List<INumberRecognitionZoneData>());
        }

        public static IStorage RollStorage(IRollTicket ticket) => Fake.Of<IStorage>(("Info", new RollStorageEventArgs(ticket)));

        /// <summary>A barcode zone checked against a database whose file holds the given lines.</summary>
        public DatabaseConnection Zone(string alias, string file, string csv, VariableDataEvaluationLogic logic = VariableDataEvaluationLogic.Database)
        {
            // With csv set to null no file is written, so the connection names a file that does
            // not exist.
            if (csv != null) File.WriteAllText(Path.Combine(Dir, file), csv);
            // Rows are split on ";" and the "Code" column is read.
            var connection = new DatabaseConnection { DatabaseAlias = alias, DatabaseFile = "%data%/" + file, Delimiter = ";", DataColumn = "Code" };
            Zones.Add(Fake.Of<IBarcodeZoneData>(("EvaluationLogic", logic), ("DatabaseConnection", connection)));
            return connection;
        }

        public VDPDatabaseService Start()
        {
            Service = new VDPDatabaseService();
            Service.Initialize();
            return Service;
        }

        /// <summary>
        /// Without an explicit ticket, the result belongs to the rig's own roll.
        /// </summary>
        public IVDPResult Result(int repeat, int zone, ZoneTypes type, string data, IRollTicketInfo ticket = null) =>
            Fake.Of<IVDPResult>(("Repeat", repeat), ("ID", zone), ("ZoneType", type), ("Data", data), ("RollTicket", ticket ?? Ticket));

        /// <summary>An inspected repeat of the rig's roll whose defects lie on lanes 0 and 2.</summary>
        public void RaiseRepeatInspected(int repeat)
        {
            var settings = Fake.Of<IRepeatSettings>(("RollTicket", Ticket));
            var registered = Fake.Of<IRegisteredRepeat>(("RepeatSettings", settings), ("RepeatIndex", repeat));
            var matrix = Fake.Of(typeof(ILaneImageDefectMatrix));
            // Every matrix property whose type has a static Empty field answers Empty instead of
            // null. Only Barcode and DefectTypes are then set.
            foreach (var p in typeof(ILaneImageDefectMatrix).GetProperties())
            {
                var empty = p.PropertyType.GetField("Empty");
                if (empty != null) matrix.Answer(p.Name, empty.GetValue(null));
            }
            var barcode = new FlagedMasks<BarcodeDetectionErrorId>();
            // Error id 1 gets a mask covering lanes 0 and 2.
            barcode[(BarcodeDetectionErrorId)1] = new DefectMask(new LaneImageMask(LaneType.Get(0) | LaneType.Get(2)));
            matrix.Answer("Barcode", barcode).Answer("DefectTypes", InspectionDefectType.BarcodeDefect);
            var result = Fake.Of<IInspectionResult>(("DefectMatrix", matrix.Proxy));
            Inspection.Raise("RepeatInspected", registered, result);
        }

        public void RaiseState(ProductionStateID id, IRollTicketInfo previous) =>
            QLink.Raise("StateChanged", Fake.Of<IProductionState>(("Id", id)), previous);

        /// <summary>
        /// For example, RollFile("x") gives Dir/roll/lot_R7_Lot_x.csv, with R7 taken from the
        /// ticket's RollID.
        /// </summary>
        public string RollFile(string suffix) => Path.Combine(Dir, "roll", "lot_R7_Lot_" + suffix + ".csv");
    }
}
