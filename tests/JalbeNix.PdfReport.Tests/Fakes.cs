/*
 * Test helpers for PdfReport. Fake builds Castle DynamicProxy interface proxies that answer
 * members by name and keep event handlers, and SyntheticRoll sets one up as a roll counter over a
 * described roll. XmlStorage reads and writes settings files through the XML serializer, and
 * Isolated runs a test body on its own thread with that thread's registry shared. Service and
 * settings fakes register themselves when created, so they go into the registry of the thread that
 * creates them, such as the body passed to Isolated.Run. SyntheticRoll's total image count reads
 * the lane count from the Lane service registered when it is asked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Castle.DynamicProxy;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection.RollCounter;
using TubeContracts.IO;

namespace JalbeNix.PdfReport.Tests
{
    /// <summary>
    /// Stand-in for an interface: answers properties and methods by name (Initialized is true),
    /// defaults otherwise, and keeps the event handlers added to it.
    /// </summary>
    public class Fake : IInterceptor
    {
        /// <summary>
        /// One generator for every fake lets Castle reuse the proxy types it has already built.
        /// </summary>
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        /// <summary>
        /// Keys are accessor or method names, e.g. "get_Initialized". Every fake answers
        /// Initialized with true, so it reports itself ready.
        /// </summary>
        private readonly Dictionary<string, Func<object[], object>> m_Answers = new Dictionary<string, Func<object[], object>> { ["get_Initialized"] = a => true };
        /// <summary>
        /// For each event name, the combined delegate of all handlers added so far.
        /// </summary>
        private readonly Dictionary<string, Delegate> m_Handlers = new Dictionary<string, Delegate>();

        public object Proxy { get; private set; }

        public static Fake Service(ServiceType type, Type contract)
        {
            // The contract gets IInitializableService as an extra interface, and ServiceType is
            // answered, so the proxy can be registered as that service.
            var fake = Of(contract, typeof(IInitializableService)).Answer("ServiceType", type);
            ((IService)fake.Proxy).Register();
            return fake;
        }

        public static Fake Settings(SettingsType type, Type contract)
        {
            // Types answers with just the given settings type before the proxy registers as
            // settings.
            var fake = Of(contract, typeof(ISettings)).Answer("Types", new[] { type });
            ((ISettings)fake.Proxy).Register();
            return fake;
        }

        public static Fake Of(Type main, Type more)
        {
            var fake = new Fake();
            // An extra interface the main one already inherits is left out, so it is not listed
            // twice.
            fake.Proxy = s_Generator.CreateInterfaceProxyWithoutTarget(main, more.IsAssignableFrom(main) ? new Type[0] : new[] { more }, fake);
            return fake;
        }

        /// <summary>
        /// Properties are matched by getter name; Answer("RollNumber", 5) answers calls to
        /// get_RollNumber with 5.
        /// </summary>
        public Fake Answer(string property, object value) => When("get_" + property, a => value);

        /// <summary>
        /// A later answer for the same name replaces the earlier one. Returning this lets calls
        /// chain.
        /// </summary>
        public Fake When(string method, Func<object[], object> answer)
        {
            m_Answers[method] = answer;
            return this;
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException if no handler was ever added for evt. After
        /// every handler is removed, the entry holds null and nothing is invoked.
        /// </summary>
        public void Raise(string evt, params object[] args) => m_Handlers[evt]?.DynamicInvoke(args);

        public void Intercept(IInvocation invocation)
        {
            string name = invocation.Method.Name;
            // Event accessors are checked before answers, so adding or removing a handler only
            // updates m_Handlers. An unanswered value-type call gets its default (0 for int), and
            // an unanswered reference type stays null.
            if (name.StartsWith("add_") || name.StartsWith("remove_"))
            {
                // "add_Changed" and "remove_Changed" both give "Changed".
                string evt = name.Substring(name.IndexOf('_') + 1);
                // current stays null for a first handler; Delegate.Combine with null returns the
                // added handler itself.
                m_Handlers.TryGetValue(evt, out var current);
                m_Handlers[evt] = name.StartsWith("add_")
                    ? Delegate.Combine(current, (Delegate)invocation.Arguments[0])
                    : Delegate.Remove(current, (Delegate)invocation.Arguments[0]);
            }
            else if (m_Answers.TryGetValue(name, out var answer)) invocation.ReturnValue = answer(invocation.Arguments);
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }
    }

    /// <summary>
    /// A roll counter over a synthetic roll: one label per lane and repeat, every repeat inspected,
    /// defects given as (repeat, lane, size).
    /// </summary>
    public static class SyntheticRoll
    {
        /// <summary>
        /// Each answer computes a counter query from the defect list. Two defects in repeat 1 at or
        /// above the asked size give a defective image count of 2 and a defective repeat count of
        /// 1.
        /// </summary>
        public static Fake Counter(int rollNumber, int repeats, params (int Repeat, int Lane, LaneDefectSize Size)[] defects)
        {
            var fake = Fake.Service(ServiceType.RollCounter, typeof(IRollCounterReadService));
            // Local helper shared by the counting answers below.
            int Count(Func<(int Repeat, int Lane, LaneDefectSize Size), bool> match) => defects.Count(match);
            // Argument positions follow the counter's methods: lane in a[0], and the minimum size
            // in a[1] or a[2]. GetCounter returns the fake's own proxy. An image count per lane
            // equals the repeat count asked for. GetImageCount multiplies by the lane count, so 10
            // repeats over 3 lanes give 30. GetDefects treats a null size as LaneDefectSize.None.
            return fake.Answer("RollNumber", rollNumber)
                .When("GetCounter", a => fake.Proxy)
                .When("GetRollNumber", a => rollNumber)
                .When("GetRepeatCount", a => repeats)
                .When("GetImageCountOfLane", a => (int)a[0])
                .When("GetImageCount", a => (int)a[0] * Lanes(fake))
                .When("GetDefectiveImageCount", a => Count(d => d.Size >= (LaneDefectSize)a[1]))
                .When("GetDefectiveRepeatCount", a => defects.Where(d => d.Size >= (LaneDefectSize)a[1]).Select(d => d.Repeat).Distinct().Count())
                .When("GetDefectiveImageCountOfLane", a => Count(d => d.Lane == (int)a[0] && d.Size >= (LaneDefectSize)a[2]))
                .When("GetDefectiveImageCountOfLaneOfSize", a => Count(d => d.Lane == (int)a[0] && d.Size == (LaneDefectSize)a[1]))
                .When("GetDefectiveImageCountOfSize", a => Count(d => d.Size == (LaneDefectSize)a[0]))
                .When("GetNotInspectedIntervals", a => new IInterval[0])
                .When("GetNotInspectedLaneIntervals", a => new IInterval[0])
                .When("GetDefects", a => defects.Where(d => d.Size >= ((LaneDefectSize?)a[0] ?? LaneDefectSize.None)).Select(d => (d.Repeat, d.Lane, d.Size)).ToArray());
        }

        /// <summary>
        /// Looks up the registered Lane service of the current thread's registry each time it is
        /// called.
        /// </summary>
        private static int Lanes(Fake counter) => ((ILaneService)ServiceExtensions.Services[ServiceType.Lane]).LaneCount;
    }

    /// <summary>
    /// A storage directory whose files are written and read by the XML serializer.
    /// </summary>
    public class XmlStorage : IStorage, IStorageEventArgs
    {
        /// <summary>
        /// The directory is used as given and not created here, so it must exist before Save writes
        /// to it.
        /// </summary>
        public XmlStorage(string directory, StoreIn type) { Directory = directory; StorageType = type; }

        public string Directory { get; }
        public StoreIn StorageType { get; }
        public bool IsValid => true;
        public IStorageEventArgs Info => this;
        /// <summary>
        /// The file name comes from the type's SaveAsAttribute for this storage type.
        /// </summary>
        private string PathOf(Type t) => Path.Combine(Directory, SaveAsAttribute.GetFileName(t, StorageType));
        /// <summary>
        /// The serializer gets version 1 and the object's type name along with the target file.
        /// </summary>
        public void Save(object toStore) => CustomXmlSerializer.SerializeToFile(toStore, PathOf(toStore.GetType()), 1, toStore.GetType().Name, FileOptions.None);
        /// <summary>
        /// A missing file gives null. Otherwise the generic DeserializeTypeFile&lt;T&gt; is called
        /// by reflection, because t is only known at run time.
        /// </summary>
        public object Load(Type t, params object[] ctorArgs) => File.Exists(PathOf(t))
            ? typeof(CustomXmlDeserializer).GetMethod("DeserializeTypeFile", new[] { typeof(string) }).MakeGenericMethod(t).Invoke(null, new object[] { PathOf(t) })
            : null;
        /// <summary>
        /// Only the per-type Save and Load are supported.
        /// </summary>
        public void Save(string fileName, object toStore) => throw new NotSupportedException();
        public T Load<T>(string fileName, params object[] ctorArgs) where T : class => throw new NotSupportedException();
    }

    public static class Isolated
    {
        /// <summary>
        /// Under tests registry and settings service are per thread. The body runs on a new thread
        /// whose registry is, for the time of the body, also the one of every other thread (as in
        /// the program), so the report task on the thread pool finds the same services.
        /// </summary>
        public static void Run(Action body)
        {
            // Set on the worker thread so the failure can be rethrown on the calling thread.
            Exception error = null;
            var thread = new Thread(() =>
            {
                // Share writes static fields seen by every thread, so the lock lets only one body
                // share its registry at a time.
                lock (typeof(Isolated))
                {
                    try
                    {
                        // Makes this new thread's registry and settings service the static
                        // instances for as long as the body runs.
                        Share(ServiceExtensions.Services, ServiceExtensions.Settings);
                        body();
                    }
                    catch (Exception e) { error = e; }
                    finally { Share(null, null); }
                }
            });
            thread.Start();
            thread.Join();
            // Rethrows with the body's original stack trace, so the test reports where the failure
            // happened.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        private static void Share(object registry, object settings)
        {
            Assembly assembly = typeof(ServiceExtensions).Assembly;
            // The private static fields are set by reflection under the names they have; passing
            // null clears them after the body.
            assembly.GetType("JalbeNix.ServiceRegistry.ServiceRegistry").GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, registry);
            typeof(SettingsService).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, settings);
        }
    }
}
