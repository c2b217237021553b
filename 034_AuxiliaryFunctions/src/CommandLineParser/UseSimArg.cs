/*
 * Interprets the simulation switch on demand. Reading UseSimulation strips quotes from the film
 * path, checks that the file exists, and fills SimulationMetaData through FileNameParser.Read or
 * from a numeric width argument. A successful read is cached in a static flag, so later reads skip
 * the parsing. WidthInPixel returns the stored width only while the switch is set, and it sees
 * parsed data only after UseSimulation has been read.
 */
using System;
using System.IO;
using AuxiliaryFunctions.Simulation;

namespace AuxiliaryFunctions.CommandLineParser
{
    public static class UseSimArg
    {
        static bool s_UseSim = false;

        public static bool UseSimulation
        {
            get
            {
                if (!s_argument.IsSet)
                    return false;

                if (s_UseSim)
                    return true;

                // Strips at most one leading and one trailing quote of either kind, then trims, so
                // ' film.raw' becomes film.raw. FileName is assigned even when a later step
                // throws.
                FileName = s_argument.Values[0];
                if (FileName.StartsWith("\"") || FileName.StartsWith("'"))
                    FileName = FileName.Substring(1);

                if (FileName.EndsWith("\"") || FileName.EndsWith("'"))
                    FileName = FileName.Substring(0, FileName.Length - 1);

                FileName = FileName.Trim();

                if (File.Exists(FileName))
                {
                    if (FileNameParser.Read(FileName, out MetaData instance))
                        SimulationMetaData = instance;
                    else
                    {
                        // Index 2 is tried before index 1, so with three values the third one
                        // wins. A missing or non-numeric entry falls through to the next, and the
                        // other fields of SimulationMetaData keep their defaults.
                        if ((s_argument.Values.Length > 2 && int.TryParse(s_argument.Values[2], out int width))
                            || (s_argument.Values.Length > 1 && int.TryParse(s_argument.Values[1], out width)))
                            SimulationMetaData.Width = width;
                        else
                            throw new ArgumentException("Simulation command line wrong");
                    }

                    // Only success sets the cache, so a failing setup throws again on every read.
                    s_UseSim = true;
                    return true;
                }
                else
                    throw new ArgumentException("Simulation film '" + FileName + "' does not exist!");
            }
        }

        public static MetaData SimulationMetaData { get; private set; } = new MetaData();

        public static int WidthInPixel
        {
            get
            {
                if (!s_argument.IsSet)
                    return 0;
                return SimulationMetaData.Width;
            }
        }

        public static string FileName { get; set; } = string.Empty;

        /// <summary>
        /// Looked up on every access rather than stored, so it always reads the current
        /// Arguments.Instance.
        /// </summary>
        static IArgument s_argument => Arguments.Instance[TubeScanArguments.UseSim];
    }
}
