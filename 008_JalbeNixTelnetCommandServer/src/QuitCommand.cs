/*
 * Command quit returns null, which CommandRegistry passes on and CommandServer answers by
 * disconnecting the client.
 */
namespace JalbeNix.TelnetCommandServer
{
    internal class QuitCommand : Command
    {
        public QuitCommand()
            : base("quit")
        {
        }

        public override string Execute(ICommandClient cli, string command, string args)
        {
            return null;
        }

        public override string GetHelp()
        {
            return "quit closes this session";
        }
    }
}
