/*
 * Command help lists every registered command with the first line of its help text. With one word
 * as argument, it shows that command's full help, indented instead. Its arguments filter allows at
 * most one word, so "help a b" matches no command.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace JalbeNix.TelnetCommandServer
{
    internal class HelpCommand : Command
    {
        const string indent = "  ";
        public HelpCommand()
            : base("help", new Regex("^(\\w*)$"))
        {
        }

        public override string Execute(ICommandClient cli, string command, string args)
        {
            if (string.IsNullOrEmpty(args))
            {
                return GetCommandList();
            }
            else
            {
                return GetCommandHelp(command, args);
            }
        }

        private static string GetCommandHelp(string command, string args)
        {
            foreach (Command cmd in CommandRegistry.Instance)
            {
                // Names are compared exactly, and the first registered match wins.
                if (cmd.GetName() == args)
                {
                    String cmdHelp = "Description for " + cmd.GetName() + ":" + Environment.NewLine;
                    // Indents every line by adding the indent after each newline, e.g. "a" newline
                    // "b" becomes "  a" newline "  b".
                    String cmdValue = indent + cmd.GetHelp().Replace(Environment.NewLine, Environment.NewLine + indent).TrimEnd();

                    return cmdHelp + cmdValue;
                }
            }
            return "Unknown Command '" + args + "'";
        }

        private static string GetCommandList()
        {
            StringBuilder ret = new StringBuilder("Command List:" + Environment.NewLine);
            foreach (var cmd in CommandRegistry.Instance)
            {
                // Only the text before the first Environment.NewLine is shown, so the first help
                // line serves as the summary.
                ret.AppendLine(indent + cmd.GetName() + ": " + cmd.GetHelp().Split(new []{Environment.NewLine}, StringSplitOptions.None)[0]);
            }
            return ret.ToString().TrimEnd();
        }

        public override string GetHelp()
        {
            return "help lists the existing commands and shows help for commands" + Environment.NewLine

                + "Usage: help           # lists existing commands" + Environment.NewLine
                + "       help <command> #shows detailed command help";
        }
    }
}
