using System;
using System.Collections.Generic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace GalveRen.Tests
{
    /// <summary>
    /// The host program's part: registers the measured-lanes service, sets the slave's address to
    /// 127.0.0.1 and starts GarroVanControl. It lives in an AppDomain of its own, because under the
    /// xunit runner the service registry is per thread and the Modbus requests are served on other
    /// threads; there the registry is the program's one.
    /// </summary>
    public sealed class GarroVanHost : MarshalByRefObject
    {
        public MeasuredLanesStandIn Lanes { get; } = new MeasuredLanesStandIn();

        public void Start(int port)
        {
            Lanes.Register();
            ServiceExtensions.Services.Initialize();
            GarroVanControl.Settings = new GarroVanSettings { IPAddress = "127.0.0.1", Port = port };
            GarroVanControl.Initialize();
        }

        public void Stop() => GarroVanControl.Uninitialize();

        public override object InitializeLifetimeService() => null;
    }

    /// <summary>
    /// Stand-in for the measuring service: state, fault and lanes are set by the test; the start and
    /// trim-knife requests it receives are recorded in order.
    /// </summary>
    public sealed class MeasuredLanesStandIn : MarshalByRefObject, IMeasuredLanesService
    {
        private readonly List<string> m_calls = new List<string>();
        private double[] m_lanes = new double[0];

        public ServiceType ServiceType => ServiceType.MeasureLane;
        public bool Initialized { get; private set; }
        public LaneServiceState State { get; private set; }
        public int Fault { get; private set; }
        public event Action ReferenceImageRequested { add { } remove { } }

        public void Initialize() => Initialized = true;
        public double[] GetLanes() => m_lanes;
        public void TriggerStartRequest(bool start) => m_calls.Add("Start " + start);
        public void SetTrimKnifes(bool useTrimKnives) => m_calls.Add("TrimKnifes " + useTrimKnives);

        public void Set(LaneServiceState state, int fault, params double[] lanes)
        {
            State = state;
            Fault = fault;
            m_lanes = lanes;
        }

        public string[] TakeCalls()
        {
            var calls = m_calls.ToArray();
            m_calls.Clear();
            return calls;
        }

        public override object InitializeLifetimeService() => null;
    }
}
