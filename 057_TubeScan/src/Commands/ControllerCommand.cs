/*
 * Turns text subcommands into calls on the IO control service. These cover pin pulls and clear
 * masks, the encoder multiplier and direction, flash durations, stripe height, trigger and mode
 * switches, raw test bytes and version info. The fourteen patterns are joined into one
 * alternation. Execute switches on the shared subcmd group and reads its arguments from the groups
 * of the alternative that matched. Pin lists and register names are parsed into the IOPins and
 * TimeRegister enums before anything is sent. Each reply echoes the value applied, or the one the
 * service returned.
 */
using JalbeNix.ServiceRegistry;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using JalbeNix.CameraLogic;
using JalbeNix.Controller.Timing;
using JalbeNix.Controller.Contracts;
using JalbeNix.TelnetCommandServer;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeScan.Commands
{
    internal class ControllerCommand : Command
    {
        private const string COMMAND = "controller";

        /// <summary>
        /// Signals are IOPins names separated by |, and the list runs to the end of the line.
        /// </summary>
        private const string CMD_PULL          = @"(?<subcmd>pull)\s+(?<updown>up|down)\s+(?<signals>.+)\s*$";
        private const string CMD_CLEAR_IO      = @"(?<subcmd>cleario)\s*$";
        private const string CMD_VERSION       = @"(?<subcmd>version)\s*$";
        /// <summary>
        /// The signal list is optional; without it the mask is reset, as ClearMask shows.
        /// </summary>
        private const string CMD_CLEAR_MASK    = @"(?<subcmd>clearmask)(?:\s+(?<signals>.*))?\s*$";
        /// <summary>
        /// Only multipliers 0 to 3 pass the pattern, so int.Parse in Execute cannot fail.
        /// </summary>
        private const string CMD_MULTIPLIER    = @"(?<subcmd>setmultiplier)\s+(?<mult>[0123])\s*$";
        private const string CMD_SW_TRIGGER    = @"(?<subcmd>swtrigger)\s+(?<freq>\d+)\s*$";
        /// <summary>
        /// Two bytes, each given as exactly two hex digits.
        /// </summary>
        private const string CMD_TEST          = @"(?<subcmd>test)\s+(?<b1>[\dabcdefABCDEF]{2})\s+(?<b2>[\dabcdefABCDEF]{2})\s*$";
        private const string CMD_TRIGGER       = @"(?<subcmd>globaltrigger)\s+(?<val>true|false)\s*$";
        /// <summary>
        /// The ev group is either the word EagleView or empty, and a non-empty capture selects the
        /// EagleView variant in Flash.
        /// </summary>
        private const string CMD_FLASH         = @"(?<subcmd>flash)\s+(?<micros>\d+)\s+(?<register>FrontLight|UVLight|BackLight1|BackLight2)\s*(?<ev>EagleView|)\s*$";
        private const string CMD_BIDI          = @"(?<subcmd>bidi)\s+(?<val>true|false)\s*$";
        private const string CMD_EV            = @"(?<subcmd>ev)\s+(?<val>true|false)\s*$";
        private const string CMD_STRIPE_HEIGHT = @"(?<subcmd>stripeheight)\s+(?<val>\d+)\s*$";
        private const string CMD_CP            = @"(?<subcmd>cp)\s+(?<val>true|false)\s*$";
        private const string CMD_DIRECTION     = @"(?<subcmd>direction)\s+(?<val>forward|reverse)\s*$";

        /// <summary>
        /// The group names subcmd, val and signals each appear in several alternatives. .NET allows
        /// this, and each name then holds what the matched alternative captured. Every alternative
        /// ends with \s*$, so anything but whitespace after the arguments makes it fail.
        /// </summary>
        private static Regex COMMAND_EXPRESSION = new Regex(string.Join(@"|",
                                                                        CMD_PULL,
                                                                        CMD_CLEAR_IO,
                                                                        CMD_VERSION,
                                                                        CMD_MULTIPLIER,
                                                                        CMD_TEST,
                                                                        CMD_CLEAR_MASK,
                                                                        CMD_TRIGGER,
                                                                        CMD_FLASH,
                                                                        CMD_BIDI,
                                                                        CMD_EV,
                                                                        CMD_STRIPE_HEIGHT,
                                                                        CMD_CP,
                                                                        CMD_DIRECTION,
                                                                        CMD_SW_TRIGGER
        ));

        /// <summary>
        /// Looked up on each access, so every call goes to the service registered at that moment.
        /// </summary>
        private IIOControlService IOControlService => ServiceExtensions.Services[ServiceType.IOControl] as IIOControlService;

        public ControllerCommand() : base(COMMAND, COMMAND_EXPRESSION)
        {
        }

        public override string Execute(ICommandClient client, string command, string args)
        {
            // With no match, subcmd is empty and the default case returns help.
            Match match = COMMAND_EXPRESSION.Match(args);

            string subcommand = match.Groups["subcmd"].Value;
            switch (subcommand)
            {
                case "pull":
                    return Pull(match);
                    
                case "clearmask":
                    return ClearMask(match);
                
                case "cleario":
                    // Clears the IOs, except any pins excluded by the mask set with clearmask.
                    IOControlService.ClearIO(true);
                    return "cleared";
                    
                case "setmultiplier":
                    var mult = int.Parse(match.Groups["mult"].Value);
                    IOControlService.SetEncoderMultiplier(mult);
                    return $"Set encoder multiplier to {mult}";

                case "test":
                    // Hex pairs become bytes: "ff 0A" sends 255 and 10 and replies "sent data ff
                    // a".
                    byte b1 = (byte) Convert.ToInt32(match.Groups["b1"].Value, 16);
                    byte b2 = (byte) Convert.ToInt32(match.Groups["b2"].Value, 16);
                    IOControlService.SendTestData(b1, b2);
                    return $"sent data {b1:x} {b2:x}";
                    
                case "swtrigger":
                    var freq = int.Parse(match.Groups["freq"].Value);
                    // The reply shows the value SetSoftwareTrigger returns, not the requested
                    // frequency.
                    return $"Frequency: {IOControlService.SetSoftwareTrigger(freq)}";


                case "flash":
                    return Flash(match);

                case "stripeheight":
                    var height = int.Parse(match.Groups["val"].Value);
                    // As with swtrigger, the reply shows the service's return value.
                    return $"StripeHeight: {IOControlService.SetStripeHeight(height)}";
                    
                case "globaltrigger":
                    // The pattern admits only lowercase true or false, so this comparison is an
                    // exact match with "true".
                    var trig = match.Groups["val"].Value.ToLowerInvariant() == "true";
                    IOControlService.SetGlobalTrigger(trig);
                    return $"GlobalTrigger: {trig}";
                    
                case "bidi":
                    var bidi = match.Groups["val"].Value.ToLowerInvariant() == "true";
                    IOControlService.SetBidirectionalMode(bidi);
                    return $"Bidi: {bidi}";
                    
                case "ev":
                    var ev = match.Groups["val"].Value.ToLowerInvariant() == "true";
                    IOControlService.SetEVMode(ev);
                    return $"EagleView: {ev}";

                case "cp":
                    var cp = match.Groups["val"].Value.ToLowerInvariant() == "true";
                    IOControlService.SetCPMode(cp);
                    return $"CP: {cp}";
                    
                case "direction":
                    // Forward becomes true and reverse false for SetEncoderDirection.
                    var dir = match.Groups["val"].Value.ToLowerInvariant() == "forward";
                    IOControlService.SetEncoderDirection(dir);
                    return "Direction: " + (dir ? "forward" : "reverse");
                case "version":
                    // Version info is read only when the controller reports read support. Both
                    // failure cases still return a serialized ControllerInfos with only Error set.
                    if (IOControlService.GetController().ReadSupported)
                    {
                        // A null ControllerInfos is answered with an error object instead of a
                        // serialized null.
                        var infos = ControllerConfigurator.ControllerInfos;
                        if (infos != null)
                        {
                            return @"result: {" +
                                   Newtonsoft.Json.JsonConvert.SerializeObject(infos) +
                                   "}";
                        }

                        return @"result: {" +
                               Newtonsoft.Json.JsonConvert.SerializeObject(new ControllerInfos{Error = "Couldn't read controller version."}) +
                               "}";
                    }
                    else
                    {
                        return @"result: {" +
                               Newtonsoft.Json.JsonConvert.SerializeObject(new ControllerInfos{Error = "Controller doesn't support version info."}) +
                               "}";
                    }
                default:
                    return GetHelp();
            }
        }

        private string ClearMask(Match match)
        {
            // RemoveEmptyEntries turns an absent or empty signal list into no pins. The mask then
            // stays default(IOPins), and sending that value clears the mask.
            string[] pins = match.Groups["signals"].Value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            IOPins mask = default(IOPins);
            foreach (var pin in pins)
            {
                try
                {
                    // The first name that fails to parse returns an error before
                    // SetClearIOIgnoreMask runs, so a list that is only partly valid changes
                    // nothing.
                    var ioPin = (IOPins) Enum.Parse(typeof(IOPins), pin);
                    mask |= ioPin;
                }
                catch
                {
                    return "Unknown Pin: " + pin;
                }
            }

            IOControlService.SetClearIOIgnoreMask(mask);

            return $"set clear mask to: {mask}";
        }

        private string Pull(Match match)
        {
            // Split keeps empty entries, so a doubled separator such as "A||B" yields an empty
            // name. Enum.Parse rejects it, and the reply is "Unknown Pin: " with nothing sent.
            string[] pins = match.Groups["signals"].Value.Split('|');
            IOPins io = default(IOPins);
            foreach (var pin in pins)
            {
                try
                {
                    IOPins ioPin = (IOPins) Enum.Parse(typeof(IOPins), pin);
                    // The pins are OR-ed into one flags value, so all of them go out in a single
                    // SetIO call.
                    io |= ioPin;
                }
                catch
                {
                    return "Unknown Pin: " + pin;
                }
            }

            string updown = match.Groups["updown"].Value.ToLowerInvariant();
            // The pattern already limits updown to up or down; any other value would get the help
            // reply.
            if (updown == "up" || updown == "down")
            {
                // Up passes true and down false, and Refresh(true) follows the SetIO call.
                IOControlService.SetIO(io, updown == "up", false);
                IOControlService.Refresh(true);
                return $"Pins ({io}) are now {updown}";
            }

            return GetHelp();
        }

        private string Flash(Match match)
        {
            TimeRegister register = default(TimeRegister);
            try
            {
                // The pattern admits only four register names, so this catch runs only for a name
                // that is not a TimeRegister member.
                register = (TimeRegister) Enum.Parse(typeof(TimeRegister), match.Groups["register"].Value);
            }
            catch
            {
                return "Unknown Register: " + match.Groups["register"].Value;
            }

            bool ev = !string.IsNullOrWhiteSpace(match.Groups["ev"].Value);
            // Microseconds are parsed as a double and converted with FromMicrons. The reply
            // converts back with ToMicrons, so it shows the duration that was passed to
            // SetDuration.
            var duration = double.Parse(match.Groups["micros"].Value).FromMicrons();
            IOControlService.SetDuration(register, ev, duration);
            return $"Duration {register}{(ev ? " EV" : "")}: {duration.ToMicrons()}";
        }

        public override string GetHelp()
        {
            return "controller sends commands to the controller" + Environment.NewLine +
                   "Usage: controller pull up|down Signal0|...|Signal9 #pulls up or down the given signals" + Environment.NewLine +
                   "       controller clearmask Signal0|...|Signal9 #disables clearing of the given pins, calling without any Signal clears the mask" + Environment.NewLine +
                   "       controller cleario #clears IOs according to current clear mask" + Environment.NewLine +
                   "       controller version #returns all version information" + Environment.NewLine +
                   "       controller test hex1 hex2 #send the given bytes to the controller" + Environment.NewLine +
                   "       controller setmultiplier <0|1|2|3> #set encoder multiplier" + Environment.NewLine +
                   "       controller flash <duration micros> <FrontLight|UVLight|BackLight1|BackLight2> [EagleView] #set flash duration" + Environment.NewLine +
                   "       controller stripeheight <pulses> #set stripe height in encoder pulses" + Environment.NewLine +
                   "       controller swtrigger <frequency> #set software trigger frequency" + Environment.NewLine +
                   "       controller globaltrigger <true|false> #enable/diable global trigger" + Environment.NewLine +
                   "       controller bidi <true|false> #set bidi mode" + Environment.NewLine +
                   "       controller ev <true|false> #set eagle view mode" + Environment.NewLine +
                   "       controller cp <true|false> #set cp mode" + Environment.NewLine +
                   "       controller direction <forward|reverse> #set encoder direction";
        }
    }
}
