/*
 * Injects a digital-input interrupt from a text command. It parses a one-digit channel and a value
 * of 0 or 1, wraps the value as a single byte in a snap event, and calls DigitalIO's interrupt
 * handler as the device would.
 */
using Automation.BDaq;
using JalbeNix.TelnetCommandServer;
using System;
using System.Text.RegularExpressions;

namespace JalbeNix.DigitalIO
{
    public class FakeInputSignalCommand : Command
    {
        private const string COMMAND = "fakeinputsignal";
        private static readonly Regex COMMAND_REGEX = new Regex(@"\s*(?<channel>\d)\s+(?<value>0|1)");

        public FakeInputSignalCommand() : base(COMMAND, COMMAND_REGEX, false) { }

        public override string Execute(ICommandClient cli, string command, string args)
        {
            var match = COMMAND_REGEX.Match(args);
            // Unmatched arguments leave the groups empty, so int.Parse throws; the pattern limits
            // the channel to 0-9.
            var channel = int.Parse(match.Groups["channel"].Value.Trim());
            var value = byte.Parse(match.Groups["value"].Value.Trim());
            var interruptArgs = new DiSnapEventArgs(channel, new byte[] { value });
            DigitalIO.OnInterrupt(null, interruptArgs);
            // The reply only reports whether the channel exists in the pin list; the handler has
            // been called either way.
            return DigitalIO.Settings.PinConfigs.Count > channel
                ? "result: { true }"
                : "result: { false } ";
        }

        public override string GetHelp()
        {
            return "Usage: fakeinputsignal <channel> <value> # trigger signal for channel with the given value (0 or 1)";
        }
    }
}
