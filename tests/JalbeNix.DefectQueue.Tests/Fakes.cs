/*
 * Builds interface proxies with Castle DynamicProxy that send every member call to Intercept on
 * their Fake. Setters store values that getters later return, and add_ and remove_ keep one
 * combined delegate per event. Getters with an answer return it, and other calls return the
 * default of a value-type result or nothing. Service and Settings register the proxy at once, so
 * tests only add answers. Run executes a test body on its own STA thread and rethrows its
 * exception on the caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Castle.DynamicProxy;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace JalbeNix.DefectQueue.Tests
{
    /// <summary>
    /// Stand-in for a service or settings interface: answers what it was told, counts calls, keeps
    /// added event handlers, and returns defaults otherwise.
    /// </summary>
    public class Fake : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        /// <summary>
        /// Preset so that every proxy reports Initialized as true unless a test answers otherwise.
        /// </summary>
        private readonly Dictionary<string, object> m_Answers = new Dictionary<string, object> { ["get_Initialized"] = true };
        private readonly Dictionary<string, Delegate> m_Handlers = new Dictionary<string, Delegate>();
        private readonly Dictionary<string, int> m_Calls = new Dictionary<string, int>();

        public object Proxy { get; private set; }

        public static Fake Service(ServiceType type, Type contract)
        {
            // The extra interface lets the proxy be cast to IService for registration.
            var fake = Of(contract, typeof(IService)).Answer("ServiceType", type);
            ((IService)fake.Proxy).Register();
            return fake;
        }

        public static Fake Settings(SettingsType type, Type contract)
        {
            var fake = Of(contract, typeof(ISettings)).Answer("Types", new[] { type });
            ((ISettings)fake.Proxy).Register();
            return fake;
        }

        private static Fake Of(Type main, Type more)
        {
            var fake = new Fake();
            fake.Proxy = s_Generator.CreateInterfaceProxyWithoutTarget(main, new[] { more }, fake);
            return fake;
        }

        public Fake Answer(string property, object value)
        {
            // Keys carry the get_ prefix because Intercept looks up answers by the name of the
            // called method.
            m_Answers["get_" + property] = value;
            return this;
        }

        public int Calls(string method) => m_Calls.TryGetValue(method, out int n) ? n : 0;

        public bool HasHandler(string evt) => m_Handlers.TryGetValue(evt, out var d) && d != null;

        /// <summary>
        /// Throws if no handler was ever added under evt. After all handlers are removed the stored
        /// delegate is null, and nothing is invoked.
        /// </summary>
        public void Raise(string evt, params object[] args) => m_Handlers[evt]?.DynamicInvoke(args);

        public void Intercept(IInvocation invocation)
        {
            string name = invocation.Method.Name;
            // Every call is counted under its method name, setters and event accessors included.
            m_Calls[name] = Calls(name) + 1;
            // Event names are the method names with add_ (four letters) or remove_ (seven) cut
            // off. A value-type result with no answer gets its default, such as 0 or false.
            if (name.StartsWith("set_"))
                m_Answers["get_" + name.Substring(4)] = invocation.Arguments[0];
            else if (name.StartsWith("add_"))
                m_Handlers[name.Substring(4)] = Delegate.Combine(m_Handlers.TryGetValue(name.Substring(4), out var d) ? d : null, (Delegate)invocation.Arguments[0]);
            else if (name.StartsWith("remove_"))
                m_Handlers[name.Substring(7)] = Delegate.Remove(m_Handlers.TryGetValue(name.Substring(7), out var d) ? d : null, (Delegate)invocation.Arguments[0]);
            else if (m_Answers.TryGetValue(name, out var value))
                invocation.ReturnValue = value;
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }

        /// <summary>
        /// Registry and settings are per thread under tests, so each body runs on a new thread.
        /// </summary>
        public static void Run(Action body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
            });
            // STA is set because the bodies create Windows Forms windows.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // The thread has joined, so error is read only after the thread wrote it;
            // ExceptionDispatchInfo rethrows it with its original stack trace.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
