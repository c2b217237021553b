/*
 * Settings for a device ID, service URL and simulation path with an enable flag, plus a service
 * that shows a request dialog.
 */
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry.ServiceContracts {
  public interface ICERMWorkflowSettings {
    string ObledexDeviceID { get; set; }
    string ObledexUrl { get; set; }
    string SimulationPath { get; set; }
    bool SimulationEnabled { get; set; }
  }

  public interface IObledexService : IService {
    void ShowRequestDialog();
  }
}
