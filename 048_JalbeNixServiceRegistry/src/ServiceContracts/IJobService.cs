using System;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry.ServiceContracts {
  /// <summary>
  /// JobLoadFinished reports a bool when a load ends, and JobLoadInProgress is true while a load
  /// runs.
  /// </summary>
  public interface IJobService {
    event Action<bool> JobLoadFinished;
    bool JobLoadInProgress { get; }

    /// <summary>
    /// The argument is a nullable bool, so null is a third choice besides true and false for
    /// showing settings after the load.
    /// </summary>
    void LoadJob(bool? showSettingsAfterLoad);

    /// <summary>
    /// Read template file from file system listed arbitrary template files.
    /// Instead of the job file. The template file name must be using available
    /// job indicators: Such as .job. or .recipe.job
    /// </summary>
    /// <param name="templateName">The template name</param>
    void OnLoadTemplateRequest(string templateName);
  }
}
