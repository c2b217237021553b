/*
 * Answers "pausecamera" by pausing acquisition through the main application and replying whether
 * it had been running before the call.
 */
using JalbeNix.TelnetCommandServer;


namespace TubeScan.Commands {
    public class PauseCameraCommand : Command {

        private const string COMMAND = "pausecamera";

        public PauseCameraCommand() : base(COMMAND) {
        }

        public override string Execute(ICommandClient cli, string command,  string args) {
            var wasRunning = TubeScanMain.Instance.tf_PauseSystem();
            return $"result: {wasRunning}";
        }
        /// <summary>
        /// The second help line is indented by the command length plus three (11 + 3 = 14 spaces),
        /// so its text lines up under the text after "pausecamera # ".
        /// </summary>
        public override string GetHelp() {
            return $"pausecamera # pauses the camera thread / stops image acquisition" + System.Environment.NewLine +
                $"{new string(' ', COMMAND.Length + 3) }returns true if acquisition was running";
        }


    }
}
