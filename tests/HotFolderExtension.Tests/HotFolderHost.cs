using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using JalbeNix.ExtensionTests;
using JalbeNix.ServiceRegistry;
using Newtonsoft.Json;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.IO;

namespace HotFolderExtension.Tests
{
    /// <summary>
    /// The main program's part: registers the QLink connect stand-in, a storage holding the
    /// extension's settings and stand-ins for the services the master listens to, then starts the
    /// hot folder. It lives in an AppDomain of its own, because under the xunit runner the service
    /// registry is per thread and requests are served on other threads.
    /// </summary>
    public sealed class HotFolderHost : MarshalByRefObject
    {
        private readonly InterfaceStandIn m_rollCounter = InterfaceStandIn.Service(ServiceType.RollCounter, typeof(IRollCounterReadService));

        public QLinkConnectStandIn QLink { get; } = new QLinkConnectStandIn();

        public void Start(string settingsJson)
        {
            QLink.Register();
            new SettingsStorageStandIn(settingsJson).Register();
            ((IService)m_rollCounter.GetTransparentProxy()).Register();
            foreach (var (type, contract) in new[] { (ServiceType.Lane, typeof(ILaneService)), (ServiceType.Inspection, typeof(IInspectionService)),
                (ServiceType.StatusMessage, typeof(IStatusMessageService)), (ServiceType.CameraInfo, typeof(ICameraInfoService)), (ServiceType.ReferenceImage, typeof(IReferenceImageService)) })
                ((IService)InterfaceStandIn.Service(type, contract).GetTransparentProxy()).Register();
            ServiceExtensions.Services.Initialize();
            ((ISettings)new InterfaceStandIn(new Dictionary<string, object> { ["get_Types"] = new[] { SettingsType.Roll } }, typeof(IRollSettings), typeof(ISettings)).GetTransparentProxy()).Register();
            HotFolderWatcher.Initialize();
        }

        public void ResetRollCounter() => m_rollCounter.Raise("AfterReset", 0);

        public void Stop() => HotFolderWatcher.Uninitialize();

        public override object InitializeLifetimeService() => null;
    }

    /// <summary>
    /// Stand-in for the storage service: its system storage holds the hot-folder settings the test
    /// stored (as JSON) and nothing else.
    /// </summary>
    public sealed class SettingsStorageStandIn : NullStorageService, IStorageService, IStorage, IStorageEventArgs
    {
        private readonly string m_settingsJson;

        public SettingsStorageStandIn(string settingsJson) => m_settingsJson = settingsJson;

        public new IStorage SystemStorage => this;
        public bool IsValid => true;
        public IStorageEventArgs Info => this;
        public string Directory => Path.GetTempPath();
        public StoreIn StorageType => StoreIn.System;
        public object Load(Type t, params object[] ctorArgs) => t.Name == "HotFolderExtensionSettings" ? JsonConvert.DeserializeObject(m_settingsJson, t) : null;
        public T Load<T>(string fileName, params object[] ctorArgs) where T : class => null;
        public void Save(string fileName, object toStore) { }
        public void Save(object toStore) { }
    }

    /// <summary>
    /// Stand-in for any service or settings interface (a RealProxy): it answers the values it was
    /// given by member name, default values otherwise, and keeps event handlers so Raise can fire them.
    /// </summary>
    public sealed class InterfaceStandIn : RealProxy, IRemotingTypeInfo
    {
        private readonly Type[] m_contracts;
        private readonly Dictionary<string, object> m_answers;
        private readonly Dictionary<string, Delegate> m_handlers = new Dictionary<string, Delegate>();

        public InterfaceStandIn(Dictionary<string, object> answers, params Type[] contracts) : base(contracts[0])
        {
            m_answers = answers;
            m_contracts = contracts;
        }

        public static InterfaceStandIn Service(ServiceType type, Type contract) =>
            new InterfaceStandIn(new Dictionary<string, object> { ["get_ServiceType"] = type }, contract, typeof(IService));

        public string TypeName { get; set; }

        public bool CanCastTo(Type type, object o) => m_contracts.Any(type.IsAssignableFrom);

        public void Raise(string eventName, params object[] args)
        {
            Delegate handler;
            lock (m_handlers)
                m_handlers.TryGetValue(eventName, out handler);
            handler?.DynamicInvoke(args);
        }

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            var method = (MethodInfo)call.MethodBase;
            object result = null;
            if (method.Name.StartsWith("add_") || method.Name.StartsWith("remove_"))
            {
                string name = method.Name.Substring(method.Name.IndexOf('_') + 1);
                lock (m_handlers)
                {
                    m_handlers.TryGetValue(name, out var handler);
                    m_handlers[name] = method.Name[0] == 'a' ? Delegate.Combine(handler, (Delegate)call.Args[0]) : Delegate.Remove(handler, (Delegate)call.Args[0]);
                }
            }
            else if (!m_answers.TryGetValue(method.Name, out result) && method.ReturnType.IsValueType && method.ReturnType != typeof(void))
            {
                result = Activator.CreateInstance(method.ReturnType);
            }
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
