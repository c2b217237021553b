using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Castle.DynamicProxy;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using Xunit;

namespace JalbeNix.RollMap.Tests
{
    /// <summary>
    /// Stand-in for a service or settings interface: answers what it was told (Initialized is
    /// true) and defaults otherwise.
    /// </summary>
    public class Fake : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        private readonly Dictionary<string, Func<object[], object>> m_Answers = new Dictionary<string, Func<object[], object>> { ["get_Initialized"] = a => true };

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

        public Fake Answer(string property, object value) => Returns("get_" + property, a => value);

        public Fake Returns(string method, Func<object[], object> answer)
        {
            m_Answers[method] = answer;
            return this;
        }

        public void Intercept(IInvocation invocation)
        {
            if (m_Answers.TryGetValue(invocation.Method.Name, out var answer)) invocation.ReturnValue = answer(invocation.Arguments);
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }
    }

    public static class Isolated
    {
        /// <summary>
        /// Registry and settings service are per thread under tests, so each body runs on a new
        /// thread and starts with empty ones.
        /// </summary>
        public static void Run(Action body)
        {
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
        /// Starts the registered services and, through the settings service, the settings; system
        /// settings load from a storage that holds nothing, so they keep their values.
        /// </summary>
        public static void InitializeServices()
        {
            SettingsService.Register();
            new NullStorageService().Register();
            Assert.True(ServiceExtensions.Services.Initialize(), ServiceExtensions.Services.UninitializedServices);
        }
    }

    /// <summary>
    /// The defect category filter items carry a WPF colour, so they only load where
    /// PresentationCore is there (not under Mono).
    /// </summary>
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            if (Type.GetType("System.Windows.Media.Color, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                Skip = "The defect category filter items need WPF (PresentationCore)";
        }
    }
}
