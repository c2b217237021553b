using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Castle.DynamicProxy;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection.Features.OCR;
using TubeContracts.IO;
using Xunit;

// The command line is process-wide, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalbeNix.NumberRecognition.Tests
{
    /// <summary>
    /// Stand-in for an interface: returns what it was told, defaults otherwise.
    /// </summary>
    public class Fake : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        private readonly Dictionary<string, object> m_Answers = new Dictionary<string, object>();

        public static object Of(Type main, Type more, params (string, object)[] answers)
        {
            var fake = new Fake();
            foreach (var (property, value) in answers) fake.m_Answers["get_" + property] = value;
            return s_Generator.CreateInterfaceProxyWithoutTarget(main, new[] { more }, fake);
        }

        public void Intercept(IInvocation invocation)
        {
            if (m_Answers.TryGetValue(invocation.Method.Name, out var value)) invocation.ReturnValue = value;
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }
    }

    /// <summary>
    /// A storage directory whose files are written and read by the XML serializer, one file per
    /// settings class as SaveAsAttribute names it.
    /// </summary>
    public class XmlStorage : IStorage, IStorageEventArgs
    {
        public XmlStorage(StoreIn type)
        {
            Directory = Path.Combine(Path.GetTempPath(), "NumberRecognition.Tests", Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
            StorageType = type;
        }

        public string Directory { get; }
        public StoreIn StorageType { get; }
        public bool IsValid => true;
        public IStorageEventArgs Info => this;
        private string PathOf(Type t) => Path.Combine(Directory, SaveAsAttribute.GetFileName(t, StorageType));
        public void Save(object toStore) => CustomXmlSerializer.SerializeToFile(toStore, PathOf(toStore.GetType()), 1, toStore.GetType().Name, FileOptions.None);
        public object Load(Type t, params object[] ctorArgs) => File.Exists(PathOf(t))
            ? typeof(CustomXmlDeserializer).GetMethod("DeserializeTypeFile", new[] { typeof(string) }).MakeGenericMethod(t).Invoke(null, new object[] { PathOf(t) })
            : null;
        public void Save(string fileName, object toStore) => throw new NotSupportedException();
        public T Load<T>(string fileName, params object[] ctorArgs) where T : class => throw new NotSupportedException();
    }

    public static class Isolated
    {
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

        /// <summary>
        /// The number recognition settings registered as the program does, then loaded from the
        /// job storage when the services start.
        /// </summary>
        public static (NumberRecognitionSystemSettings, NumberRecognitionZoneSettings) Settings(XmlStorage job)
        {
            CustomXmlDeserializer.AddTypeMapping<NumberRecognitionZoneData>(typeof(INumberRecognitionZoneData));
            ServiceExtensions.NoStorageSystem = false;
            ((IService)Fake.Of(typeof(IStorageService), typeof(IService), ("ServiceType", ServiceType.Storage), ("Initialized", true), ("JobStorage", job))).Register();
            var system = new NumberRecognitionSystemSettings();
            var zones = new NumberRecognitionZoneSettings();
            system.Register();
            zones.Register();
            SettingsService.Register();
            Assert.True(ServiceExtensions.Services.Initialize(), ServiceExtensions.Services.UninitializedServices);
            return (system, zones);
        }
    }

    /// <summary>
    /// Runs only where WPF (PresentationCore) is there, not under Mono.
    /// </summary>
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            if (Type.GetType("System.Windows.Media.Colors, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                Skip = "needs WPF (PresentationCore)";
        }
    }
}
