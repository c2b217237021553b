/*
 * Answers the telnet "getcounters" command by pulling the roll counter, lane and roll-counter
 * settings out of the shared service registry and formatting a plain-text report. An argument of
 * "clear" resets the repeat counters through the main application instance instead of reporting,
 * and a numeric argument narrows the report to an earlier repeat position. Repeat and label
 * figures are written as single values, while image figures are written as brace-enclosed,
 * comma-separated lists with one entry per lane. Each "Good" figure is derived by subtracting the
 * defective and not-inspected counts from the matching total.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using JalbeNix.ServiceRegistry;
using JalbeNix.TelnetCommandServer;

using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection.RollCounter;

namespace TubeScan.Commands {
    internal class GetCountersCommand : Command {

        private const string COMMAND = "getcounters";

        public GetCountersCommand() : base(COMMAND) {
        }

        public override string Execute(ICommandClient client, string command, string args) {
            var rollCounterReadService = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
            var laneService = ServiceExtensions.Services[ServiceType.Lane] as ILaneService;
            var rollCounterSettings = ServiceExtensions.Settings[SettingsType.RollCounter] as IRollCounterSettings;

            // "clear" is matched ignoring case and surrounding whitespace; any exception from the
            // reset is swallowed and answered as "result: False", and success gives "result:
            // True".
            if(args.Trim().ToLower() == "clear") {
                try {
                    TubeScanMain.Instance.RepeatCountResetEventHandler(false, false);
                    return $"result: {true}";
                }
                catch {
                    return $"result: {false}";
                }
            }

            // The repeat count of this snapshot is the default position for every later query and
            // the upper bound for a requested position.
            var counters = rollCounterReadService.GetCounter(true);
            var repeatCount = counters.GetRepeatCount();

            // A numeric argument replaces the position only when it lies in 1 through the current
            // repeat count; with 500 repeats, "getcounters 120" reports at 120, while "0" or "600"
            // returns the help text. Empty or other non-numeric text reports at the current
            // position.
            if(int.TryParse(args.Trim(), out int rc)) {
                if(rc > 0 && rc <= repeatCount) {
                    repeatCount = rc;
                }
                else {
                    return GetHelp();
                }
            }

            var numLane = laneService.LaneCount;

            var filter = rollCounterSettings.TubeScanCounterFilter;

            StringBuilder sb = new StringBuilder();

            // reports
            sb.AppendLine($"RepeatCount: {repeatCount}");
            // Good repeats are the remainder after defects and uninspected repeats; for example,
            // 120 repeats with 5 defective and 3 not inspected prints "GoodRepeats: 112".
            var defectiveReps = counters.GetDefectiveRepeatCount(false, filter, repeatCount);
            var notInspectedReps = counters.GetNotInspectedRepeatCount(repeatCount);
            sb.AppendLine($"GoodRepeats: {repeatCount - defectiveReps - notInspectedReps}");
            sb.AppendLine($"DefectiveRepeats: {defectiveReps}");
            sb.AppendLine($"NotInspectedRepeats: {notInspectedReps}");


            var labelCount = counters.GetLabelCount(repeatCount);
            var defectiveLabels = counters.GetDefectiveLabelCount(false, filter, repeatCount);
            var notInspectedLabels = counters.GetNotInspectedLabelCount(repeatCount);
            sb.AppendLine($"LabelCount: {labelCount}");
            sb.AppendLine($"GoodLabels: {labelCount - defectiveLabels - notInspectedLabels}");
            sb.AppendLine($"DefectiveLabels: {defectiveLabels}");
            sb.AppendLine($"NotInspectedLabels: {notInspectedLabels}");


            // The image total is fetched once outside the lane loop, so every lane entry in
            // ImageCount carries the same value; only the defective and not-inspected figures are
            // queried per lane.
            var imageCount = counters.GetImageCountOfLane(repeatCount);

            List<int> imageCounts = new List<int>();
            List<int> goodImageCounts = new List<int>();
            List<int> defectiveImageCounts = new List<int>();
            List<int> notInspectedImageCounts = new List<int>();

            // Lanes run from 0 to LaneCount - 1; with zero lanes all four lists stay empty and
            // each line prints as "{}".
            for(int lane = 0; lane < numLane; lane++) {
                var defectiveImages = counters.GetDefectiveImageCountOfLane(lane, false, filter, repeatCount);
                var notInspectedImages = counters.GetNotInspectedImageCountOfLane(lane, repeatCount);

                imageCounts.Add(imageCount);
                goodImageCounts.Add(imageCount - defectiveImages - notInspectedImages);
                defectiveImageCounts.Add(defectiveImages);
                notInspectedImageCounts.Add(notInspectedImages);
            }

            // The tripled braces emit one literal brace on each side of the joined list, giving
            // for example "ImageCount: {300, 300, 300}".
            sb.AppendLine($"ImageCount: {{{string.Join<int>(", ", imageCounts)}}}");
            sb.AppendLine($"GoodImages: {{{string.Join<int>(", ", goodImageCounts)}}}");
            sb.AppendLine($"DefectiveImages: {{{string.Join<int>(", ", defectiveImageCounts)}}}");
            sb.AppendLine($"NotInspectedImages: {{{string.Join<int>(", ", notInspectedImageCounts)}}}");

            return sb.ToString();
        }

        public override string GetHelp() {
            return "getcounters returns the counters from the current or given position or clears the counters" + System.Environment.NewLine +
                "Usage: getcounters [<at repeat count>] # returns the counters from the current or given position" + System.Environment.NewLine +
                "       getcounters clear # reset counters";
        }
    }
}
