/*
 * Command echo returns its arguments unchanged; the registry has already trimmed them, so "echo
 * hi  " replies "hi" and a bare "echo" replies with nothing.
 */
using System;

namespace JalbeNix.TelnetCommandServer
{
    internal class EchoCommand : Command
    {
        public EchoCommand()
            : base("echo")
        {
        }

        public override string Execute(ICommandClient cli, string command, string args)
        {
            return args;
        }

        public override string GetHelp()
        {
            return "echo # prints the given text" + Environment.NewLine

                + "Usage: echo <text>";
        }
    }
}
