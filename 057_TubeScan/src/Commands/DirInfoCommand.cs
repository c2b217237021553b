/*
 * Reports file-system information over a command connection. It can list the subdirectories of a
 * given absolute path, give the config or orders path in use, or list the config directories at
 * the root of C:. Execute picks the case from the subcommand group and answers with a result line,
 * a brace-wrapped list or the help text.
 */
using JalbeNix.TelnetCommandServer;
using System.Linq;
using System.Text.RegularExpressions;
using AuxiliaryFunctions.IO;

namespace TubeScan.Commands
{
    public class DirInfoCommand : Command
    {
        private const string COMMAND = "dirinfo";

        /// <summary>
        /// dir takes only a drive-letter path such as C:\data, and list captures its word both as
        /// listname and as name.
        /// </summary>
        private static readonly Regex COMMAND_REGEX = new Regex(@"^(?<subcommand>getpath)\s+(?<name>\w+)|(?<subcommand>dir)\s+(?<path>[a-zA-Z]\:\\.*)|(?<subcommand>list)\s+(?<listname>(?<name>\w+))");
       
        public DirInfoCommand() : base(COMMAND, COMMAND_REGEX, false)
        {
        }

        public override string Execute(ICommandClient client, string command, string args)
        {
            Match match = COMMAND_REGEX.Match(args);

            string subcommand = match.Groups["subcommand"].Value.Trim();
            // An empty subcommand means the pattern did not match.
            if (string.IsNullOrWhiteSpace(subcommand))
                return GetHelp();

            string path;
            switch (subcommand)
            {
                case "dir":
                    path = match.Groups["path"].Value.Trim();
                    // Only immediate subdirectories are listed, one path per line between braces.
                    // A missing directory breaks out to the error reply at the end.
                    if (System.IO.Directory.Exists(path))
                    {
                        return "{" + System.Environment.NewLine  +
                                    " " + string.Join(System.Environment.NewLine + " ", 
                                    System.IO.Directory.EnumerateDirectories(path)) + System.Environment.NewLine + 
                               "}";
                    }
                    break;
                case "getpath":
                    string name = match.Groups["name"].Value.Trim();
                    if (string.IsNullOrWhiteSpace(name))
                        return GetHelp();

                    switch (name)
                    {
                        case "config":
                            return "result: " + Directories.PathConfig;
                        case "orders":
                            // When GetTarget returns a target for the orders path, that target is
                            // reported; a null result falls back to the path itself.
                            return "result: " + (SymbolicLink.GetTarget(Directories.PathOrders) ?? Directories.PathOrders);
                        default:
                            return $"result: Invalid param {name}.\n" +
                                   GetHelp();
                    }
                case "list":
                    string listname = match.Groups["listname"].Value.Trim();
                    if (string.IsNullOrWhiteSpace(listname))
                        return GetHelp();

                    switch (listname)
                    {
                        case "configs":
                            // Searches only the top level of C:\ for directories whose names match
                            // the wildcard pattern.
                            return "result: {" + string.Join(", ", System.IO.Directory.GetDirectories("C:\\", "*RENLATIXConfig*")) + "}";
                        default:
                            return $"result: Invalid param {listname}.\n" +
                                   GetHelp();
                    }
                default:
                    return GetHelp();
            }

            // Only the dir case can reach this line, so path is always assigned here.
            return "Invalid path, or path '" + path + "' does not exist!";
        }

        public override string GetHelp()
        {
            return "dirinfo lists directories and config paths" + System.Environment.NewLine +
                   " Usage: dirinfo dir <path> # lists all directories within the given path" + System.Environment.NewLine +
                   "        dirinfo getpath <config|orders> # gets the currently used path for the given module." + System.Environment.NewLine +
                   "        dirinfo list <configs> # lists all entries for the given module.";
        }
    }
}
