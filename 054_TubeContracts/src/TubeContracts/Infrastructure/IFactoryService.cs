/*
 * Service exposing long counters by FactoryData or string key, a running state, the
 * TubeScanProcess handle, and string command execution.
 */
namespace TubeContracts.Infrastructure
{
    public interface IFactoryService
    {
        long this[FactoryData key] { get; set; }
        long this[string key] { get; set;  }

        bool Running { get;}

        System.Diagnostics.Process TubeScanProcess { get; }

        string ExecuteCommand(string command);
        T ExecuteCommand<T>(string command);

        void Reset();
    }
}
