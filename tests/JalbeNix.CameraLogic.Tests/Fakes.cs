using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Castle.DynamicProxy;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using Xunit;

namespace JalbeNix.CameraLogic.Tests
{
    /// <summary>
    /// Stand-in for a service, settings or camera interface: answers what it was told (Initialized
    /// is true), defaults otherwise, records the calls and keeps added event handlers.
    /// </summary>
    public class Fake : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        private readonly Dictionary<string, object> m_Answers = new Dictionary<string, object> { ["get_Initialized"] = true };
        private readonly Dictionary<string, Delegate> m_Handlers = new Dictionary<string, Delegate>();
        public readonly List<string> Calls = new List<string>();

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

        public Fake Answer(string member, object value)
        {
            m_Answers[member.Contains("(") ? member.Substring(0, member.Length - 2) : "get_" + member] = value;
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
                return;
            }
            Calls.Add(name + "(" + string.Join(", ", Array.ConvertAll(invocation.Arguments, Show)) + ")");
            if (m_Answers.TryGetValue(name, out var value)) invocation.ReturnValue = value;
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }

        private static string Show(object o) => o is byte[] b ? BitConverter.ToString(b) : o is byte || o is int i && i > 9 ? string.Format("0x{0:X}", o) : Convert.ToString(o);
    }

    public static class Isolated
    {
        /// <summary>
        /// Service registry and settings service are per thread under tests, so each body runs on
        /// its own thread and starts with empty ones.
        /// </summary>
        public static void Run(Action body)
        {
            // As at program start: machine and camera events are recorded for crash reports. Its
            // files go to a temporary config directory.
            lock (typeof(Isolated))
            {
                string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "JalbeNix.CameraLogic.Tests");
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
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Initializes the registered services and, through the settings service, the settings.
        /// </summary>
        public static void InitializeServices()
        {
            SettingsService.Register();
            Assert.True(ServiceExtensions.Services.Initialize(), ServiceExtensions.Services.UninitializedServices);
        }
    }

    /// <summary>
    /// ExclusiveNativeBuffer implements IExclusiveNativeBuffer, whose GetBitmapSource names WPF
    /// types, so the class only loads where PresentationCore is there (not under Mono).
    /// </summary>
    public sealed class BufferFactAttribute : FactAttribute
    {
        public BufferFactAttribute()
        {
            if (Type.GetType("System.Windows.Media.Imaging.BitmapPalette, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                Skip = "ExclusiveNativeBuffer needs WPF (PresentationCore)";
        }
    }
}
