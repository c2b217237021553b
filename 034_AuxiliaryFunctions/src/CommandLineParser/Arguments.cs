/*
 * Parses switch-style command-line arguments that begin with "/" against a set of registered
 * names, each compiled into a case-insensitive regular expression anchored at its start. Arguments
 * keeps one Argument per name, and EvaluateArguments walks the array, offering the token at the
 * current index to every registered Argument and skipping tokens that none of them claims. An
 * Argument either takes a fixed number of following tokens as sub-arguments or, if its pattern has
 * capture groups, fills its values from those groups. After parsing, a set Help or Version switch
 * prints to the console, waits for a key and ends the process; the version text comes from
 * attributes of the entry assembly, including BuildInfoAttribute.
 */
using System;
using System.Linq;
using NLog;
using System.Reflection;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using AuxiliaryFunctions.IO;

namespace AuxiliaryFunctions.CommandLineParser
{
    /// <summary>
    /// Holds one registered switch: its compiled pattern, the values it captured and whether it has
    /// been seen. Once IsSet is true nothing here resets it.
    /// </summary>
    public class Argument : IArgument
    {
        /// <summary>
        /// Sized at construction to the capture-group count or the sub-argument count; Consume
        /// fills it in place.
        /// </summary>
        private string[] values;
        /// <summary>
        /// Zero for pattern arguments; a positive value means that many tokens after the switch are
        /// taken verbatim.
        /// </summary>
        private int subArgumentCount;
        private Regex expression;
        private Logger logger;

        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <param name="name">the name of the option</param>
        public Argument(string name, bool log = true)
        {
            if (log)
            {
                logger = s_logger;
            }
            Name = name;
            // Create case insensitive regular expression for "/name{space}" or "/name:"
            // with optional space? between : and value
            expression = new Regex(
                MakeAnchoredName(name),
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            // GetGroupNumbers includes group 0, the whole match, so there is one slot per real
            // capture group: a pattern such as Size (\d+) gives two group numbers and one value
            // slot.
            if (expression.GetGroupNumbers().Length > 1)
            {
                values = new string[expression.GetGroupNumbers().Length - 1];
            }
            else
            {
                values = new string[0];
            }
        }

        public Argument(string name, int subArgumentCount, bool log = true)
        {
            if (log)
            {
                logger = s_logger;
            }
            Name = name;
            // Create case insensitive regular expression for "/name{space}" or "/name:"
            // with optional space? between : and value
            expression = new Regex(
                MakeAnchoredName(name),
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            // Groups and sub-arguments both write into values, so the two modes are kept apart by
            // throwing ArgumentException here.
            if (expression.GetGroupNumbers().Length > 1)
            {
                throw new ArgumentException("Regular Expressions with groups can't be combined with subArguments");
            }

            this.subArgumentCount = subArgumentCount;
            this.values = new string[subArgumentCount];
            // Sub-argument values start as empty strings rather than null until Consume fills
            // them.
            for (int i = 0; i < this.values.Length; i++)
            {
                this.values[i] = string.Empty;
            }
        }

        /// <param name="args">The array of strings to be parsed.</param>
        /// <param name="currentIndex">The index of the next string to be parsed.</param>
        /// <returns>Number of strings consumed.</returns>
        public int Consume(string[] args, int currentIndex)
        {
            // Search for the name of command
            string potentialArgument = args[currentIndex];
            // The return value is the number of tokens consumed, and zero means the token at
            // currentIndex is not this switch. EvaluateArguments adds the result to its index, so
            // a wrong count would skip or repeat tokens meant for other switches.
            int additionalRegexMatches = 0;

            // Check if any additional argument could be matched to the regex
            if (subArgumentCount == 0)
            {
                // Append all following arguments that are smaller in number
                //  than the maximum of regex matches
                for (int i = currentIndex + 1; i < Math.Min(args.Length, currentIndex + 1 + values.Length); i++)
                {
                    // At most values.Length following tokens are joined, and joining stops at the
                    // next token starting with "/", since that is another switch. Example: pattern
                    // Size (\d+) with args /Size 5 gives the candidate /Size 5 with one extra
                    // token.
                    if (args[i].StartsWith("/"))
                    {
                        break;
                    }
                    // append next argument
                    potentialArgument += " " + args[i];
                    // increment argument counter
                    additionalRegexMatches++;
                }
            }

            // if it is not us, directly quit
            if (!Matches(potentialArgument))
            {
                // Zero lets the caller offer the same token to the next registered argument.
                return 0;
            }

            // if we are already set, that's absolutely wrong...
            if (IsSet)
            {
                logger?.Warn("Parameter {1} is duplicated at index {0}. Skipping it!", currentIndex, args[currentIndex]);
                // Only the repeated switch token is consumed, so the earlier values stay; any
                // tokens after it are then tried as separate arguments.
                return 1;
            }

            // check for valid number of loaded arguments
            if ((currentIndex + this.subArgumentCount) >= args.Length)
            {
                // With n sub-arguments the switch needs n more tokens after it: at index 0 of a
                // three-token array, n = 2 passes and n = 3 fails. Returning zero leaves the token
                // to other arguments or to the unknown-parameter warning.
                logger?.Warn("sub arguments missing. Ignoring Parameter {0}: {1}", currentIndex, args[currentIndex]);
                return 0;
            }

            // if we are good, we can gather the subarguments (if any)
            for (int i = 0; i < this.subArgumentCount; i++)
            {
                this.values[i] = args[currentIndex + 1 + i];
            }

            // try to gather regex matches
            int realArgumentMatches = 0;
            if (this.subArgumentCount == 0)
            {
                var groups = this.expression.GetGroupNumbers();
                // The leading "/" is stripped, as in Matches, and matches[0] exists because
                // Matches already demanded exactly one match.
                var matches = this.expression.Matches(potentialArgument.Substring(1));

                for (int iMatch = 1; iMatch < groups.Length; ++iMatch)
                {
                    this.values[iMatch - 1] = matches[0].Groups[groups[iMatch]].Value;

                    // Only non-empty groups count, so an optional group that matched nothing does
                    // not consume a token.
                    if (!string.IsNullOrEmpty(this.values[iMatch - 1]))
                    {
                        ++realArgumentMatches;
                    }
                }
            }

            // signal found
            this.IsSet = true;

            // Count = switch token + sub-arguments + the smaller of joined tokens and filled
            // groups. In the /Size 5 example: 0 + min(1, 1) + 1 = 2, so EvaluateArguments moves
            // past both tokens.
            return this.subArgumentCount + Math.Min(additionalRegexMatches, realArgumentMatches) + 1;
        }

        public bool IsSet
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public string[] Values
        {
            get
            {
                // A copy is returned so callers cannot change the stored values.
                return (string[])this.values.Clone();
            }
        }

        private bool Matches(string argument)
        {
            // A token must start with "/", and the rest must give exactly one regex match. Because
            // the pattern is anchored only at its start, text after the matched part does not
            // prevent a match.
            return (
                argument.StartsWith("/") &&
                this.expression.Matches(argument.Substring(1)).Count == 1);
        }

        private static string MakeAnchoredName(string name)
        {
            // A caret is added only if absent, so a name may already be written as an anchored
            // pattern.
            if (!name.StartsWith("^"))
            {
                name = "^" + name;
            }
            return name;
        }
    }

    public class Arguments
    {
        private Logger logger;
        /// <summary>
        /// Passed to every Argument created here, so one flag controls logging for the parser and
        /// all its arguments.
        /// </summary>
        private bool m_Log;

        /// <summary>
        /// Process-wide instance with logging; separate instances can still be built with their own
        /// registrations.
        /// </summary>
        public static readonly Arguments Instance = new Arguments(true);
        private Dictionary<string, Argument> arguments = new Dictionary<string, Argument>();

        public Arguments(bool log)
        {
            if (log)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            m_Log = log;
        }

        public Arguments AddArgument(string name)
        {
            // Dictionary.Add throws ArgumentException on a duplicate name. Returning this lets
            // registrations be chained.
            arguments.Add(name, new Argument(name, m_Log));
            return this;
        }

        public Arguments AddArgument(string name, int subArgumentCount)
        {
            arguments.Add(name, new Argument(name, subArgumentCount, m_Log));
            return this;
        }

        public void EvaluateArguments(string[] args)
        {
            Args = args;
            int currentIndex = 0;
            // Each pass offers the token at currentIndex to every argument in dictionary order.
            // Several arguments may consume tokens in one pass, one after another.
            do
            {
                int before = currentIndex;
                foreach (var argument in arguments.Values)
                {
                    // Ends the pass once an earlier argument has consumed the last tokens, so
                    // Consume never indexes past the end.
                    if (currentIndex >= args.Length)
                    {
                        break;
                    }
                    currentIndex += argument.Consume(args, currentIndex);
                }
                // A pass that consumed nothing skips one token, which guarantees progress. With an
                // empty array the do-while runs once and leaves without a warning.
                if (before == currentIndex && currentIndex < args.Length)
                {
                    logger?.Warn("Ignoring unknown parameter {0}", args[currentIndex]);
                    currentIndex++;
                }
            } while (currentIndex < args.Length);

            // The indexer returns an EmptyArgument for unregistered names, so these checks stay
            // false unless Help or Version was registered and set. Help is checked first, so when
            // both are set only the help is shown.
            if (this["Help"].IsSet)
            {
                ConsoleHelper.Initialize(true);
                PrintHelp();
                // Waits for a key, then Environment.Exit ends the process with code 0, so nothing
                // after EvaluateArguments runs.
                Console.ReadKey();
                Environment.Exit(0);
            }

            if (this["Version"].IsSet)
            {
                ConsoleHelper.Initialize(true);
                Console.WriteLine(GetVersionInfoText());
                Console.ReadKey();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Logs the raw tokens, then one line per set argument as Name: v1,v2. It reads IsSet, so
        /// it only reports parsed values after EvaluateArguments.
        /// </summary>
        public void LogInformation(string[] args)
        {
            // log original arguments
            if (args == null || args.Length == 0)
            {
                // Nothing is logged when the parser was built without logging, because logger is then null.
                logger?.Info("Started without command line arguments.");
            }
            else
            {
                // log original arguments
                var sb = new StringBuilder();
                foreach (var s in args)
                {
                    sb.Append(s + " ");
                }

                logger?.Info("Start arguments:\n{0}", sb.ToString());

                // log successfull evaluated arguments
                sb.Clear();
                foreach (var argument in arguments.Values)
                {
                    if (argument.IsSet)
                    {
                        sb.AppendFormat("{0}", argument.Name);
                        if (argument.Values.Any())
                        {
                            sb.Append(": ");
                            foreach (var value in argument.Values)
                            {
                                sb.AppendFormat("{0},", value);
                            }
                            // Drops the comma after the last value.
                            sb.Remove(sb.Length - 1, 1);
                        }

                        sb.AppendLine();
                    }
                }

                // log all evaluated arguments and some version information
                if (sb.Length >= 2)
                {
                    // Trims the final line ending, since AppendLine writes Environment.NewLine,
                    // which is two characters on Windows; the guard covers the case where no
                    // argument is set.
                    sb.Remove(sb.Length - 2, 2);
                }

                logger?.Info("Successful evaluated start arguments:\n{0}", sb.ToString());
            }
        }

        public static Dictionary<string, string> GetVersionInfo()
        {
            var assembly = Assembly.GetEntryAssembly();

            var versions = new Dictionary<string, string>();

            // company
            versions.Add("Company",
                          assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company);

            // product
            versions.Add("Product",
                          assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product);

            // copyright
            versions.Add("Copyright",
                          assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright);

            // version + hash, https://semver.org/, {major}.{minor}.{patch}+{hash}[.{additionalFlavor}]
            var vdhQuery = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "+";
            // Split at "+": for 1.4.2+abc123, Version is 1.4.2 and Hash is abc123. The "+"
            // fallback for a missing attribute splits into two empty strings, so Version is empty
            // and no Hash is added.
            var vdh = vdhQuery.Split('+');

            versions.Add("Version", vdh[0]);

            if (vdh.Length > 1 && !string.IsNullOrWhiteSpace(vdh[1]))
            {
                versions.Add("Hash", vdh[1]);
            }

            // build info
            var bi = assembly.GetCustomAttribute<BuildInfoAttribute>();

            if (bi != null)
            {
                // MinValue is what BuildInfoAttribute stores for a blank date, so it marks a
                // missing build date.
                if (bi.DateTime != DateTime.MinValue)
                {
                    // Formatted with the current culture.
                    versions.Add("BuildDate", bi.DateTime.ToString());
                }
                if (!string.IsNullOrWhiteSpace(bi.BuildJob))
                {
                    versions.Add("BuildJob", bi.BuildJob);
                }
                if (!string.IsNullOrWhiteSpace(bi.BuildNumber))
                {
                    versions.Add("BuildNumber", bi.BuildNumber);
                }
                if (!string.IsNullOrWhiteSpace(bi.BuildUrl))
                {
                    versions.Add("BuildUrl", bi.BuildUrl);
                }
            }

            // git branch
            var branch = assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration;
            if (!string.IsNullOrWhiteSpace(branch))
            {
                versions.Add("Branch", branch);
            }

            return versions;
        }

        public static string GetVersionInfoText()
        {
            // Lines come out in the fixed order below, not in dictionary order. Keys that are
            // missing, null or blank are left out.
            var info = GetVersionInfo();
            var builder = new StringBuilder();

            append("Company");
            append("Product");
            append("Copyright");
            append("Version");
            append("BuildDate");
            append("Hash");
            append("Branch");
            append("BuildJob");
            append("BuildNumber");
            append("BuildUrl");

            return builder.ToString();

            void append(string key)
            {
                // ContainsKey is checked first because optional keys such as Hash may be absent.
                if (info.ContainsKey(key) && !string.IsNullOrWhiteSpace(info[key]))
                {
                    builder.AppendLine($"{key}: {info[key]}");
                }
            }
        }

        /// <summary>
        /// Only arguments with a non-blank description are printed, under the name returned by the
        /// description lookup. The count shown is the length of Values, which for pattern arguments
        /// is the number of capture groups.
        /// </summary>
        public void PrintHelp()
        {
            foreach (var argument in arguments.Values)
            {
                var help = TubeScanArguments.GetDescription(argument.Name);
                if (!string.IsNullOrWhiteSpace(help.Description))
                {
                    if (argument.Values.Length == 0)
                    {
                        Console.WriteLine($"/{help.Name}: {help.Description}");
                    }
                    else
                    {
                        Console.WriteLine($"/{help.Name} (subarguments: {argument.Values.Length}): {help.Description}");
                    }
                }
            }
        }

        /// <summary>
        /// Unknown names yield a fresh EmptyArgument instead of throwing, so callers can test IsSet
        /// on any name.
        /// </summary>
        public IArgument this[string name]
        {
            get
            {
                if (arguments.ContainsKey(name))
                {
                    return arguments[name];
                }
                else
                {
                    return new EmptyArgument(name);
                }
            }
        }

        /// <summary>
        /// Null until EvaluateArguments runs.
        /// </summary>
        public string[] Args { get; private set; }
    }

    /// <summary>
    /// Assembly-level build metadata read by GetVersionInfo. The constructor runs when the
    /// attribute is read, so a malformed date throws there.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class BuildInfoAttribute: Attribute
    {
        public BuildInfoAttribute(string date, string url, string job, string build)
        {
            if (string.IsNullOrWhiteSpace(date))
            {
                this.DateTime = DateTime.MinValue;
            }
            else
            {
                // The date must match yyyyMMddHHmmss exactly, fourteen digits from year to second;
                // otherwise ParseExact throws FormatException.
                this.DateTime = DateTime.ParseExact(date, "yyyyMMddHHmmss",
                                                    System.Globalization.CultureInfo.InvariantCulture,
                                                    System.Globalization.DateTimeStyles.None);
            }

            this.BuildUrl = url;
            this.BuildJob = job;
            this.BuildNumber = build;
        }

        public DateTime DateTime { get; }
        public string BuildUrl { get; }
        public string BuildNumber { get; }
        public string BuildJob { get; }
    }
}
