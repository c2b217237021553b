using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Castle.DynamicProxy;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace JalbeNix.Lanes.Tests
{
    /// <summary>
    /// Stand-in for a service or settings interface: answers what it was told (Initialized is
    /// true), defaults otherwise, and keeps the event handlers added to it so a test can raise them.
    /// </summary>
    public class Fake : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        private readonly Dictionary<string, object> m_Answers = new Dictionary<string, object> { ["get_Initialized"] = true };
        private readonly Dictionary<string, Delegate> m_Handlers = new Dictionary<string, Delegate>();

        public object Proxy { get; private set; }

        public static Fake Service(ServiceType type, Type contract)
        {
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

        public static Fake Of(Type main, Type more)
        {
            var fake = new Fake();
            fake.Proxy = s_Generator.CreateInterfaceProxyWithoutTarget(main, more.IsAssignableFrom(main) ? new Type[0] : new[] { more }, fake);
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

    public static class Isolated
    {
        /// <summary>
        /// Registry and settings service are per thread under tests, so each body runs on a new
        /// thread.
        /// </summary>
        public static void Run(Action body)
        {
            // As at program start: lane snapshots are recorded for crash reports. Its files go to
            // a temporary config directory.
            lock (typeof(Isolated))
            {
                string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "JalbeNix.Lanes.Tests");
                System.IO.Directory.CreateDirectory(dir);
                AuxiliaryFunctions.IO.Directories.SetConfigPath(dir);
                CrashDiagnostic.Init(false);
            }
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
