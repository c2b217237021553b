/*
 * Runs the UpdateTask executable as a child process in a throwaway folder and checks what it
 * leaves behind. The constructor puts an executable shell script named after a random process name
 * there. When UpdateTask restarts that name, the script writes its arguments to started.txt, which
 * Started reads back. Each test calls UpdateTask with -p and that name, waits for a zero exit code
 * and then up to five seconds for the restart, and Dispose removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace UpdateTask.Tests
{
    /// <summary>
    /// Runs UpdateTask.exe as TubeScan's ApplicationService does, in a temp working folder that holds
    /// a harmless "&lt;name&gt;.exe" (a shell script that notes its arguments) to be restarted.
    /// </summary>
    public class UpdateTaskTests : IDisposable
    {
        private readonly string work = Path.Combine(Path.GetTempPath(), "UpdateTaskTests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A random suffix keeps this process name apart from other processes on the machine.
        /// </summary>
        private readonly string name = "ut" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public UpdateTaskTests()
        {
            Directory.CreateDirectory(work);
            string script = Path.Combine(work, name + ".exe");
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > started.txt\n");
            Run("chmod", "+x " + script);
        }

        public void Dispose() => Directory.Delete(work, true);

        /// <summary>
        /// Null means the script has not run; Trim drops echo's newline, so an empty string means a
        /// restart with no arguments.
        /// </summary>
        private string Started => File.Exists(Path.Combine(work, "started.txt")) ? File.ReadAllText(Path.Combine(work, "started.txt")).Trim() : null;

        private static Process Run(string file, string args, string dir = null)
        {
            // Standard input is closed at once so the child reads end of input instead of waiting,
            // and standard error is kept for the failure message.
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = dir ?? "", RedirectStandardInput = true, RedirectStandardError = true });
            p.StandardInput.Close();
            return p;
        }

        private int UpdateTask(string args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateTask.exe");
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            // Off Windows the executable is run through mono with its path quoted.
            Process p = windows ? Run(exe, args, work) : Run("mono", $"\"{exe}\" {args}", work);
            Assert.True(p.WaitForExit(60000));
            Assert.True(p.ExitCode == 0, p.StandardError.ReadToEnd());
            // The restart may land after UpdateTask exits, so Started is polled up to 50 times at
            // 100 ms.
            for (int i = 0; i < 50 && Started == null; i++)
                System.Threading.Thread.Sleep(100);
            return p.ExitCode;
        }

        [Fact]
        public void RestartStopsTheRunningProcessAndStartsItWithItsCommandLine()
        {
            string sleeper = Path.Combine(work, name);
            // A copy of sleep under the process name gives a running process for UpdateTask to
            // stop.
            File.Copy("/bin/sleep", sleeper);
            Run("chmod", "+x " + sleeper);
            Process running = Run(sleeper, "60", work);

            Assert.Equal(0, UpdateTask($"-p {name} -c '--job test' -w 0"));

            Assert.True(running.WaitForExit(5000));
            Assert.Equal("--job test", Started);
        }

        [Fact]
        public void SettingsUpdateReplacesTargetBySourceKeepsABackupAndRestarts()
        {
            string source = Directory.CreateDirectory(Path.Combine(work, "new")).FullName;
            string target = Directory.CreateDirectory(Path.Combine(work, "config")).FullName;
            File.WriteAllText(Path.Combine(source, "a.xml"), "new");
            File.WriteAllText(Path.Combine(target, "old.xml"), "old");

            Assert.Equal(0, UpdateTask($"-p {name} -s '{source}' -t '{target}'"));

            Assert.Equal(new[] { "a.xml" }, Directory.GetFiles(target).Select(Path.GetFileName));
            // The old file must survive somewhere in the work folder outside the target, as the
            // backup.
            Assert.Contains(Directory.GetFiles(work, "old.xml", SearchOption.AllDirectories), f => !f.StartsWith(target));
            Assert.Equal("", Started);
        }

        [Fact]
        public void MissingSourceFolderFallsBackToRestart()
        {
            string target = Directory.CreateDirectory(Path.Combine(work, "config")).FullName;
            File.WriteAllText(Path.Combine(target, "old.xml"), "old");

            // The target must stay unchanged while the restart still happens with empty arguments.
            Assert.Equal(0, UpdateTask($"-p {name} -s {Path.Combine(work, "missing")} -t {target}"));

            Assert.True(File.Exists(Path.Combine(target, "old.xml")));
            Assert.Equal("", Started);
        }
    }
}
