using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using AuxiliaryFunctions.IO;
using Castle.DynamicProxy;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using Xunit;

// Config path and command-line switches are process-wide, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalbeNix.ServiceRegistry.Tests
{
    /// <summary>
    /// Stand-in for an interface: returns what it was told, defaults otherwise, and keeps the
    /// event handlers added to it so a test can raise them.
    /// </summary>
    public class Fake : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        private readonly Dictionary<string, object> m_Answers = new Dictionary<string, object>();
        private readonly Dictionary<string, Delegate> m_Handlers = new Dictionary<string, Delegate>();

        public object Proxy { get; private set; }

        public static Fake Of(Type main, params Type[] more)
        {
            var fake = new Fake();
            fake.Proxy = s_Generator.CreateInterfaceProxyWithoutTarget(main, more, fake);
            return fake;
        }

        /// <summary>
        /// An initialized service of the given type, registered in this thread's registry.
        /// </summary>
        public static Fake Service(ServiceType type, Type main)
        {
            var fake = Of(main, typeof(IInitializableService).IsAssignableFrom(main) ? new Type[0] : new[] { typeof(IInitializableService) })
                .Answer("ServiceType", type).Answer("Initialized", true);
            ((IService)fake.Proxy).Register();
            return fake;
        }

        public Fake Answer(string property, object value)
        {
            m_Answers["get_" + property] = value;
            return this;
        }

        public void Raise(string evt, params object[] args) => m_Handlers[evt].DynamicInvoke(args);

        public void Intercept(IInvocation invocation)
        {
            string name = invocation.Method.Name;
            if (name.StartsWith("add_") || name.StartsWith("remove_"))
            {
                string evt = name.Substring(name.IndexOf('_') + 1);
                m_Handlers.TryGetValue(evt, out var current);
                m_Handlers[evt] = name.StartsWith("add_")
                    ? Delegate.Combine(current, (Delegate)invocation.Arguments[0])
                    : Delegate.Remove(current, (Delegate)invocation.Arguments[0]);
            }
            else if (m_Answers.TryGetValue(name, out var value)) invocation.ReturnValue = value;
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }
    }

    /// <summary>
    /// A storage directory in memory: Load hands out the object kept for a type, Save keeps it.
    /// </summary>
    public class MemoryStorage : IStorage, IStorageEventArgs
    {
        public MemoryStorage(StoreIn type, params object[] content)
        {
            StorageType = type;
            Saved.AddRange(content);
        }

        public List<object> Saved { get; } = new List<object>();
        public bool IsValid => true;
        public IStorageEventArgs Info => this;
        public string Directory => string.Empty;
        public StoreIn StorageType { get; }
        public object Load(Type t, params object[] ctorArgs) => Saved.LastOrDefault(o => o?.GetType() == t);
        public T Load<T>(string fileName, params object[] ctorArgs) where T : class => (T)Load(typeof(T));
        public void Save(object toStore) => Saved.Add(toStore);
        public void Save(string fileName, object toStore) => Saved.Add(toStore);
    }

    public static class Isolated
    {
        /// <summary>
        /// Registry and settings service are per thread under tests, so each body runs on a new
        /// thread, with a new config directory.
        /// </summary>
        public static void Run(Action<string> body)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ServiceRegistry.Tests", Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            Directories.SetConfigPath(dir);
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { body(dir); }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
