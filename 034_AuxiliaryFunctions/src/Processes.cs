/*
 * Starts external programs through the shell, optionally elevated with the runas verb, with the
 * working directory set to the program's own directory. The array overloads quote each argument
 * and join the results with spaces before delegating to the string overloads. RunAndWait blocks
 * until exit and returns the exit code.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace AuxiliaryFunctions
{
    public static class Processes
    {
        public static int RunAndWait(string application, string[] args, bool admin = false)
        {
            string arguments = string.Join(@" ", args.Select(s => QuoteArgument(s)));
            return RunAndWait(application, arguments, admin);
        }
        public static int RunAndWait(string application, string args, bool admin = false)
        {
            Process p = Run(application, args, admin);
            p.WaitForExit();
            return p.ExitCode;
        }
        public static Process Run(string application, string[] args, bool admin = false)
        {
            string arguments = string.Join(@" ", args.Select(s => QuoteArgument(s)));
            return Run(application, arguments, admin);
        }

        public static Process Run(string application, string args, bool admin = false)
        {
            ProcessStartInfo info = new ProcessStartInfo(application, args);
            if (admin)
            {
                info.Verb = @"runas";
            }
            info.UseShellExecute = true;
            info.WorkingDirectory = Path.GetDirectoryName(application);
            Process p = new Process
            {
                EnableRaisingEvents = true,
                StartInfo = info
            };
            p.Start();
            return p;
        }

        public static bool IsRunning(string application)
        {
            return Process.GetProcessesByName(application).Length > 0;
        }

        /// <summary>
        /// Backslashes directly before a quote are doubled and the quote is escaped, and trailing
        /// backslashes are doubled so they can't escape the closing quote. For example a"b becomes
        /// "a\"b" and C:\dir\ becomes "C:\dir\\". A null input gives "".
        /// </summary>
        private static string QuoteArgument(string s)
        {
            string escaped = Regex.Replace(s ?? string.Empty, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
    }
}
