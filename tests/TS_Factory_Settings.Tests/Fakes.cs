using System.Collections.Generic;
using System.Diagnostics;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace TS_Factory_Settings.Tests
{
    /// <summary>
    /// Factory service with counters only: no TubeScan runs, and commands give "result: ok".
    /// </summary>
    class FakeFactoryService : IFactoryService, IService
    {
        public readonly Dictionary<string, long> Counters = new Dictionary<string, long>();
        public readonly List<string> Commands = new List<string>();

        public FakeFactoryService() { ServiceExtensions.Register(this); }

        public ServiceType ServiceType => ServiceType.Factory;
        public long this[FactoryData key] { get => this[key.ToString()]; set => this[key.ToString()] = value; }
        public long this[string key] { get => Counters.TryGetValue(key, out long v) ? v : 0; set => Counters[key] = value; }
        public bool Running => false;
        public Process TubeScanProcess => null;
        public string ExecuteCommand(string command) { Commands.Add(command); return "result: ok"; }
        public T ExecuteCommand<T>(string command) { Commands.Add(command); return default(T); }
        public void Reset() { Counters.Clear(); }
    }
}
