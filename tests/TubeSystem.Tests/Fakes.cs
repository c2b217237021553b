using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using AuxiliaryFunctions.CommandLineParser;
using Castle.DynamicProxy;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace TubeSystem.Tests
{
    /// <summary>
    /// Stand-in for a service or settings interface: answers what it was told (Initialized is
    /// true) and defaults otherwise.
    /// </summary>
    public class Fake : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        private readonly Dictionary<string, object> m_Answers = new Dictionary<string, object> { ["get_Initialized"] = true };

        public object Proxy { get; private set; }

        /// <summary>
        /// Names and arguments of the calls made on the stand-in, in order.
        /// </summary>
        public List<(string Name, object[] Args)> Calls { get; } = new List<(string, object[])>();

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

        public Fake Answer(string property, object value) => Returns("get_" + property, value);

        public Fake Returns(string method, object value)
        {
            m_Answers[method] = value;
            return this;
        }

        public void Intercept(IInvocation invocation)
        {
            lock (Calls) Calls.Add((invocation.Method.Name, invocation.Arguments));
            if (m_Answers.TryGetValue(invocation.Method.Name, out var value)) invocation.ReturnValue = value;
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }
    }

    public static class Isolated
    {
        /// <summary>
        /// The program's base folder (Directories.PathBase) for the whole test run.
        /// </summary>
        public static readonly string Base = Path.Combine(Path.GetTempPath(), "TubeSystem.Tests", Guid.NewGuid().ToString("N"));

        static Isolated()
        {
            Directory.CreateDirectory(Base);
            Arguments.Instance.AddArgument("path", 1);
            Arguments.Instance.EvaluateArguments(new[] { "/path", Base });
        }

        /// <summary>
        /// A fresh folder below the base folder.
        /// </summary>
        public static string NewFolder(string name)
        {
            string dir = Path.Combine(Base, name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Registry and settings service are per thread under tests, so each body runs on a new
        /// thread.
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
