/*
 * Drives the test program's command port, plain telnet port and login telnet port through Terminal
 * clients over loopback, and compares the exact bytes each answer carries up to its prompt. The
 * shared ProgramFixture supplies the ports and a State object that reads the Exposure setting from
 * the program's side. Two tests instead start their own CommandServer on a free port and reach its
 * private telnetServer field by reflection. Through it they deny and allow connections and attach
 * event handlers built from expression trees. The command port's prompt is "\r\n>", while the
 * telnet ports prompt with "> " and redraw the line as keys arrive.
 */
using System;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

namespace JalbeNix.TelnetCommandServer.Tests
{
    /// <summary>
    /// All test classes in the "Program" collection share one ProgramFixture, and xunit runs them
    /// one after another, so every test here talks to the same running program and its settings.
    /// </summary>
    [Collection("Program")]
    public class CommandServerTests
    {
        /// <summary>
        /// Multi-line answers such as version and help join their lines with Environment.NewLine,
        /// while each answer is framed with literal "\r\n", so the expected strings mix both.
        /// </summary>
        private static readonly string NL = Environment.NewLine;
        /// <summary>
        /// The escape character that starts each VT100/ANSI control sequence in the telnet editing
        /// output.
        /// </summary>
        private const string Esc = "\u001b";
        private readonly ProgramFixture f;

        public CommandServerTests(ProgramFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// A command line to the command port and its answer, up to the next prompt.
        /// </summary>
        private static string Ask(Terminal t, string line)
        {
            // The returned text includes the framing and the prompt, e.g. "echo hello world" gives
            // "\r\nhello world\r\n>".
            t.Send(line + "\r\n");
            return t.ReadUntil("\r\n>");
        }

        /// <summary>
        /// Consumes the greeting and first prompt, so the next Ask reads only its own answer.
        /// </summary>
        private Terminal CommandPort()
        {
            var t = new Terminal(f.CommandPort);
            Assert.Equal("TubeScan CommandPort\r\n>", t.ReadUntil(">"));
            return t;
        }

        [Fact]
        public void CommandPort_AnswersEachCommandLine()
        {
            using (var t = CommandPort())
            {
                Assert.Equal("\r\nhello world\r\n>", Ask(t, "echo hello world"));
                // The program's informational version "3.2.1+abc123" is split at '+' into Version
                // 3.2.1 and Hash abc123.
                Assert.Equal("\r\nProduct: TubeScan" + NL + "Version: 3.2.1" + NL + "Hash: abc123\r\n>", Ask(t, "version"));
                string help = Ask(t, "help");
                Assert.StartsWith("\r\nCommand List:" + NL, help);
                // Checks only that each command appears as an indented "name: " entry, not the
                // order or the full list.
                foreach (string cmd in new[] { "help", "quit", "echo", "version", "settings", "license" })
                {
                    Assert.Contains(NL + "  " + cmd + ": ", help);
                }
                Assert.Equal("\r\nDescription for echo:" + NL + "  echo # prints the given text" + NL + "  Usage: echo <text>\r\n>", Ask(t, "help echo"));
            }
        }

        [Fact]
        public void CommandPort_AnswersUnknownCommandsAndRejectedArgumentsAsInvalid()
        {
            using (var t = CommandPort())
            {
                // An unknown command is answered with the whole line quoted.
                Assert.Equal("\r\ninvalid command: 'frobnicate now'\r\n>", Ask(t, "frobnicate now"));
                // help takes one word only.
                Assert.Equal("\r\ninvalid command: 'help echo now'\r\n>", Ask(t, "help echo now"));
                // A one-word help for an unregistered name gets its own message, unlike a
                // malformed line.
                Assert.Equal("\r\nUnknown Command 'nosuch'\r\n>", Ask(t, "help nosuch"));
                // An empty line gets an empty answer between the line break and the prompt.
                Assert.Equal("\r\n\r\n>", Ask(t, ""));
            }
        }

        [Fact]
        public void CommandPort_Quit_ClosesTheConnection()
        {
            using (var t = CommandPort())
            {
                t.Send("quit\r\n");
                // Quit sends no prompt, so the test only waits for the server to end the
                // connection.
                Assert.True(t.IsClosedByServer());
            }
        }

        [Fact]
        public void CommandPort_AnswersTheAskingClient_AfterAnotherClientQuit()
        {
            // Two sessions are open so that one quitting must not disturb the other.
            using (var first = CommandPort())
            using (var second = CommandPort())
            {
                first.Send("quit\r\n");
                Assert.True(first.IsClosedByServer());
                Assert.Equal("\r\nsecond\r\n>", Ask(second, "echo second"));
                using (var third = CommandPort())
                {
                    // Even after a third client connects, the answer goes to the client that
                    // asked.
                    Assert.Equal("\r\nsecond\r\n>", Ask(second, "echo second"));
                }
            }
        }

        [Fact]
        public void CommandPort_AcceptsAgain_AfterIncomingConnectionsWereDenied()
        {
            // Runs on its own server, because denying connections on the fixture's ports would
            // break the other tests.
            WithOwnServer((port, telnet) =>
            {
                // The internal server's parameterless public methods are found by name. While
                // connections are denied, a new client is closed without any greeting.
                telnet.GetType().GetMethod("denyIncomingConnections").Invoke(telnet, null);
                using (var t = new Terminal(port))
                {
                    Assert.True(t.IsClosedByServer());
                }
                telnet.GetType().GetMethod("allowIncomingConnections").Invoke(telnet, null);
                using (var t = new Terminal(port))
                {
                    Assert.Equal("TubeScan CommandPort\r\n>", t.ReadUntil(">"));
                }
            });
        }

        [Fact]
        public void CommandPort_ReportsAClientThatClosed_AndGreetsTheNextAfterAConnectedHandlerThrew()
        {
            WithOwnServer((port, telnet) =>
            {
                var disconnected = new ManualResetEvent(false);
                AddHandler(telnet, "ClientDisconnected", Expression.Call(Expression.Constant(disconnected), "Set", null));
                // The throwing connected handler must not keep the greeting from this client or
                // stop the server from greeting the next one.
                AddHandler(telnet, "ClientConnected", Expression.Throw(Expression.New(typeof(InvalidOperationException))));
                using (var t = new Terminal(port))
                {
                    Assert.Equal("TubeScan CommandPort\r\n>", t.ReadUntil(">"));
                }
                // The disconnect is reported on a server thread, so the test waits up to ten
                // seconds for the event.
                Assert.True(disconnected.WaitOne(TimeSpan.FromSeconds(10)));
                using (var t = new Terminal(port))
                {
                    Assert.Equal("TubeScan CommandPort\r\n>", t.ReadUntil(">"));
                }
            });
        }

        /// <summary>
        /// Runs the job with a command port of its own on a free port and the internal server behind it.
        /// </summary>
        private static void WithOwnServer(Action<int, object> job)
        {
            // Port 0 makes the system pick a free port. The listener is stopped again so that
            // CommandServer can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            CommandServer server = CommandServer.Start(IPAddress.Loopback, port);
            try
            {
                // The job gets the internal server as a plain object; its type is only reached by
                // reflection.
                job(port, typeof(CommandServer).GetField("telnetServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server));
            }
            finally
            {
                // Stops the server even when an assertion throws, which frees the port.
                server.Stop();
            }
        }

        /// <summary>
        /// Adds to an event of the internal server a handler that runs the body for any client.
        /// </summary>
        private static void AddHandler(object telnet, string eventName, Expression body)
        {
            EventInfo e = telnet.GetType().GetEvent(eventName);
            // The handler's parameter type is read from the delegate's Invoke, so the lambda
            // matches the event's signature; the body ignores the argument.
            var client = Expression.Parameter(e.EventHandlerType.GetMethod("Invoke").GetParameters()[0].ParameterType);
            // The void-typed block drops the body's value (ManualResetEvent.Set returns bool), so
            // the lambda fits a handler that returns nothing.
            e.AddEventHandler(telnet, Expression.Lambda(e.EventHandlerType, Expression.Block(typeof(void), body), client).Compile());
        }

        [Fact]
        public void Telnet_EditsTheTypedLineAndRecallsItFromHistory()
        {
            using (var t = new Terminal(f.TelnetPort))
            {
                // The telnet prompt is "> " with a trailing space and no line break before it.
                Assert.Equal("TubeScan Telnet\r\n> ", t.ReadUntil("> "));
                // "echo wxrldd", backspace, four times left, delete (the x), "o": "echo world".
                t.Send("echo wxrldd\u007f" + Esc + "[D" + Esc + "[D" + Esc + "[D" + Esc + "[D" + Esc + "[3~o\r\n");
                // Reads through every redraw up to the answer; only the last redraw is checked.
                string typed = t.ReadUntil("\r\nworld\r\n> ");
                // Each key redraws the line: erase line, prompt, line so far.
                Assert.EndsWith(Esc + "[2K\r> echo world" + Esc + "8" + Esc + "[1C\r\nworld\r\n> ", typed);

                // Esc "[A" (up arrow) recalls the last line, which is redrawn once and run again.
                t.Send(Esc + "[A\r\n");
                Assert.Equal(Esc + "[2K\r> echo world\r\nworld\r\n> ", t.ReadUntil("\r\nworld\r\n> "));
            }
        }

        [Fact]
        public void Telnet_WithLogin_AsksLoginAndPassword_ThenTakesCommands()
        {
            using (var t = new Terminal(f.LoginPort))
            {
                Assert.Equal("TubeScan Telnet\r\nLogin: ", t.ReadUntil("Login: "));
                t.Send("admin\r\n");
                t.ReadUntil("\r\nPassword: ");
                t.Send("secret\r\n");
                // The password shows as stars; then the screen is cleared.
                Assert.Equal("******" + Esc + "[1J" + Esc + "[HSuccessfully authenticated.\r\n> ", t.ReadUntil("> "));
                t.Send("echo hi\r\n");
                Assert.EndsWith("\r\nhi\r\n> ", t.ReadUntil("\r\nhi\r\n> "));
            }
        }

        [Fact]
        public void Telnet_WrongPassword_IsRefused_AndLinesStayPasswordTries()
        {
            using (var t = new Terminal(f.LoginPort))
            {
                t.ReadUntil("Login: ");
                t.Send("admin\r\n");
                t.ReadUntil("\r\nPassword: ");
                // Both lines are taken as password tries and echoed as stars: 5 + 7 characters
                // give 12, and no prompt follows within the second that ReadFor waits.
                t.Send("guess\r\necho hi\r\n");
                Assert.Equal(new string('*', 12), t.ReadFor(TimeSpan.FromSeconds(1)));
            }
        }

        [Fact]
        public void Settings_ListGetSet_WorkOnTheRegisteredSettings()
        {
            using (var t = CommandPort())
            {
                // Only CameraSettings is registered by the test program, listed with its settings
                // types in braces.
                Assert.Equal("\r\nCameraSettings: {Camera}\r\n>", Ask(t, "settings list"));
                Assert.Contains("Exposure", Ask(t, "settings list Camera"));
                Assert.Equal("\r\nresult: 250\r\n>", Ask(t, "settings set Camera.Exposure 250"));
                // Reads the value in the program's domain, which shows the settings object itself
                // changed.
                Assert.Equal(250, f.State.Exposure);
                Assert.Equal("\r\nresult: 250\r\n>", Ask(t, "settings get Camera.Exposure"));
            }
        }

        [Fact]
        public void Settings_StringProperty_ReadsEmptyWhileUnsetAndKeepsTheValueWithoutTheSeparator()
        {
            using (var t = CommandPort())
            {
                // An unset Label reads as nothing, and the answer then has no space after the
                // colon.
                Assert.Equal("\r\nresult:\r\n>", Ask(t, "settings get Camera.Label"));
                Assert.Equal("\r\nresult: front\r\n>", Ask(t, "settings set Camera.Label front"));
            }
        }

        [Fact]
        public void Settings_SetWithAValueOfTheWrongType_AnswersTheErrorAndKeepsTheValue()
        {
            using (var t = CommandPort())
            {
                // Read first, because other tests using the shared program also set Exposure.
                int before = f.State.Exposure;
                string answer = Ask(t, "settings set Camera.Exposure fast");
                // The error answer names the rejected text and shows the usage.
                Assert.Contains("fast", answer);
                Assert.Contains("Usage: settings", answer);
                Assert.Equal(before, f.State.Exposure);
            }
        }

        [Fact]
        public void Settings_Subscribe_PushesAChangeToTheSubscribedClient()
        {
            using (var subscriber = CommandPort())
            using (var other = CommandPort())
            {
                Assert.Equal("\r\nresult: True\r\n>", Ask(subscriber, "settings subscribe Camera.Exposure"));
                // The current value plus one, so the new value differs from what the shared
                // program holds.
                int value = f.State.Exposure + 1;
                Ask(other, "settings set Camera.Exposure " + value);
                // The push comes without a prompt, as "name: value" and a line break.
                Assert.Equal("Camera.Exposure: " + value + "\r\n", subscriber.ReadUntil("\r\n"));
            }
        }

        [Fact]
        public void License_WithoutLicence_ReportsNoFeatures()
        {
            using (var t = CommandPort())
            {
                // The program was given a folder without a licence file, so no features and no
                // customer are reported.
                Assert.Equal("\r\nPermanentLicenses:\r\n>", Ask(t, "license features"));
                Assert.Equal("\r\nCustomer:\r\n>", Ask(t, "license customer"));
            }
        }
    }
}
