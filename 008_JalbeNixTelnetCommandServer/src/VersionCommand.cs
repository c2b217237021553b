/*
 * Command version replies with the text from Arguments.GetVersionInfoText and ignores any
 * arguments; like every Command, it registers itself when constructed.
 */
using AuxiliaryFunctions.CommandLineParser;

namespace JalbeNix.TelnetCommandServer
{
    public class VersionCommand : Command
    {
        const string indent = "  ";
        public VersionCommand()
            : base("version")
        {
        }

        public override string Execute(ICommandClient cli, string command, string args)
        {
            return Arguments.GetVersionInfoText();
        }

        public override string GetHelp()
        {
            return "prints the version information";
        }
    }
}
