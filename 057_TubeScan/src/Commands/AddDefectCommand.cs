/*
 * Parses "defect add" and "defect clear" arguments from a command connection and keeps the
 * resulting defects in one static collection guarded by a lock. For "add", the width and height
 * are divided by the hardware setting StripeCameraResolutionMM and rounded up to whole numbers.
 * Two wider patterns are then tried to pick up an optional X, Y and hex color. "clear" empties the
 * same collection. Defect holds the parsed values, and DefectCollection gives readers a snapshot
 * array instead of the live list.
 */
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;
using TubeContracts.Configuration;
using JalbeNix.ServiceRegistry;
using JalbeNix.TelnetCommandServer;
using System.Drawing;
using TubeContracts.Hardware;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeScan.Commands
{
    internal class AddDefectCommand : Command
    {
        protected const string COMMAND = "defect";

        public AddDefectCommand() : base(COMMAND, COMMAND_REGEX, false)
        { }

        /// <summary>
        /// Lets a subclass register under its own name and filter. Execute below still parses with
        /// COMMAND_REGEX, whatever filter is passed here.
        /// </summary>
        protected AddDefectCommand(string name, Regex argumentsFilter) : base(name, argumentsFilter, false)
        { }

        public override string Execute(ICommandClient cli, string command, string args)
        {
            // If the pattern does not match, subcmd is empty and the switch falls through to the
            // help text at the end.
            Match match = COMMAND_REGEX.Match(args);
            IHardwareSettings hwSettings = ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;

            string subcommand = match.Groups["subcmd"].Value;
            switch (subcommand)
            {
                case "add":
                    // Both sizes must parse as invariant-culture floats. The pattern also admits
                    // text such as "1.2.3", which fails here, reaches the break below and returns
                    // help.
                    if (double.TryParse(match.Groups["width"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var width) &&
                        double.TryParse(match.Groups["height"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var height))
                    {
                        // Dividing by the resolution turns the size into a count, and Ceiling
                        // rounds it up: width 1.2 with a resolution of 0.5 gives 2.4, stored as 3.
                        width  /= hwSettings.StripeCameraResolutionMM;
                        height /= hwSettings.StripeCameraResolutionMM;

                        // The pattern captured only digits here, with lane one or two digits and
                        // image a single 0 to 3.
                        int lane  = int.Parse(match.Groups["lane"].Value);
                        int image = int.Parse(match.Groups["image"].Value);
                        int mod   = int.Parse(match.Groups["mod"].Value);

                        // Offset is optional in the pattern, and an empty capture leaves it at 0.
                        int offset = 0;
                        if (!string.IsNullOrWhiteSpace(match.Groups["offset"].Value))
                            offset = int.Parse(match.Groups["offset"].Value);

                        Defect defect = new Defect
                        {
                            Offset = offset,
                            Mod    = mod,
                            Lane   = lane,
                            Image  = image,
                            Width  = (int) System.Math.Ceiling(width),
                            Height = (int) System.Math.Ceiling(height)
                        };

                        // The XY pattern extends the base one with optional digit runs, so it
                        // matches whenever the base did. X and Y are set only if both parse,
                        // otherwise they keep -1. With "add 0 1 2 2 10 3 40 50", offset is 3, X 40
                        // and Y 50. With only two trailing numbers, the first becomes the offset.
                        Match m3 = COMMAND_REGEX_XY.Match(args);
                        if (m3.Success)
                        {
                            if (int.TryParse(m3.Groups["x"].Value, out var x) &&
                                int.TryParse(m3.Groups["y"].Value, out var y))
                            {
                                defect.X = x;
                                defect.Y = y;

                                try
                                {
                                    // Color is read only when a # followed by three or six hex
                                    // digits ends the arguments. If the conversion throws, the
                                    // command returns help and the defect is not added.
                                    Match m4 = COMMAND_REGEX_XY_COLOR.Match(args);
                                    if (m4.Success)
                                    {
                                        defect.Color = new ColorConverter().ConvertFromString(m4.Groups["color"].Value) as
                                                           Color?;
                                    }
                                }
                                catch
                                {
                                    return GetHelp();
                                }
                            }
                        }

                        // The defect goes into the shared static collection, so every instance of
                        // this command and every reader of Defects sees it.
                        Defects.AddDefect(defect);

                        // The reply comes from Defect.ToString, which labels Width and Height as
                        // pixels.
                        return "result: " + defect;
                    }
                    break;
                // clear accepts nothing after it except trailing whitespace.
                case "clear":
                    Defects.Clear();
                    return "result: " + true;
            }

            return GetHelp();
        }

        public override string GetHelp()
        {
            return "defect adds a defect every (repeat + offset) % mod == 0 or clears the current defect list" + System.Environment.NewLine +
                   "Usage: defect add <lane> <image> <widthMM> <heightMM> <mod> [<offset>]" + System.Environment.NewLine +
                   "       defect clear";
        }

        /// <summary>
        /// One collection for the whole process, and all access to its list goes through its own
        /// lock.
        /// </summary>
        public static DefectCollection Defects = new DefectCollection();

        /// <summary>
        /// The pattern is not anchored at the start, so the match may begin anywhere in args.
        /// </summary>
        private static readonly Regex COMMAND_REGEX =
            new Regex(
                @"(?<subcmd>clear)\s*$|(?<subcmd>add)\s+(?<lane>\d{1,2})\s+(?<image>[0123])\s+(?<width>[\d\.]+)\s+(?<height>[\d\.]+)\s+(?<mod>\d+)\s*(?<offset>\d*)");
        private static readonly Regex COMMAND_REGEX_XY =
            new Regex(
                @"(?<subcmd>clear)\s*$|(?<subcmd>add)\s+(?<lane>\d{1,2})\s+(?<image>[0123])\s+(?<width>[\d\.]+)\s+(?<height>[\d\.]+)\s+(?<mod>\d+)\s*(?<offset>\d*)\s*(?<x>\d*)\s*(?<y>\d*)");
        /// <summary>
        /// Same as the XY pattern, plus a color group that must end the line.
        /// </summary>
        private static readonly Regex COMMAND_REGEX_XY_COLOR =
            new Regex(
                @"(?<subcmd>clear)\s*$|(?<subcmd>add)\s+(?<lane>\d{1,2})\s+(?<image>[0123])\s+(?<width>[\d\.]+)\s+(?<height>[\d\.]+)\s+(?<mod>\d+)\s*(?<offset>\d*)\s*(?<x>\d*)\s*(?<y>\d*)\s*(?<color>#(?:[0-9a-fA-F]{3}){1,2}$)");
    }

    /// <summary>
    /// Plain data for one defect. X and Y of -1 mean the command gave no position.
    /// </summary>
    public class Defect
    {
        public int Mod;
        public int Offset;
        public int Lane;
        public int Image;
        public int Width;
        public int Height;
        public int X = -1;
        public int Y = -1;
        /// <summary>
        /// Black unless a color was parsed. ToString casts it to a non-nullable Color to print its
        /// HTML form.
        /// </summary>
        public System.Drawing.Color? Color = System.Drawing.Color.Black;

        public override string ToString()
        {
            return $"Defect: Lane: {Lane}, Image: {Image}, Mod: {Mod}, Offset: {Offset}, Width: {Width}px, Height: {Height}px, X: {X}px, Y: {Y}px, Color: {System.Drawing.ColorTranslator.ToHtml((System.Drawing.Color)Color)}";
        }
    }

    /// <summary>
    /// A list shared between callers. m_Empty records whether it holds items and is changed under
    /// the same lock as the list.
    /// </summary>
    public class DefectCollection
    {
        private readonly List<Defect> m_Defects     = new List<Defect>();
        private readonly object       m_Lock        = new object();
        private          bool         m_Empty       = true;
        public           bool         IsEmpty       => m_Empty;
        internal         void         AddDefect(Defect def)
        {
            lock (m_Lock)
            {
                m_Defects.Add(def);
                m_Empty = false;
            }
        }

        public IEnumerable<Defect> GetDefects()
        {
            lock (m_Lock)
            {
                // ToArray copies under the lock, so the caller iterates a snapshot that later adds
                // or clears do not change.
                return m_Defects.ToArray();
            }
        }

        public void Clear()
        {
            lock (m_Lock)
            {
                m_Defects.Clear();
                m_Empty = true;
            }
        }
    }
}
