/*
 * Reads, or requests a change of, one of four system states: camera, inspection, production and
 * reference. CanReallyExecute checks and splits the arguments, then Execute sends the call to Get
 * or Set. Set builds a SystemStates request in which only the named state carries a value and the
 * rest are DontChange. It passes the request to TubeScanMain, then answers with Get. Any exception
 * on this path is caught and returned as text along with the help.
 */
using JalbeNix.ServiceRegistry.ServiceContracts;
using JalbeNix.TelnetCommandServer;
using JalbeNix.ServiceRegistry;
using System;
using System.Text.RegularExpressions;

namespace TubeScan.Commands
{
    public partial class ChangeStateCommand : Command
    {
        private const string COMMAND = "state";

        /// <summary>
        /// Matches, for example, "set camera On". The words are separated by non-word characters,
        /// and the request word may be empty, which only get accepts.
        /// </summary>
        private static readonly Regex COMMAND_REGEX = new Regex(@"^(?<subcommand>get|set)\W+(?<statename>\w+)\W*(?<request>\w*)$");
        
        public ChangeStateCommand() : base(COMMAND, COMMAND_REGEX )
        {
        }

        /// <summary>
        /// Returns false when the pattern fails, when get has no state name, or when the request
        /// after set does not parse as a SystemState.
        /// </summary>
        public bool CanReallyExecute(string args, out string subcommand, out string stateName, out SystemState request)
        {
            Match match = COMMAND_REGEX.Match(args);
            // Names are lowercased so they compare with the lowercase case labels in Get and Set:
            // "Camera" becomes "camera".
            subcommand = match.Groups["subcommand"].Value.ToLower();
            stateName = match.Groups["statename"].Value.ToLower();
            request = SystemState.Off;
            
            if (match.Success)
            {
                switch (subcommand)
                {
                    case "get":
                        return !string.IsNullOrWhiteSpace(stateName);
                    case "set":
                        // This Enum.TryParse overload is case-sensitive, so the request must match
                        // the member's spelling, such as On or Off.
                        return Enum.TryParse(match.Groups["request"].Value, out request);
                }
            }

            return false;
        }

        /// <summary>
        /// The state of camera, inspection, production or reference as On or Off.
        /// </summary>
        public string Get(string stateName)
        {
            // Each state comes from a different source. A service missing from the registry reads
            // as Off through the null-conditional and "?? false".
            bool on;
            switch (stateName)
            {
                case "camera":
                    on = Brilato.Core.tsProductionData.Instance.CameraAcquisitionEnabled;
                    break;
                case "inspection":
                    on = (ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.Inspection] as IInspectionService)?.InspectionEnabled ?? false;
                    break;
                case "production":
                    on = (ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.QLinkProduction] as IQLinkProductionService)?.IsInProduction ?? false;
                    break;
                case "reference":
                    on = (ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.ReferenceImage] as IReferenceImageService)?.ReferenceImagePresent ?? false;
                    break;
                default:
                    return GetHelp();
            }
            // Example reply: "result: inspection On".
            return $"result: {stateName} {(on ? SystemState.On : SystemState.Off)}";
        }

        public string Set(string statename, SystemState request)
        {
            var requests = new SystemStates();
            // Every state starts as DontChange, so the request changes only the one named below.
            requests.Camera = requests.Inspection = requests.Production = requests.Reference = SystemState.DontChange;
            switch (statename)
            {
                case "camera":
                    requests.Camera = request;
                    break;
                case "inspection":
                    requests.Inspection = request;
                    break;
                case "production":
                    requests.Production = request;
                    break;
                case "reference":
                    requests.Reference = request;
                    break;
                default:
                    return GetHelp();
            }

            TubeScanMain.Instance.OnSystemStateChangeRequested(requests);
            // Reports the state as read right after the change request returns.
            return Get(statename);
        }

        public override string Execute(ICommandClient cli, string command, string args)
        {
            try
            {
                if (!CanReallyExecute(args, out var subcommand, out var stateName, out SystemState request))
                    return GetHelp();

                switch (subcommand)
                {
                    case "set":
                        return Set(stateName, request);
                    case "get":
                        return Get(stateName);
                    default:
                        return GetHelp();
                }
            }
            catch (Exception e)
            {
                // Errors from the services or the state change reach the client as text and are
                // not rethrown.
                return e.Message + Environment.NewLine + GetHelp();
            }
        }

        public override string GetHelp()
        {
            var states = "(<Camera> | <Reference> | <Inspection> | <Production>)";
            var requests = "(<Off> | <On>)";
            return "state gets or set the current system state" + Environment.NewLine +
                $"Usage: state get {states} # get current system state" + Environment.NewLine +
                $"       state set {states} {requests} # set current system state";
        }
    }
}
