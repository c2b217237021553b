/*
 * Answers "resumecamera" by calling the main application's resume method with true, and always
 * replies "result: True" because the call's outcome is not inspected.
 */
using JalbeNix.TelnetCommandServer;

namespace TubeScan.Commands {
    public class ResumeCameraCommand : Command {

        private const string COMMAND = "resumecamera";

        public ResumeCameraCommand() : base(COMMAND) {
        }

        public override string Execute(ICommandClient cli, string command,  string args) {
            TubeScanMain.Instance.tf_ResumeSystem(true);
            return $"result: {true}";
        }
        public override string GetHelp() {
            return $"resumecamera # resumes the camera thread / starts image acquisition";
        }


    }
}
