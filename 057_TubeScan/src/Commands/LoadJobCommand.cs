/*
 * Answers "loadjob" either by listing the available jobs or by handing a job name to the job
 * service's template-load request. After a load request it replies with the storage service's
 * current job name.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using JalbeNix.TelnetCommandServer;

using System.Linq;
using System.Text.RegularExpressions;

using TubeContracts.Infrastructure;
using TubeContracts.IO;

using TubeForms;

namespace TubeScan.Commands {
    public class LoadJobCommand : Command {

        private const string COMMAND = "loadjob";
        /// <summary>
        /// The pattern matches any text, including none, so Match always succeeds; an empty or
        /// whitespace-only name selects the listing branch.
        /// </summary>
        private static readonly Regex COMMAND_REGEX = new Regex(@"\s*(?<jobname>.*)");

        public LoadJobCommand() : base(COMMAND, COMMAND_REGEX) {
        }

        public override string Execute(ICommandClient cli, string command,  string args) {
            Match m = COMMAND_REGEX.Match(args);

            var jobName = m.Groups["jobname"].Value.Trim();
            if(string.IsNullOrWhiteSpace(jobName)) {
                // The job list, including the default entry, is joined into "result: {a, b, c}".
                return $"result: {{{string.Join(", ", nqJobManagementWindow.GetJobsWithDefault())}}}";
            }
            JobService.OnLoadTemplateRequest(jobName);
            // The reply reflects whatever job the storage service reports as current after the
            // request, not the requested name.
            return $"result: {( ServiceExtensions.Services[ServiceType.Storage] as IStorageService).CurrentJobName}";
        }

        public override string GetHelp() {
            return "loadjob loads the given job" + System.Environment.NewLine +
                "Usage: loadjob [<jobname>] # list jobs or load job";
        }

        static private IJobService JobService => ServiceExtensions.Services[ServiceType.Job] as IJobService;
    }
}
