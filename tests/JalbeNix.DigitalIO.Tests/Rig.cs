using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using Castle.DynamicProxy;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace JalbeNix.DigitalIO.Tests
{
    /// <summary>
    /// Stand-in for a service or settings interface: records every call by method name and
    /// answers what it was told (a Func of the call arguments answers per call), defaults otherwise.
    /// </summary>
    public class Recorder : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        private readonly Dictionary<string, object> m_Answers = new Dictionary<string, object> { ["get_Initialized"] = true };

        public object Proxy { get; private set; }
        public List<string> Calls { get; } = new List<string>();

        public static Recorder Service(ServiceType type, Type contract)
        {
            var fake = Of(contract, typeof(IInitializableService)).Answer("ServiceType", type);
            ((IService)fake.Proxy).Register();
            return fake;
        }

        public static Recorder Settings(SettingsType type, Type contract)
        {
            var fake = Of(contract, typeof(ISettings)).Answer("Types", new[] { type });
            ((ISettings)fake.Proxy).Register();
            return fake;
        }

        private static Recorder Of(Type main, Type more)
        {
            var fake = new Recorder();
            fake.Proxy = s_Generator.CreateInterfaceProxyWithoutTarget(main, new[] { more }, fake);
            return fake;
        }

        public Recorder Answer(string property, object value) => Returns("get_" + property, value);

        public Recorder Returns(string method, object value)
        {
            m_Answers[method] = value;
            return this;
        }

        public void Intercept(IInvocation invocation)
        {
            lock (Calls)
                Calls.Add(invocation.Method.Name + "(" + string.Join(",", invocation.Arguments) + ")");
            if (m_Answers.TryGetValue(invocation.Method.Name, out var value))
                invocation.ReturnValue = value is Func<object[], object> f ? f(invocation.Arguments) : value;
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }
    }

    /// <summary>
    /// The program's UI thread: DigitalIO takes the dispatcher of the thread that first uses it,
    /// and the service registry is per thread under tests, so all DigitalIO calls run here. Test
    /// methods name DigitalIO only inside the lambdas they pass to Run.
    /// </summary>
    public static class Ui
    {
        private static readonly Dispatcher s_Dispatcher = Start();

        private static Dispatcher Start()
        {
            Dispatcher dispatcher = null;
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    ready.Set();
                    Dispatcher.Run();
                }) { IsBackground = true };
                thread.Start();
                ready.Wait();
            }
            return dispatcher;
        }

        /// <summary>
        /// Runs the body on the UI thread after all work queued there before it.
        /// </summary>
        public static void Run(Action body)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                s_Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try { body(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }));
                if (!done.Wait(TimeSpan.FromSeconds(20)))
                    throw new TimeoutException("UI thread did not answer");
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
