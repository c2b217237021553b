/*
 * Telnet command that lets an operator preset the result of a later camera wait. It maps a result
 * name to its integer code, collects capture-status flags when that code is 3, and leaves the pair
 * in the static CameraResults. Called with no arguments, it instead lists the accepted names.
 */
using JalbeNix.TelnetCommandServer;
using System;
using System.Collections.Generic;
using static uEye;
using static TubeHardware.nqEyeStatus;

namespace TubeHardware
{
    public class OverwriteCameraResultCommand : Command
    {
        private const string COMMAND = "OverwriteCameraResult";

        /// <summary>
        /// Names are matched case-sensitively against the first argument. Only the entry mapped to
        /// 3 (IS_CAPTURE_STATUS) makes the remaining arguments count as flags.
        /// </summary>
        public Dictionary<string, Int32> m_ErrorValues = new Dictionary<string, Int32>()
        {
            {"IS_TIMED_OUT" , 122},
            {"IS_SUCCESS" , 0},
            {"IS_NO_SUCCESS" , -1},
            {"IS_IO_REQUEST_FAILED" , 2},
            {"IS_INVALID_PARAMETER" , 125},
            {"IS_INVALID_MEMORY_POINTER" , 49},
            {"IS_CANT_COMMUNICATE_WITH_DRIVER" , 17},
            {"IS_CAPTURE_STATUS" , 3}
        };

        /// <summary>
        /// Null until a command succeeds, and each successful call replaces the previous pair. For
        /// example, "OverwriteCameraResult IS_TIMED_OUT" stores (122, IS_CAP_STATUS_NONE).
        /// </summary>
        public static (Int32 result, nqEyeStatusFlags flags)? CameraResults;

        public OverwriteCameraResultCommand() : base("OverwriteCameraResult", null, false)
        {
        }

        public override string Execute(ICommandClient cli, string command, string args)
        {
            if (string.IsNullOrWhiteSpace(args))
            {
                return "{ WaitForNextImageResults: {" + string.Join(", ", m_ErrorValues.Keys) + "}" + Environment.NewLine + 
                    "CaptureStatusResults: {" + string.Join(", ", Enum.GetNames(typeof(nqEyeStatus.nqEyeStatusFlags))) + "} }";
            }
            // Split with no separators breaks on whitespace. A leading space therefore makes the
            // first element empty, the lookup fails, and the command answers "result: false".
            string[] split = args.Split();

            Int32 errorValue;
            if (m_ErrorValues.TryGetValue(split[0], out errorValue))
            {
                nqEyeStatusFlags captureStatus = nqEyeStatusFlags.IS_CAP_STATUS_NONE;

                if (errorValue == 3)
                {
                    for (var i = 1; i < split.Length; i++)
                    {
                        // Flag names that do not parse are skipped without error. Parsed ones are
                        // OR-combined onto the NONE start value.
                        if (Enum.TryParse<nqEyeStatusFlags>(split[i], out var newStatus))
                        {
                            captureStatus |= newStatus;
                        }
                    }
                }

                CameraResults = (errorValue, captureStatus);
                return "result: true";
            }
            else
            {
                return "result: false";
            }
        }

        public override string GetHelp()
        {
            return "OverwriteCameraResult Overwrites the next camera result with the given value" + Environment.NewLine +
                "Usage: OverwriteCameraResult <WaitForNextImageResult> [<CaptureStatusFlags>]" + Environment.NewLine + "Usage: OverwriteCameraResult # lists the possible values";
        }
    }
}
