/*
 * Signs roll tickets for a usage and exports them to a folder the user picks. Signing rejects
 * null, empty and in-production rolls, then stores a backup ticket while holding an exclusive user
 * registration on the roll. Exporting first asks for confirmation when the total size is large
 * enough. It then archives the rolls on a background task in parallel batches, reporting progress
 * to a wait screen. Optionally it packages the folder with the running program and a shortcut into
 * a zip beside it.
 */
namespace JalbeNix.QLink.Services
{
    using Ionic.Zip;
    using JalbeNix.ServiceRegistry;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Reflection;
    using AuxiliaryFunctions;
    using TubeContracts;
    using TubeContracts.Enums;
    using TubeContracts.Infrastructure;
    using TubeContracts.QLink;
    using TubeSystem.Workflow;
    using TubeSystem.Workflow.Archiving;
    using IO = System.IO;
    using TubeWpfControls.Utilities;
    using System.Linq;

    using IWshRuntimeLibrary;
    using System.Windows.Forms;
    using AuxiliaryFunctions.Extensions;

    public class QLinkRollService : IService, IQLinkRollService
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public QLinkRollService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.QLinkRoll;

        public void Sign(IEnumerable<IRollTicket> rolls, RollTicketUsage usage)
        {
            foreach (var roll in rolls)
            {
                this.Sign(roll, usage);
            }
        }

        /// <summary>
        /// The checks run in order, so a null roll is never asked whether it is empty or in
        /// production.
        /// </summary>
        public void Sign(IRollTicket roll, RollTicketUsage usage)
        {
            string rejectReason = string.Empty;
            if (roll == null)
            {
                rejectReason = "was null";
            }
            else if (roll.IsEmpty)
            {
                rejectReason = "was empty";
            }
            else if (roll.IsInProduction)
            {
                rejectReason = string.Format("'{0}' was in production", roll);
            }

            if (string.IsNullOrWhiteSpace(rejectReason) == false)
            {
                log.Info(string.Format("Could not sign to be '{0}', because roll {1}.", usage, rejectReason));
                return;
            }

            const string component = "RollSigning";
            var users = new RollUserList(roll);
            // The backup is written only when this component gets the roll exclusively and the
            // hash update succeeds. Otherwise the roll is left as it was.
            if (users.RegisterExclusive(component) && roll.TryUpdateHash(usage))
            {
                try
                {
                    var backupName = $"{roll.FileNameWithoutExt}.item";
                    roll.StoreTicket(Path.Combine(roll.DeserializedFrom, backupName));
                    log.Info(string.Format("Signed roll '{0}' for {1}.", roll, usage));
                }
                catch (Exception ex)
                {
                    log.Info(ex, string.Format("Could not sign roll '{0}' to be '{1}'.", roll, usage));
                }
            }
            // Unregistering runs whether or not registration or storing succeeded, so the roll is
            // not left held by this component.
            users.Unregister(component, 3000);

        }

        public void Export( IEnumerable<IRollTicket> rolls, bool useWaitScreen, bool package)
        {
            RollExporter.Export(rolls, useWaitScreen, package);
        }

        public void Export(IRollTicket roll, bool useWaitScreen, bool package)
        {
            RollExporter.Export(new List<IRollTicket> { roll }, useWaitScreen, package);
        }
    }

    /// <summary>
    /// Exports(archives) roll tickets to a specific folder (asking for user input).<br/>
    /// Uses <see cref="ArchivingMode.Export"/>
    /// </summary>
    class RollExporter
    {
        /// <summary>
        /// One counter and lock shared by every export. Each new export resets the counter, and
        /// each finished roll increments it under the lock.
        /// </summary>
        private static int s_FinishedworkItemCount = 0;
        private static object s_MultipleLock = new object();
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private class State
        {
            public State(IRollTicket roll, string dest, int waitScreenHandle, ManualResetEvent manualResetEvent)
            {
                this.Roll = roll;
                this.Destination = dest;
                this.WaitScreenHandle = waitScreenHandle;
                this.ManualEvent = manualResetEvent;
            }

            public IRollTicket Roll { get; }
            public string Destination { get; }
            public int WaitScreenHandle { get; }
            public ManualResetEvent ManualEvent { get; }
        }

        /// <summary>
        /// A single export strategy, created once for the class, is used for all rolls, including
        /// those archived in parallel.
        /// </summary>
        private static IArchiverStrategy m_ExportStrategy = TubeSystem.Workflow.Archiving.ArchiverStrategyFactory.CreateArchiverStrategy(ArchivingMode.Export);

        public static void Export(IEnumerable<IRollTicket> rolls, bool useWaitScreen, bool package)
        {
            (double size, SizeUnit unit) size = AuxMath.BytesToSize(rolls.Sum(r => { r.UpdateRollSize(); return r.RollSize; }));
            // The number is in whatever unit BytesToSize chose. Any value above 0.5 asks the user
            // first, and export runs only from the confirm action. A value below 1 is shown scaled
            // by 1024 as KB, so 0.75 appears as 768.0KB.
            double sizeInKB = size.size;
            if (sizeInKB > 0.5)
            {
                var dspKBorMB = sizeInKB < 1 ? (size: size.size * 1024, unit: SizeUnit.KB) : size;
                InteractionWindow.Show($"Roll(s) with a total size of {dspKBorMB.size:N1}{dspKBorMB.unit} selected.\n\nDo you really want to export the roll(s)? This process may take some time.", () => ExportRolls(rolls, useWaitScreen, package), null);
            }
            else
            {
                ExportRolls(rolls, useWaitScreen, package);
            }
        }

        /// <summary>
        /// Cancelling the folder dialog ends here without exporting.
        /// </summary>
        private static void ExportRolls(IEnumerable<IRollTicket> rolls, bool useWaitScreen, bool package)
        {
            string dest;
            bool canDelete;
            if (TryGetDestinationPath(out dest))
            {
                // Checked before anything is written: only a folder that did not exist or was
                // empty may be deleted after packaging.
                canDelete = !Directory.Exists(dest) || (Directory.EnumerateFileSystemEntries(dest).Any() == false);
                Task.Run(() =>
                {
                    var rollCount = rolls.Count();
                    // Without a wait screen, int.MinValue is used as the handle.
                    int waitScreenHandle = useWaitScreen ? m_WaitScreenService.RegisterHourGlass() : int.MinValue;
                    lock (s_MultipleLock)
                    {
                        s_FinishedworkItemCount = 0;
                    }

                    try
                    {
                    // Rolls go in groups of eight, archived in parallel. Each group finishes
                    // before the next one starts.
                    foreach (var vrolls in rolls.Batch(8))
                    {
                        Parallel.ForEach(vrolls, (roll) => 
                        {
                            m_ExportStrategy.Archive(roll, dest);
                            lock (s_MultipleLock)
                            {
                                s_FinishedworkItemCount += 1;
                                // The count is incremented and reported inside the lock, so each
                                // message shows a distinct count. For example, with 10 rolls the
                                // last message reads "Exported 10 from 10 reels."
                                m_WaitScreenService.ReportProgress(waitScreenHandle, $"Exported {s_FinishedworkItemCount} from {rollCount} reels.");
                            }
                        });
                    }
                    if (package)
                    {
                        // Combining with a dummy name and taking the directory drops a trailing
                        // separator. For dest "D:\Out\", this gives "D:\Out", name "Out", and the
                        // zip "D:\Out.zip" next to the folder.
                        string destWithFolder = Path.GetDirectoryName(Path.Combine(dest, "dummy"));
                        string name = Path.GetFileName(destWithFolder);
                        // The entry assembly's folder is copied into a QLink subfolder, so the zip
                        // carries the program next to the exported rolls.
                        AuxiliaryFunctions.IO.CopyDir.Copy(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), Path.Combine(dest, "QLink"), recurse: true);
                        CreateShortcut(Path.Combine(dest, "QLinkEditor.exe.lnk"), @".\QLink\QLinkEditor.exe", "/Path .", "Run Roll Viewer");
                        using (var zipFile = new ZipFile($"{destWithFolder}.zip"))
                        {
                            // Entries are placed under the folder name, so extracting recreates
                            // that folder.
                            zipFile.AddDirectory(dest, name);
                            zipFile.Save();
                        }
                        if (canDelete)
                        {
                            Directory.Delete(dest, recursive: true);
                        }
                   }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in archiving or packaging is only logged; the caller is not
                        // informed.
                        log.Error(ex, "Could not export the roll(s).");
                    }
                    finally
                    {
                    // This runs after packaging has finished, and also when an earlier step in the
                    // task throws.
                    m_WaitScreenService.CloseWaitScreen(waitScreenHandle);
                    }
                });
            }
        }

        /// <summary>
        /// The shortcut runs the command interpreter. With the arguments used here, it gets "/C
        /// start .\QLink\QLinkEditor.exe /Path .".
        /// </summary>
        private static void CreateShortcut(string shortcutName, string target, string commandLine, string description)
        {
            WshShell shell = new WshShell();
            IWshShortcut link = (IWshShortcut)shell.CreateShortcut(shortcutName);
            link.Description = description;
            link.TargetPath = @"%COMSPEC%";
            link.Arguments = "/C start " + target + " " + commandLine;
            link.Save();
        }

        private static IWaitScreenService m_WaitScreenService => ServiceExtensions.Services[ServiceType.WaitScreen] as IWaitScreenService;

        /// <summary>
        /// Any dialog result other than OK returns false with an empty destination.
        /// </summary>
        private static bool TryGetDestinationPath(out string destination)
        {
            destination = string.Empty;
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.ShowNewFolderButton = true;

                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                destination = dlg.SelectedPath;
            }
            return true;
        }
    }
}
