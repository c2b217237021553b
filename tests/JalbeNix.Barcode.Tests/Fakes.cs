using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Castle.DynamicProxy;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace JalbeNix.Barcode.Tests
{
    /// <summary>
    /// Stand-in for an interface: answers what it was told (Initialized is true), defaults otherwise.
    /// </summary>
    public class Fake : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        private readonly Dictionary<string, Func<object[], object>> m_Answers = new Dictionary<string, Func<object[], object>> { ["get_Initialized"] = a => true };

        public object Proxy { get; private set; }

        public static Fake Of(Type main, params Type[] more)
        {
            var fake = new Fake();
            fake.Proxy = s_Generator.CreateInterfaceProxyWithoutTarget(main, more, fake);
            return fake;
        }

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

        public Fake Answer(string property, object value) => Calls("get_" + property, a => value);

        public Fake Calls(string method, Func<object[], object> answer)
        {
            m_Answers[method] = answer;
            return this;
        }

        public void Intercept(IInvocation invocation)
        {
            if (m_Answers.TryGetValue(invocation.Method.Name, out var answer))
                invocation.ReturnValue = answer(invocation.Arguments);
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }
    }

    public static class Isolated
    {
        /// <summary>
        /// Registry and settings service are per thread under tests, so each body runs on a new thread.
        /// </summary>
        public static void Run(Action body)
        {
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
