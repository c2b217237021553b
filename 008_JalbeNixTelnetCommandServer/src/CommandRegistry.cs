/*
 * Keeps every registered Command in a process-wide singleton and turns one line of client input
 * into a reply. Execute splits the line into a leading word and the rest. It then runs every
 * command whose CanExecute accepts both, on that command's Dispatcher thread when it has one, and
 * joins the results. A null result from any command becomes a null reply. Register and Unregister
 * share one lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;

namespace JalbeNix.TelnetCommandServer
{
    internal class CommandRegistry : IEnumerable<Command>
    {
        static CommandRegistry instance = new CommandRegistry();
        /// <summary>
        /// Declared after instance because static initializers run in text order: each default
        /// command's constructor calls Instance.Register, which needs instance already set.
        /// </summary>
        static Command[] defaultCommands = { new HelpCommand(), new QuitCommand(), new EchoCommand(), new VersionCommand() };
        private List<Command> commands = new List<Command>();
        object l = new object();
        private CommandRegistry()
        {
        }

        public static CommandRegistry Instance
        {
            get { return instance; }
        }

        class SplitCommand
        {
            /// <summary>
            /// \w* may match nothing, so "!x" yields an empty command name with "!x" as arguments;
            /// . stops at a newline, so input with an inner line break fails to match and stays
            /// invalid.
            /// </summary>
            static Regex commandSplitter = new Regex("^(\\w*)(.*)$");
            public readonly string Command;
            public readonly string Arguments;
            public readonly bool Valid;

            public SplitCommand(string commandWithArgs)
            {
                Match m = commandSplitter.Match(commandWithArgs.Trim());
                if (m.Success)
                {
                    Command = m.Groups[1].Value;
                    Arguments = m.Groups[2].Value.Trim();
                    Valid = true;
                }
            }
        }

        public string Execute(ICommandClient cli, string commandWithArguments)
        {
            SplitCommand splitted = new SplitCommand(commandWithArguments);
            bool anyCommand = false;
            StringBuilder resp = new StringBuilder();
            if (splitted.Valid)
            {
                foreach (Command cmd in FindCommands(splitted))
                {
                    string commandResult = null;
                    // Direct call when no Dispatcher was captured or this thread already owns it;
                    // the branches below marshal to the owning thread and block until the command
                    // finishes.
                    if (cmd.commandDispatcher == null || cmd.commandDispatcher.CheckAccess())
                    {
                        commandResult = cmd.Execute(cli, splitted.Command, splitted.Arguments);
                    }
                    else if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    {
                        // Mono's Dispatcher has no Invoke from another thread: queue the command and wait for it.
                        using (var done = new ManualResetEventSlim())
                        {
                            cmd.commandDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { try { commandResult = cmd.Execute(cli, splitted.Command, splitted.Arguments); } finally { done.Set(); } }));
                            done.Wait();
                        }
                    }
                    else
                    {
                        // Not Invoke(Action): Mono's WindowsBase lacks it and this method would not compile there.
                        cmd.commandDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { commandResult = cmd.Execute(cli, splitted.Command, splitted.Arguments); }));
                    }
                    // A null result, as from quit, returns null at once: later matching commands
                    // are skipped and earlier output is dropped, and CommandServer then
                    // disconnects.
                    if (commandResult == null)
                    {
                        return null;
                    }
                    // A blank line separates the outputs of several matching commands; TrimEnd
                    // removes the trailing one.
                    resp.AppendLine(commandResult);
                    resp.AppendLine();
                    anyCommand = true;
                }
            }
            if (anyCommand)
            {
                return resp.ToString().TrimEnd();
            }
            else if (string.IsNullOrEmpty(commandWithArguments.Trim()))
            {
                // Blank input gives an empty reply instead of an error, so pressing Enter only
                // redraws the prompt.
                return "";
            }
            else
            {
                // Also reached when the split failed or no filter matched, e.g. "help a b" fails
                // HelpCommand's one-word filter.
                return "invalid command: '" + commandWithArguments + "'";
            }
        }

        public bool Register(Command command)
        {
            lock (l)
            {
                // Contains compares by reference, since Command does not override Equals, so the
                // same instance is never added twice.
                if (commands.Contains(command))
                {
                    return false;
                }
                commands.Add(command);
                return true;
            }
        }

        public bool Unregister(Command command)
        {
            lock (l)
            {
                if (commands.Contains(command))
                {
                    commands.Remove(command);
                    return true;
                }
                return false;
            }
        }

        public IEnumerator<Command> GetEnumerator()
        {
            return this.commands.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.commands.GetEnumerator();
        }

        /// <summary>
        /// Returns an array copy, so Execute loops over a snapshot of the matches rather than the
        /// list itself.
        /// </summary>
        private Command[] FindCommands(SplitCommand command)
        {
            List<Command> ret = new List<Command>();
            foreach (var cmd in commands)
            {
                if (cmd.CanExecute(command.Command, command.Arguments))
                {
                    ret.Add(cmd);
                }
            }
            return ret.ToArray();
        }
    }
}
