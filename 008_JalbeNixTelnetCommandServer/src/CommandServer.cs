/*
 * Public entry point that starts a telnet Server and handles its events. It greets new clients and
 * walks them through an optional login and password exchange. Each line from a logged-in client
 * goes to CommandRegistry.Execute, and the reply is sent back followed by the prompt. Objects are
 * created only through Start, because the constructor wires the event handlers but does not start
 * listening.
 */
using NLog;
using System;
using System.Net;

namespace JalbeNix.TelnetCommandServer
{
    public class CommandServer
    {
        static Logger logger = LogManager.GetCurrentClassLogger();
        private Server telnetServer;
        private string login;
        private string password;
        private string serverName;

        public static CommandServer Start(IPAddress address, int port, bool interactive = false, string login = null, string password = null)
        {
            // interactive only chooses the banner here and is passed on to Server.
            var ret = new CommandServer(address, port, login, password, interactive ? "TubeScan Telnet" : "TubeScan CommandPort", interactive);
            ret.telnetServer.start();
            logger.Info("SERVER STARTED: {0}", DateTime.Now);

            return ret;
        }

        public void Stop()
        {
            this.telnetServer.stop();
            logger.Info("SERVER Stopped: {0}", DateTime.Now);
        }

        private CommandServer(IPAddress address, int port, string login, string password, string serverName, bool interactive)
        {
            this.login = login;
            this.password = password;
            this.serverName = serverName;
            this.telnetServer = new Server(address, port, interactive);
            this.telnetServer.ClientConnected += clientConnected;
            this.telnetServer.ClientDisconnected += clientDisconnected;
            this.telnetServer.ConnectionBlocked += connectionBlocked;
            this.telnetServer.MessageReceived += messageReceived;
        }

        private void clientConnected(Client c)
        {
            logger.Info("CONNECTED: {0}", c);
            // With a login configured, the client stays Guest and gets a Login prompt; with only a
            // password, it goes straight to Authenticating; with neither, it is logged in at once.
            if (this.login != null)
            {
                this.telnetServer.sendMessageToClient(c, serverName + "\r\nLogin: ");
            }
            else if (this.password != null)
            {
                this.telnetServer.sendMessageToClient(c, serverName + "\r\nPassword: ");
                c.setStatus(EClientStatus.Authenticating);
            }
            else
            {
                this.telnetServer.sendMessageToClient(c, serverName + "\r\n" + c.Prompt);
                c.setStatus(EClientStatus.LoggedIn);
            }
        }

        private void clientDisconnected(Client c)
        {
            logger.Info("DISCONNECTED: {0}", c);
        }

        private void connectionBlocked(IPEndPoint ep)
        {
            logger.Warn("BLOCKED: {0}:{1} at {2}", ep.Address, ep.Port, DateTime.Now);
        }
        
        private void messageReceived(Client c, string message)
        {
            // Only lines from logged-in clients are logged, so the login name and password typed
            // earlier never reach the log.
            if (c.getCurrentStatus() == EClientStatus.LoggedIn)
            {
                logger.Info("MESSAGE: {0}", message);
            }
            if (this.IsAuthenticated(c, message))
            {
                string resp = CommandRegistry.Instance.Execute(c.CommandClient, message);
                // Null comes from a command such as quit and closes the connection instead of
                // sending a reply.
                if (resp == null)
                {
                    this.telnetServer.disconnectClient(c);
                }
                else
                {
                    this.telnetServer.sendMessageToClient(c, "\r\n" + resp + "\r\n" + c.Prompt);
                }
            }
        }

        /// <summary>
        /// Returns true only for logged-in clients; for others it advances the login state and
        /// returns false, so the line that completes a step is not run as a command.
        /// </summary>
        private bool IsAuthenticated(Client c, string message)
        {
            switch (c.getCurrentStatus())
            {
                case EClientStatus.LoggedIn:
                    return true;
                case EClientStatus.Guest:
                default:
                    // A wrong login name gets no reply and leaves the client as Guest, so it can
                    // simply type the name again.
                    if (message == this.login)
                    {
                        this.telnetServer.sendMessageToClient(c, "\r\nPassword: ");
                        c.setStatus(EClientStatus.Authenticating);
                    }
                    break;
                case EClientStatus.Authenticating:
                    // A wrong password likewise leaves the client Authenticating, with no reply.
                    if (message == this.password)
                    {
                        this.telnetServer.clearClientScreen(c);
                        this.telnetServer.sendMessageToClient(c, "Successfully authenticated.\r\n" + c.Prompt);
                        c.setStatus(EClientStatus.LoggedIn);
                    }
                    break;
            }
            return false;
        }
    }
}
