/*
 * Answers the "getpadding" command with one camera's horizontal pixel layout for a named scan
 * mode, combining the scan-mode inspection settings with the stripe camera sensor width. The
 * result is a compact JSON object placed inside "result: {...}".
 */
using Newtonsoft.Json;

using Brilato.Core.InspectionConfig;

using JalbeNix.ServiceRegistry;
using JalbeNix.TelnetCommandServer;

using System.Text.RegularExpressions;

using TubeContracts.Configuration;

namespace TubeScan.Commands {
    public class GetPaddingCommand : Command {

        private const string COMMAND = "getpadding";
        /// <summary>
        /// The camera index is exactly one digit (0 to 9), followed by whitespace and a scan mode
        /// name without spaces.
        /// </summary>
        private static readonly Regex COMMAND_REGEX = new Regex(@"\s*(?<cameraindex>\d)\s+(?<scanmode>\S+)");

        public GetPaddingCommand() : base(COMMAND, COMMAND_REGEX) {
        }

        /// <summary>
        /// Json.NET serialises these public fields in declaration order: Left, Right, SensorWidth.
        /// </summary>
        public struct Padding {
            public int Left ;
            public int Right;
            public int SensorWidth ;
        }

        public override string Execute(ICommandClient cli, string command,  string args) {
            Match m = COMMAND_REGEX.Match(args);
            var cameraIndex = System.Convert.ToInt32(m.Groups["cameraindex"].Value.Trim());
            var scanMode = m.Groups["scanmode"].Value.Trim();

            var mode = ScanModeInspectionSetting[scanMode];

            // Right is what remains of the sensor after the left padding and the used pixels; a
            // 4096 px sensor with 100 px left padding and 3800 used pixels gives Right = 196.
            var padding = new Padding {
                Left = mode.LeftPaddings[cameraIndex],
                SensorWidth = StripeCameraSettings.StripeCameraSensorWidthPX,
                Right = StripeCameraSettings.StripeCameraSensorWidthPX - mode.LeftPaddings[cameraIndex] - mode.StripeWidthNumberOfUsedPixels[cameraIndex]
            };

            // The JSON already carries its own braces, so the output is doubly wrapped, e.g.
            // result: {{"Left":100,"Right":196,"SensorWidth":4096}}.
            string ret = $"result: {{{JsonConvert.SerializeObject(padding, Formatting.None)}}}";
            return ret;
        }


        public override string GetHelp() {
            return "getpadding returns left padding, used pixels and sensor width" + System.Environment.NewLine +
                $"Usage: getpadding <cameraindex> <scanmode> # get padding";
        }

        static private ScanModeInspectionSettings ScanModeInspectionSetting => ServiceExtensions.Settings[SettingsType.ScanModeInspection] as ScanModeInspectionSettings;
        static private IStripeCameraSettings StripeCameraSettings => ServiceExtensions.Settings[SettingsType.StripeCamera] as IStripeCameraSettings;
    }
}
