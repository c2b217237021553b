/*
 * Restarts a named program, optionally copying settings from one folder to another while it is
 * stopped. Main fills the static option properties from the command line, defaults the process
 * name, then derives the mode from whether both directories exist. Running instances of the
 * process are stopped first. The configuration is copied only in UpdateSettings mode, and only
 * after those instances have exited. The executable is then started again.
 */
namespace UpdateTask {
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Threading;

  using AuxiliaryFunctions.Configuration;

  using Utility.CommandLine;

  public enum ReasonForRestart {
    None,
    UpdateSettings,
    Restart,
  }

  internal class Program {
    [Argument('p', "process", "The process to start")]
    private static string ProcessName {
      get;
      set;
    }

    [Argument('s', "source", "The source directory")]
    private static string SourceDirectory {
      get;
      set;
    }

    [Argument('t', "target", "The target directory")]
    private static string TargetDirectory {
      get;
      set;
    }

    [Argument('c', "commandline", "The command line arguments")]
    private static string CommandLine {
      get;
      set;
    }

    [Argument('w', "wait", "The seconds to wait before the process is terminated")]
    private static int WaitForExitSeconds {
      get;
      set;
    }

    /// <summary>
    /// A new start info is built on each read from the current property values, so it must be read
    /// after CheckArguments. The executable is looked up in the working directory, not beside the
    /// updater: for example, -p Foo gives Foo.exe in the current directory.
    /// </summary>
    private static ProcessStartInfo ProcInfo => new ProcessStartInfo {
      FileName = Path.Combine(Directory.GetCurrentDirectory(), ProcessName + ".exe"),
      Arguments = CommandLine,
    };

    /// <summary>
    /// If either directory is missing or does not exist, the mode falls back to a plain restart, so
    /// a settings copy needs both to be valid.
    /// </summary>
    private static ReasonForRestart Mode => string.IsNullOrEmpty(SourceDirectory) ||
                                            !Directory.Exists(SourceDirectory) ||
                                            string.IsNullOrEmpty(TargetDirectory) ||
                                            !Directory.Exists(TargetDirectory)
                                              ? ReasonForRestart.Restart
                                              : ReasonForRestart.UpdateSettings;

    private static void Main() {
      // This must run first because it sets the attributed static properties that every later step
      // reads. If -w is not given, WaitForExitSeconds stays 0.
      Utility.CommandLine.Arguments.Populate();
      CheckArguments();
      ReasonForRestart mode = Mode;
      if(mode > ReasonForRestart.None) {
        StopProcess();
        if(mode == ReasonForRestart.UpdateSettings) {
          Console.WriteLine(@"No (more) TubeScan processes running....");
          Console.WriteLine($@"Start copying {SourceDirectory} => {TargetDirectory}....");
          SettingsControl.UpdateConfig(SourceDirectory, TargetDirectory);
          Console.WriteLine(@"Update process finished successfully.");
          Thread.Sleep(200);
        }
        StartProcess();
      }
    }

    private static void CheckArguments() {
      if(string.IsNullOrEmpty(ProcessName)) {
        ProcessName = "TubeScan";
      }
    }

    /// <summary>
    /// Polls every 500 ms until every instance found at the start has exited. Once more than
    /// WaitForExitSeconds have passed, any survivor is killed and waited for. With -w 5 instances
    /// get about 5.5 s, the first poll past 5 s; with the default 0 they are killed at the first
    /// poll. Instances started after the lookup are not seen.
    /// </summary>
    private static void StopProcess() {
      Console.Write($@"Trying to stop all instances of process '{ProcessName}'...");
      Process[] runningInstances = Process.GetProcessesByName(ProcessName);
      if(runningInstances != null && runningInstances.Length > 0) {
        bool allExited = false;
        Stopwatch timer = new Stopwatch();
        timer.Start();
        while(!allExited) {
          Thread.Sleep(500);
          allExited = true;
          foreach(Process runningInstance in runningInstances) {
            // Mono's WaitForExit can return before a process that is not its child has gone, so
            // an instance that exited meanwhile is not killed again.
            if(timer.Elapsed.TotalSeconds > WaitForExitSeconds && !runningInstance.HasExited) {
              runningInstance.Kill();
              runningInstance.WaitForExit();
            }
            allExited &= runningInstance.HasExited;
          }
        }
      }
      Console.WriteLine(@"ok");
    }

    private static void StartProcess() {
      ProcessStartInfo info = ProcInfo;
      if(File.Exists(info.FileName)) {
        Console.WriteLine($@"Starting {info.FileName}...");
        Process process = Process.Start(info);
        // Waits until the started process's main window answers messages (Mono has no window
        // messages to ask: its Responding stays false, so the wait is Windows only).
        while(Environment.OSVersion.Platform == PlatformID.Win32NT && !process.Responding) {
          Thread.Sleep(300);
        }
        Console.WriteLine($@"{info.FileName} running.");
      } else {
        Console.WriteLine($@"Could not find {info.FileName}...");
        // Waits for Enter so that the missing-file message stays visible.
        Console.ReadLine();
      }
    }
  }
}
