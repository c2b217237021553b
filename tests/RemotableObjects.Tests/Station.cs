using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using Castle.DynamicProxy;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;

namespace RemotableObjects.Tests
{
    /// <summary>
    /// Runs a test body the way the station does: on its own thread (registry and settings are
    /// per thread under tests) with the settings service, a null storage and the roll map
    /// settings that DefectsData reads.
    /// </summary>
    public static class Station
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();

        private sealed class Defaults : IInterceptor
        {
            public void Intercept(IInvocation invocation)
            {
                var name = invocation.Method.Name;
                var type = invocation.Method.ReturnType;
                if (name == "get_Types") invocation.ReturnValue = new[] { SettingsType.RollMap };
                else if (name == "get_Initialized") invocation.ReturnValue = true;
                else if (type.IsValueType && type != typeof(void)) invocation.ReturnValue = Activator.CreateInstance(type);
            }
        }

        public static void Run(Action body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    SettingsService.Register();
                    new NullStorageService().Register();
                    ((ISettings)s_Generator.CreateInterfaceProxyWithoutTarget(typeof(IRollMapSettings), new[] { typeof(ISettings) }, new Defaults())).Register();
                    body();
                }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
