/*
 * Answers "restart" by launching a new instance of the running entry assembly, then closing the
 * current instance. The new instance receives a command line supplied by the client, followed by
 * the current process's arguments. The argument text is split by a small quote-aware state
 * machine. Closing is deferred to a background task that waits briefly and then marshals back to
 * the dispatcher captured on the calling thread, so the new process id is returned before shutdown
 * begins.
 */
using AuxiliaryFunctions;
using AuxiliaryFunctions.CommandLineParser;

using JalbeNix.TelnetCommandServer;

using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TubeScan.Commands {
    public class RestartCommand : Command {

        private const string COMMAND = "restart";
        private static readonly Regex COMMAND_REGEX = new Regex(@"\s*(?<commandline>.*)");

        public RestartCommand() : base(COMMAND, COMMAND_REGEX, true) {
        }

        public override string Execute(ICommandClient cli, string command,  string args) {
            Match m = COMMAND_REGEX.Match(args);
            var cmdLineSplit = SplitArguments(m.Groups["commandline"].Value.Trim());
            // The client's arguments come first, with the current process's arguments appended
            // after them.
            cmdLineSplit.AddRange(Arguments.Instance.Args);
            var newProgram = Processes.Run(Assembly.GetEntryAssembly().Location, cmdLineSplit.ToArray(), false);
            // The dispatcher must be captured here; inside Task.Run, CurrentDispatcher would
            // belong to the pool thread rather than the thread that runs the application window.
            var disp = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            Task.Run(() => {
                // The 100 ms wait lets Execute's reply go out before the close is queued on the
                // dispatcher.
                System.Threading.Thread.Sleep(100);
                disp.Invoke(() => {
                           Brilato.Core.tsProductionData.Instance.GotoOSOnExit = true;
                           TubeScanMain.Instance.exitWindow_CloseProgram();
                       });
            }
            );
            return $"result: {newProgram.Id}";
        }

        /// <summary>
        /// waiting is between arguments, unquoted is inside a bare word, and the two quote states
        /// are inside a quoted argument until its matching quote.
        /// </summary>
        private enum ArgState { doublequote, singlequote, unquoted, waiting};

        /// <summary>
        /// split a string into a list of arguments separated by whitespace;
        /// single or double quotes enclose an argument
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>

        static private List<string> SplitArguments(string args) {
            // Tracing the input a "b c" 'd' yields ["a", "b c", "d"]. Quotes are recognised only
            // where an argument starts, so ab"c stays ab"c, while "x"y splits into ["x", "y"]. An
            // empty pair "" adds an empty argument, and an unterminated quote keeps its text as a
            // final argument when that text is non-empty.
            args = args.Trim();
            var result = new List<string>();
            var arg = new StringBuilder();
            ArgState state = ArgState.waiting;
            for(int i = 0; i < args.Length; i++) {
                switch(state) {
                    case ArgState.waiting:
                        if(string.IsNullOrWhiteSpace(args[i].ToString())) {
                            continue;
                        }
                        if(args[i] == '"') {
                            state = ArgState.doublequote;
                            continue;
                        }
                        if(args[i] == '\'') {
                            state = ArgState.singlequote;
                            continue;
                        }
                        arg.Append(args[i]);
                        state = ArgState.unquoted;
                        continue;
                    case ArgState.doublequote:
                        if(args[i] == '"') {
                            state = ArgState.waiting;
                            result.Add(arg.ToString());
                            arg.Clear();
                            continue;
                        }
                        else {
                            arg.Append(args[i]);
                            continue;
                        }
                    case ArgState.singlequote:
                        if(args[i] == '\'') {
                            state = ArgState.waiting;
                            result.Add(arg.ToString());
                            arg.Clear();
                            continue;
                        }
                        else {
                            arg.Append(args[i]);
                            continue;
                        }
                    // Only the unquoted state breaks out of the switch to the shared code below;
                    // every other state has already handled the character and continues.
                    case ArgState.unquoted:
                        // nop
                        break;
                    default:
                        continue;
                }
                // In a bare word, whitespace ends the argument and returns to waiting; any other
                // character is appended.
                if(!string.IsNullOrWhiteSpace(args[i].ToString())) {
                    arg.Append(args[i]);
                }
                else {
                    state = ArgState.waiting;
                    result.Add(arg.ToString());
                    arg.Clear();
                }

            }
            // A bare word or unterminated quote still being collected at the end of input is added
            // here.
            if(arg.Length > 0) {
                result.Add(arg.ToString());
            }
            return result;
        }

        public override string GetHelp() {
            return "Usage: restart [<command line>] # restart tubescan with given parameters";
        }


    }
}
