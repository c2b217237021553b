/*
 * Holds services keyed by ServiceType and hands out only those that report themselves initialized.
 * Initialize runs repeated passes over all services until every one is initialized or a pass makes
 * no progress, so services depending on each other can come up in any order. It then raises
 * ServiceInitialized with the services that came up. Outside xunit all callers share one instance;
 * under xunit each thread gets its own registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using NLog;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry
{
    class ServiceRegistry : IServiceRegistry
    {
        public bool Initialized
        {
            get
            {
                return m_initialized;
            }
        }

        /// <summary>
        /// The empty delegate lets the event be raised without a null check.
        /// </summary>
        public event Action<IService[]> ServiceInitialized = delegate { };

        /// <summary>
        /// Services that do not implement IInitializableService count as initialized, and
        /// Initialize does nothing for them.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{ServiceType}")]
        class ServiceAdapter
        {

            public ServiceAdapter(IService service)
            {
                Service = service;
            }

            public bool Initialized
            {
                get
                {
                    var initializable = Service as IInitializableService;
                    return initializable == null || initializable.Initialized;
                }
            }

            public ServiceType ServiceType
            {
                get
                {
                    return Service.ServiceType;
                }
            }

            public void Initialize()
            {
                var initializable = Service as IInitializableService;
                if (initializable != null)
                {
                    initializable.Initialize();
                }
            }

            public IService Service { get; private set; }
        }



        private Dictionary<ServiceType, ServiceAdapter> m_services = new Dictionary<ServiceType, ServiceAdapter>();
        /// <summary>
        /// Adapters already logged and reported; it makes sure each adapter is logged once and
        /// collects the set passed to ServiceInitialized.
        /// </summary>
        private HashSet<ServiceAdapter> m_initializedServices = new HashSet<ServiceAdapter>();



        bool m_initialized;
        /// <summary>
        /// Taken only by Register and Unregister.
        /// </summary>
        object m_lock = new object();




        /// <summary>
        /// Null under xunit, so Instance falls back to the thread-local registry and tests on
        /// different threads do not share services.
        /// </summary>
        static ServiceRegistry s_instance = ServiceExtensions.RunsAsUnitTest() ? null : new ServiceRegistry();

        static ThreadLocal<ServiceRegistry> s_threadLocalInstance = new ThreadLocal<ServiceRegistry>(() => new ServiceRegistry());

        ServiceRegistry()
        {
        }

        public static IServiceRegistry Instance
        {
            get
            {
                if (s_instance != null) return s_instance; else return s_threadLocalInstance.Value;
            }
        }

        /// <summary>
        /// Returns null for unknown or uninitialized services. The warning is logged only after
        /// Initialize has succeeded, so lookups during startup stay quiet.
        /// </summary>
        public IService this[ServiceType serviceType]
        {
            get
            {
                ServiceAdapter adapter;
                if (m_services.TryGetValue(serviceType, out adapter))
                {
                    if (adapter.Initialized)
                    {
                        return adapter.Service;
                    }
                    else
                    {
                        if (m_initialized)
                            logger.Warn("Uninitialized service requested: {0}", serviceType);

                        return null;
                    }
                }
                else
                {
                    if (m_initialized)
                        logger.Warn("Uninitialized service requested: {0}", serviceType);

                    return null;
                }
            }
        }

        public bool TryGet(ServiceType serviceType, out IService service)
        {
            ServiceAdapter adapter;
            if (m_services.TryGetValue(serviceType, out adapter) && adapter.Initialized)
            {
                service = adapter.Service;
                return true;
            }
            else
            {
                service = default(IService);
                return false;
            }
        }


        /// <summary>
        /// Example with three services: the first pass leaves 2 uninitialized and oldcount is 0, so
        /// another pass runs; the second leaves 1; the third leaves 1 again, the loop stops and
        /// false is returned. With no services registered the call succeeds at once and raises the
        /// event with an empty array.
        /// </summary>
        public bool Initialize()
        {
            if (m_initialized) return true;

            var uninit = 0;
            var oldcount = 0;
            do
            {
                oldcount = uninit;
                uninit = 0;

                foreach (var service in m_services.Values)
                {
                    if (!service.Initialized)
                    {
                        service.Initialize();
                    }

                    if (!service.Initialized)
                    {
                        uninit++;
                    }

                    LogInitializedService(service);

                    // InitializeSettings runs for a SettingsService on every pass, even after the
                    // service itself reports initialized.
                    if (service.Service is SettingsService settingsServ)
                    {
                        settingsServ.InitializeSettings();
                    }
                }
            }
            while (uninit > 0 && oldcount != uninit);

            if (uninit > 0)
            {
                LogUninitializedServices(uninit);
                return false;
            }
            else
            {
                m_initialized = true;
                ServiceInitialized(m_initializedServices.Select(s => s.Service).ToArray());
                return true;
            }
        }

        void LogInitializedService(ServiceAdapter service)
        {
            if (service.Initialized && !m_initializedServices.Contains(service))
            {
                logger.Info("Initialized Service: {0} [{1}]", service.Service.GetType().Name, service.Service.ServiceType);
                m_initializedServices.Add(service);
            }
        }


        /// <summary>
        /// A second service of the same ServiceType is rejected with false. Once the registry is
        /// initialized, a new service must initialize on the spot; otherwise the call throws and
        /// the service is not added. ServiceInitialized fires before the service is added to
        /// m_services.
        /// </summary>
        internal bool Register(IService service)
        {
            lock (m_lock)
            {
                if (m_services.ContainsKey(service.ServiceType))
                {
                    logger.Warn("Tried to add service two times: {0}", service.ServiceType);
                    return false;
                }

                ServiceAdapter serviceAdapter = new ServiceAdapter(service);

                if (m_initialized && !serviceAdapter.Initialized)
                {
                    serviceAdapter.Initialize(); // just to be ...
                }

                if (m_initialized && !serviceAdapter.Initialized)
                {
                    throw new InvalidOperationException("Only initializable services can be registered in an initialized Registry: Can't add " + service.ServiceType);
                }

                if (m_initialized)
                {
                    LogInitializedService(serviceAdapter);
                    ServiceInitialized(new IService[] { service });
                }

                m_services.Add(service.ServiceType, serviceAdapter);
            }
            return true;
        }

        /// <summary>
        /// Only removes the entry; the service is not disposed.
        /// </summary>
        internal bool Unregister(ServiceType serviceType)
        {
            lock (m_lock)
            {
                if (m_services.ContainsKey(serviceType))
                {
                    m_services.Remove(serviceType);
                    return true;
                }
            }

            logger.Info("Tried to unregister unknown service: {0}", serviceType);
            return false;
        }


        /// <summary>
        /// Services are dropped without being disposed, and DisposeServices afterwards finds
        /// nothing.
        /// </summary>
        public void Uninitialize()
        {
            m_initialized = false;
            m_services.Clear();
        }

        public void DisposeServices()
        {
            logger.Info("Disposing services");
            // Flushes pending log output before services are disposed.
            NLog.LogManager.Flush();
            foreach (var kv in m_services)
            {
                var disposable = kv.Value.Service as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            logger.Info("Services disposed");
        }

        /// <summary>
        /// Comma-separated list of uninitialized service types; a settings service also gets its
        /// uninitialized settings' Types appended in brackets.
        /// </summary>
        public string UninitializedServices
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var service in m_services.Values)
                {
                    if (!service.Initialized)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }
                        sb.Append(service.ServiceType.ToString());

                        var settings = service.Service as ISettingsService;
                        if (settings != null)
                        {
                            sb.Append("[" + string.Join(";", settings.UninitializedSettings.SelectMany(x => x.Types)) + "]");
                        }
                    }
                }
                return sb.ToString();
            }
        }

        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        void LogUninitializedServices(int uninitialized)
        {
            logger.Warn("Couldn't initialize {0} services: {1}", uninitialized, UninitializedServices);
        }
    }
}
