/*
 * Dispatches the "lanes" telnet subcommands against the lane service in the registry. These
 * subcommands set or clear lanes, move or remove view dividers, and print details of a single web,
 * inspection or view lane, a divider, or the overall lane limits. One regular expression with
 * alternatives decides which subcommand matched and captures its count, width, left, index or
 * delta groups, and Execute switches on the captured subcommand name and parses those groups.
 * Changing subcommands answer "result: " with the resulting lane count or divider screen position,
 * informational ones answer with "Name: value" lines, and out-of-range indices or unmatched input
 * return the help text.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using JalbeNix.ServiceRegistry;
using JalbeNix.TelnetCommandServer;

using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;

namespace TubeScan.Commands {

    internal class LanesCommand : Command {

        private const string COMMAND = "lanes";
        /// <summary>
        /// Alternatives share group names, so only the groups of the alternative that matched hold
        /// values. The count-only and count-plus-width "set" forms are anchored at the end, so "set
        /// 4 200 -10" falls through to the third form. Width and left accept digits and dots, left
        /// may carry one leading minus, and deltas are signed integers.
        /// </summary>
        private static Regex COMMAND_EXPRESSION = new Regex(@"(?<subcmd>set)\s+(?<count>\d+)\s*$|"               +
            @"(?<subcmd>set)\s+(?<count>\d+)\s+(?<width>[\d\.]+)\s*$|(?<subcmd>set)\s+(?<count>\d+)\s+(?<width>[\d\.]+)\s+(?<left>\-{0,1}[\d\.]+)|"  +
            @"(?<subcmd>clear|info)|(?<subcmd>removedivider|weblane|inspectionlane|viewlane|divider)\s+(?<index>\d+)|"     +
            @"(?<subcmd>movedivider)\s+(?<index>\d+)\s+(?<delta>\-{0,1}[\d]+)|(?<subcmd>movedividers)\s+(?<delta>\-{0,1}[\d]+)");

        public LanesCommand() : base(COMMAND, COMMAND_EXPRESSION, true) {
        }

        public override string Execute(ICommandClient client, string command, string args) {
            // When nothing matches, the subcmd group is empty and the default branch returns the
            // help text.
            Match m = COMMAND_EXPRESSION.Match(args);
            string subCmd = m.Groups["subcmd"].Value;

            switch(subCmd) {
                case "set":
                    int count = int.Parse(m.Groups["count"].Value);
                    // Invariant culture makes the dot the decimal separator on any machine. A
                    // width that is present but unparsable, such as "1.2.3", is neither parsed nor
                    // blank and so ends in the help text.
                    if(double.TryParse(m.Groups["width"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double width)) {
                        if(double.TryParse(m.Groups["left"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double left)) {
                            // The call takes left before width, although the command line gives
                            // width before left.
                            LaneService.SetLanes(count, left, width);
                            return $"result: {LaneService.LaneCount}";
                        }
                        else if(string.IsNullOrWhiteSpace(m.Groups["left"].Value)) {
                            LaneService.SetLanes(count, width);
                            return $"result: {LaneService.LaneCount}";
                        }
                    }
                    else if(string.IsNullOrWhiteSpace(m.Groups["width"].Value)) {
                        LaneService.SetLanes(count);
                        return $"result: {LaneService.LaneCount}";
                    }
                    return GetHelp();
                case "clear":
                    LaneService.ClearLanes();
                    return $"result: {LaneService.LaneCount}";

                // Divider indices are accepted from 0 through LaneDividerCount inclusive.
                case "removedivider": {
                        var idx = int.Parse(m.Groups["index"].Value);
                        if(idx >= 0 && idx <= LaneService.LaneDividerCount) {
                            LaneService.GetViewLaneDivider(idx).Remove();
                            return $"result: {LaneService.LaneCount}";
                        }
                        return GetHelp();
                    }

                // MoveTogether is switched on only around the single Screen assignment on divider
                // 0 and is reset right after, so later single-divider moves run without it. With
                // divider 0 at 250 and delta -20, the reply is "result: 230".
                case "movedividers": {
                        var delta = int.Parse(m.Groups["delta"].Value);
                        var div = LaneService.GetViewLaneDivider(0);
                        var screen = div.Screen;
                        div.MoveTogether = true;
                        div.Screen = screen + delta;
                        div.MoveTogether = false;
                        return $"result: {LaneService.GetViewLaneDivider(0).Screen}";
                    }

                // The reply re-reads Screen after the assignment, so it shows the position the
                // divider actually holds rather than the computed screen + delta.
                case "movedivider": {
                        var delta = int.Parse(m.Groups["delta"].Value);
                        var idx = int.Parse(m.Groups["index"].Value);
                        if(idx >= 0 && idx <= LaneService.LaneDividerCount) {
                            var screen = LaneService.GetViewLaneDivider(idx).Screen;
                            LaneService.GetViewLaneDivider(idx).Screen = screen + delta;
                            return $"result: {LaneService.GetViewLaneDivider(idx).Screen}";

                        }
                        return GetHelp();

                    }
                // Web lanes are picked by list position, with indices accepted from 0 through
                // LaneCount inclusive.
                case "weblane": {
                        var idx = int.Parse(m.Groups["index"].Value);
                        if(idx >= 0 && idx <= LaneService.LaneCount) {
                            var lane = LaneService.GetWebLanes()[idx];
                            var sb = new System.Text.StringBuilder();

                            sb.AppendLine($"LeftMM: {lane.LeftMM}");
                            sb.AppendLine($"WidthMM: {lane.WidthMM}");
                            sb.AppendLine($"Enabled: {lane.Enabled}");
                            return sb.ToString();

                        }
                        return GetHelp();
                    }
                case "inspectionlane": {
                        var idx = int.Parse(m.Groups["index"].Value);
                        if(idx >= 0 && idx <= LaneService.LaneCount) {
                            // Inspection and view lanes are found by their Index property rather
                            // than by list position, taking the first one whose Index equals the
                            // requested value.
                            var lane = LaneService.GetInspectionLanes().FirstOrDefault(l => l.Index == idx);
                            var sb = new System.Text.StringBuilder();

                            sb.AppendLine($"LeftCam: {lane.LeftCam}");
                            sb.AppendLine($"WidthCam: {lane.WidthCam}");
                            sb.AppendLine($"Enabled: {lane.Enabled}");
                            return sb.ToString();

                        }
                        return GetHelp();
                    }
                case "viewlane": {
                        var idx = int.Parse(m.Groups["index"].Value);
                        if(idx >= 0 && idx <= LaneService.LaneCount) {
                            var lane = LaneService.GetViewLanes().FirstOrDefault(l => l.Index == idx);
                            var sb = new System.Text.StringBuilder();

                            sb.AppendLine($"LeftScreen: {lane.LeftScreen}");
                            sb.AppendLine($"WidthScreen: {lane.WidthScreen}");
                            sb.AppendLine($"Enabled: {lane.Enabled}");
                            return sb.ToString();

                        }
                        return GetHelp();
                    }
                case "divider": {
                        var idx = int.Parse(m.Groups["index"].Value);
                        if(idx >= 0 && idx <= LaneService.LaneDividerCount) {
                            var divider = LaneService.GetViewLaneDivider(idx);
                            var sb = new System.Text.StringBuilder();

                            sb.AppendLine($"Screen: {divider.Screen}");
                            sb.AppendLine($"Reference: {divider.Reference}");
                            sb.AppendLine($"Web: {divider.MM}");
                            return sb.ToString();

                        }
                        return GetHelp();
                    }

                // Limits come from the lane service except MaxLaneCount, which is read from the
                // lane divider settings. The mask is printed as uppercase hexadecimal, so a value
                // of 10 shows as "A".
                case "info": {
                        var sb = new System.Text.StringBuilder();

                        sb.AppendLine($"LaneCount: {LaneService.LaneCount}");
                        sb.AppendLine($"LaneDividerCount: {LaneService.LaneDividerCount}");
                        sb.AppendLine($"MaxLaneCount: {LaneDividerSettings.MaxNumberOfLanes}");
                        sb.AppendLine($"MinLeftMM: {LaneService.MinLeftMM}");
                        sb.AppendLine($"MaxRightMM: {LaneService.MaxRightMM}");
                        sb.AppendLine($"MinLeftCam: {LaneService.MinLeftCam}");
                        sb.AppendLine($"MaxRightCam: {LaneService.MaxRightCam}");
                        sb.AppendLine($"MinLeftScreen: {LaneService.MinLeftScreen}");
                        sb.AppendLine($"MaxRightScreen: {LaneService.MaxRightScreen}");
                        sb.AppendLine($"MinLaneWidthMM: {LaneService.MinLaneWidthMM}");
                        sb.AppendLine($"EnabledLanesMask: {LaneService.EnabledLanesMask:X}");
                        return sb.ToString();

                    }
                default:
                    return GetHelp();
            }
        }

        public override string GetHelp() {
            return "lanes changes or lists current lane configuration" + System.Environment.NewLine +
                "Usage: lanes set <count> [<width mm> [<left mm>]]" + System.Environment.NewLine +
                "       lanes clear" + System.Environment.NewLine +
                "       lanes removedivider <index>" + System.Environment.NewLine +
                "       lanes movedivider <index> <delta px>" + System.Environment.NewLine +
                "       lanes movedividers <delta px>" + System.Environment.NewLine +
                "       lanes info " + System.Environment.NewLine +
                "       lanes (<weblane>|<inspectionlane>|<viewlane>|<divider>) <index>";
        }

        /// <summary>
        /// Both properties resolve the registry on every access instead of caching, so each
        /// subcommand uses whichever instances are registered at that moment.
        /// </summary>
        static private ILaneService LaneService => ServiceExtensions.Services[ServiceType.Lane] as ILaneService;
        static private ILaneDividerSettings LaneDividerSettings => ServiceExtensions.Settings[SettingsType.LaneDivider] as ILaneDividerSettings;
    }
}
