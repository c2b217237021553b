/*
 * Archives a roll by looking up the settings for its current state and handing the roll to that
 * state's archiver strategy. When overwriting archived rolls is allowed, Archive first checks the
 * destination drive. If free space is short, FreeSpaceForOverwrite deletes older rolls, or moves
 * them to a next-level path, until enough is reclaimed. CheckSpace separately warns when a
 * destination drops below a configured GB threshold. The two alert flags are instance state shared
 * across calls.
 */
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using NLog;
using JalbeNix.ServiceRegistry;
using JalbeNix.Serialization.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;
using TubeResources;
using TubeSystem.Objects.Orders;

namespace TubeSystem.Workflow.Archiving
{
    internal class ArchiverContext : IArchiverContext
    {
        private static Logger log = LogManager.GetCurrentClassLogger();
        private ArchivingSettings m_settings;
        private IQLinkSettings m_QLinkConfig;
        /// <summary>
        /// Minimum space to keep free on the destination, in bytes; for example 500 MB becomes
        /// 524,288,000.
        /// </summary>
        private long m_MinimumBuffer;

        /// <summary>
        /// Set once the "disk too small" popup has been shown so that later Archive calls don't
        /// show it again; the popup callback writes its result back into this flag.
        /// </summary>
        private bool hideTotalSpaceAlert = false;
        private bool hideNextLevelPathNotFoundAlert = false;

        public ArchiverContext(ArchivingSettings settings)
        {
            m_settings = settings;
            // The next line reads this value, so construction fails if the QLink entry is missing
            // or is not an IQLinkSettings.
            m_QLinkConfig = ServiceExtensions.Settings[SettingsType.QLink] as IQLinkSettings;
            m_MinimumBuffer = m_QLinkConfig.OverwriteArchivedRollsMinimumSpaceMB * 1024 * 1024;
        }


        public bool CanArchive(RollTicket roll, bool checkDate = true)
        {
            // Both checks must pass: the state's setting (optionally skipping the date check) and
            // the strategy for that destination. Because of the short-circuit, the strategy is not
            // asked when the setting already refuses.
            return m_settings[roll.State].CanArchive(roll, checkDate) && GetArchiver(roll).CanArchive(roll, m_settings[roll.State].DestinationFolder);
        }

        public bool Archive(RollTicket roll)
        {

            var archiver = GetArchiver(roll);
            // The size is refreshed here because every space check below compares against
            // RollSize.
            roll.UpdateRollSize();


            var rollsize = AuxiliaryFunctions.AuxMath.BytesToSize(roll.RollSize);

            // The placeholders are out of order: {2} is the strategy name, and {3}/{4} are the
            // size value and unit from BytesToSize.
            log.Info("Archiving roll {0} ({1}, Size: {3:0.#} {4}) with {2}", roll.RollID, roll.RollUniqueID, archiver.GetType().Name, rollsize.Item1, rollsize.Item2);

            var destination = m_settings[roll.State].DestinationFolder;
            // Space checks run only when overwriting is enabled and the drive query succeeds;
            // otherwise the roll goes straight to the archiver.
            if (m_QLinkConfig.AllowOverwriteArchivedRolls && (Directories.GetDirectoryFree(destination, out _, out long free, out long total)))
            {

                // If the whole volume is smaller than the roll, no amount of deleting can help, so
                // the user is warned.
                if (total < roll.RollSize && !hideTotalSpaceAlert)
                {
                    // Alert, available space will NEVER be sufficient
                    var msgService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
                    if (msgService != null)
                    {

                        log.Warn(string.Format(TubeResources.UserMessages.ARCHIVER_SPACE_TOO_SMALL, destination, Math.Round(AuxiliaryFunctions.AuxMath.BytesToSize(total, AuxiliaryFunctions.SizeUnit.MB).Item1, 2), Math.Round(AuxiliaryFunctions.AuxMath.BytesToSize(roll.RollSize, AuxiliaryFunctions.SizeUnit.MB).Item1, 2)));

                        // The flag is set before the popup is shown so that further rolls don't
                        // raise the same popup while it is open.
                        hideTotalSpaceAlert = true;    // disable popup until service restart
                        msgService.PopupMessage(string.Format(TubeResources.UserMessages.ARCHIVER_SPACE_TOO_SMALL, destination, Math.Round(AuxiliaryFunctions.AuxMath.BytesToSize(total, AuxiliaryFunctions.SizeUnit.MB).Item1, 2), Math.Round(AuxiliaryFunctions.AuxMath.BytesToSize(roll.RollSize, AuxiliaryFunctions.SizeUnit.MB).Item1, 2)), null, null, null, MessageButtons.Ok, InteractionWindowStatus.Warning, (x) => { hideTotalSpaceAlert = x; });
                    }
                    
                }


                // The drive could hold the roll, but free space minus the buffer is short. For
                // example, with 2 GB free, a 1.5 GB roll and a 1 GB buffer, 2 < 2.5, so space is
                // reclaimed.
                if (free < roll.RollSize + m_MinimumBuffer && total > roll.RollSize)
                {
                    if (!FreeSpaceForOverwrite(roll, destination, roll.RollSize, free)) 
                        return false;     //not enough free space even for an overwrite
                }
                else if (free < roll.RollSize && total < roll.RollSize)
                {
                    // WARN: NOT ENOUGH FREE SPACE AVAILABLE
                    log.Warn(string.Format("\"{0}\" does not provide enough space ({1}MB) to archive roll {2} ({3}) with a size of {4}MB", destination, free / 1024 / 1024, roll.RollID, roll.RollUniqueID, roll.RollSize / 1024 / 1024));
                    // This is reached only when the volume itself is too small; the roll is then
                    // left unarchived.
                    return false;
                }
            }
            return archiver.Archive(roll, destination);
        }

        /// <summary>
        /// Collects candidate tickets from the destination and sorts them by state rank and age. It
        /// then deletes or moves them until the missing space is covered, and returns whether free
        /// plus reclaimed space is at least the roll size.
        /// </summary>
        private bool FreeSpaceForOverwrite(RollTicket roll, string destinationFolder, long size, long free)
        {

          
            // This order only sets the scan order; the final deletion order comes from the sort
            // with RollArchiveComparer.
            List<RollState> SortedRollStates = new List<RollState>();
            SortedRollStates.Add(RollState.Archived);           // 1. overwrite old archived tickets+directories  
            SortedRollStates.Add(RollState.ErrorArchiving);              // 2. overwrite archiving errors
            SortedRollStates.Add(RollState.Archiving);                   // 3. overwrite archiving occured
            SortedRollStates.Add(RollState.ReadyForArchiving);           // 4. overwrite rolls ready for archiving  
            SortedRollStates.Add(RollState.Finished);          // 5. overwrite processed rolls


            // The shortfall is size + buffer − free. With the numbers above it is 1.5 + 1 − 2 =
            // 0.5 GB.
            long neededFree = (free - (size + m_MinimumBuffer)) * -1;

            // The same tag is passed to RegisterExclusive and Unregister so that the registration
            // can be matched.
            var debugError = "Archiver_FreeSpaceForOverwrite";

            // A negative shortfall means the buffer is already satisfied; zero still goes on to
            // the reclaim loop.
            if (neededFree < 0)
            {
                return true;
            }

            List<RollTicket> toBeDeleted = new List<RollTicket>();


            foreach (var rollState in SortedRollStates)
            {
                // Every "*.item" ticket below this state's ticket subfolder is a candidate unless
                // it is already Overwritten.
                foreach (string file in Directory.EnumerateFiles(Path.Combine(destinationFolder, rollState.GetTicketSubfolder()), "*.item", SearchOption.AllDirectories).ToArray())
                {
                    try
                    {
                        using (var fileLock = new FileLock(file))
                        {
                            // Only tickets whose lock reports IsLocked are read; the others are
                            // skipped for this run.
                            if (fileLock.IsLocked)
                            {
                                RollTicket rollTicket = CustomXmlDeserializer.DeserializeTypeFile<RollTicket>(file, 1, Path.GetDirectoryName(file));
                                // The folder is recorded so that the ticket path can be rebuilt at
                                // deletion time.
                                rollTicket.DeserializedFrom = Path.GetDirectoryName(file);
                                if (rollTicket.State != RollState.Overwritten)  
                                {
                                    toBeDeleted.Add(rollTicket);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one ticket is logged and the scan continues with the next
                        // file.
                        log.Warn(ex, "Lock failed for \"" + file + "\" in FreeSpaceForOverwrite");
                    }
                }
            }

            
            // The roll directories at the top level, excluding the ticket store. From these, only
            // MarkedForArchiving tickets are taken.
            var directories = from dir in Directory.EnumerateDirectories(destinationFolder) where !dir.EndsWith("TicketSystem") select dir;
            foreach (string directory in directories.ToArray())
            {
                foreach (string file in Directory.EnumerateFiles(directory, "*.item", SearchOption.AllDirectories).ToArray())
                {
                    try
                    {
                        using (var fileLock = new FileLock(file))
                        {
                            if (fileLock.IsLocked)
                            {
                                RollTicket rollTicket = CustomXmlDeserializer.DeserializeTypeFile<RollTicket>(file, 1, Path.GetDirectoryName(file));
                                rollTicket.DeserializedFrom = Path.GetDirectoryName(file);
                                if (rollTicket.State == RollState.MarkedForArchiving)  
                                {
                                    toBeDeleted.Add(rollTicket);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warn(ex, "Lock failed for \"" + file + "\" in FreeSpaceForOverwrite");
                    }
                }
            }

           
            DirectoryManager dm = new DirectoryManager();

            long reclaimed = 0;

            // Lowest state rank first, then the oldest StateTime first.
            toBeDeleted.Sort(new RollArchiveComparer());

            foreach (var ticket in toBeDeleted)
            {
                // The check runs before each ticket, so the last deletion can overshoot the
                // shortfall.
                if (reclaimed > neededFree)
                {
                    break;
                }

                string ticketPath = Path.Combine(ticket.DeserializedFrom, ticket.FileNameWithoutExt + ".item");
                using (var fileLock = new FileLock(ticketPath))
                {
                    // A ticket that is locked by someone else now is skipped rather than waited
                    // for.
                    if (!fileLock.IsLocked)
                    {
                        continue;
                    }
                    try
                    {
                        RollTicket currentState = CustomXmlDeserializer.DeserializeTypeFile<RollTicket>(ticketPath, 1, Path.GetDirectoryName(ticketPath));
                        // The ticket is re-read, and the roll is touched only if its state and
                        // state time are unchanged since the scan.
                        if (currentState.State == ticket.State && currentState.StateTime == ticket.StateTime)
                        {
                            var userList = new RollUserList(ticket);
                            // Work goes ahead only with exclusive use of the roll; the finally
                            // block below releases it.
                            if (userList.RegisterExclusive(debugError))
                            {
                                try
                                {
                                    // Stays 0 when the roll directory no longer exists, but the
                                    // ticket can still be deleted below.
                                    long folderSize = 0;
                                    if (Directory.Exists(ticket.AbsoluteDirectory))
                                    {
                                        folderSize = DirSize(new DirectoryInfo(ticket.AbsoluteDirectory));
                                        // With a next-level path configured, the roll is moved
                                        // there instead of deleted, and its size still counts as
                                        // reclaimed.
                                        if (m_QLinkConfig.MoveRollNextLevelPath.Trim() != "") 
                                        {
                                            if (!Directory.Exists(m_QLinkConfig.MoveRollNextLevelPath)) 
                                            {
                                                log.Warn("Failed to resolve Path \"" + m_QLinkConfig.MoveRollNextLevelPath + "\"! Abort FreeSpaceOverwrite.");
                                               
                                                var msgService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
                                                if (msgService != null)
                                                {
                                                    msgService.PopupMessage(string.Format(TubeResources.UserMessages.MOVE_ROLL_NEXT_LEVEL_PATH_NOT_RESOLVED, m_QLinkConfig.MoveRollNextLevelPath), null, null, null, MessageButtons.Ok, InteractionWindowStatus.Warning, (x) => { hideNextLevelPathNotFoundAlert = x; });
                                                }

                                                // A missing next-level path aborts the whole
                                                // reclaim, and the roll is not archived.
                                                return false;                  
                                            }
                                            
                                            var moverStrat = ArchiverStrategyFactory.CreateArchiverStrategy(ArchivingMode.Enqueue);
                                            moverStrat.Archive(ticket, m_QLinkConfig.MoveRollNextLevelPath); 
                                            log.Info("Moving Roll \"" + ticket.RollID + " (" + ticket.RollUniqueID + ")\" to next level Path \"" + m_QLinkConfig.MoveRollNextLevelPath + "\"");
                                        }
                                        else
                                        {
                                            
                                            dm.Delete(ticket.AbsoluteDirectory);
                                            log.Info(string.Format("Deleted directory \"{0}\" and cleared {1}MB space", ticket.AbsoluteDirectory, folderSize / 1024 / 1024));
                                        }
                                    }
                                    reclaimed += folderSize;

                                    // MarkedForArchiving tickets keep their ticket file; for all
                                    // other states the ticket is removed along with the data.
                                    if (ticket.State != RollState.MarkedForArchiving)  
                                    {
                                        // Delete Rollticket if roll has already been overwritten
                                        File.Delete(ticketPath);
                                        log.Info("Deleted ticket \"" + ticketPath + "\"");

                                    }
                                }
                                finally
                                {
                                    userList.Unregister(debugError, 3000);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error with one ticket is logged, and the loop moves on to the next.
                        log.Error(ex, "Error occured when trying to delete tickets/folders in FreeSpaceForOverwrite");
                        continue;
                    }
                }
            }
            // This check leaves out the buffer. With 2 GB free, a 1.5 GB roll and nothing
            // reclaimed, 2 ≥ 1.5, so it returns true.
            if (reclaimed + free < size)
            {
                log.Warn(string.Format("After deleting tickets / folders ({0}MB) there is still not enough needed space ({1}MB) provided. Current free space: {2}", reclaimed / 1024 / 1024, size / 1024 / 1024, (reclaimed + free) / 1024 / 1024));
                return false;
            }

            return true;
        }


        /// <summary>
        /// Adds up file lengths recursively through every subdirectory; I/O errors propagate to the
        /// caller.
        /// </summary>
        private static long DirSize(DirectoryInfo d)
        {
            long size = 0;
            FileInfo[] fis = d.GetFiles();
            foreach (FileInfo fi in fis)
            {
                size += fi.Length;
            }

            DirectoryInfo[] dis = d.GetDirectories();
            foreach (DirectoryInfo di in dis)
            {
                size += DirSize(di);
            }
            return size;
        }

        /// <summary>
        /// Orders deletion candidates by how disposable their state is, then oldest first.
        /// </summary>
        private class RollArchiveComparer : IComparer<IRollTicket>
        {
            public int Compare(IRollTicket x, IRollTicket y)
            {
                if (GetRollStateIndex(x.State) != GetRollStateIndex(y.State))
                {
                    return GetRollStateIndex(x.State) < GetRollStateIndex(y.State) ? -1 : 1;
                }
                else
                {
                    return x.StateTime < y.StateTime ? -1 : x.StateTime == y.StateTime ? 0 : 1;   // Oldest first
                }
            }


            /// <summary>
            /// Archived is 0; ErrorArchiving and MarkedForArchiving share 1; Archiving is 2,
            /// ReadyForArchiving 3, Finished 4. Any other state ranks 10 and is reclaimed last.
            /// </summary>
            private int GetRollStateIndex(RollState state)
            {
                switch (state)
                {
                    case RollState.Finished: return 4;
                    case RollState.ReadyForArchiving: return 3;
                    case RollState.Archiving: return 2;
                    case RollState.Archived: return 0;
                    case RollState.ErrorArchiving: return 1;
                    case RollState.MarkedForArchiving: return 1;
                    default: return 10;
                }
            }
        }


        /// <summary>
        /// min_age comes from the setting's ArchiveIn. max_age is null when ArchiveAfterSeconds is
        /// uint.MaxValue; for example, 3600 gives one hour.
        /// </summary>
        public (TimeSpan? min_age, TimeSpan? max_age, ArchivingMode mode) GetArchivingInfo(RollTicket roll)
        {
            var setting = m_settings[roll.State];
            var first = setting.ArchiveIn(roll);
            var second = setting.ArchiveAfterSeconds != uint.MaxValue ? TimeSpan.FromSeconds(setting.ArchiveAfterSeconds) : (TimeSpan?)null;

            return (first, second, setting.Mode);
        }
        private IArchiverStrategy GetArchiver(RollTicket roll)
        {
            return m_settings[roll.State].GetArchiver();
        }

        public void CheckSpace()
        {
            var msgService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
            if (msgService != null)
            {
                // Each state with a destination is checked on its own, so a shared destination can
                // warn once per state.
                foreach (var rollstate in m_settings.Archiver.Keys)
                {
                    var setting = m_settings[rollstate];
                    if (setting.HasDestination && Directories.GetDirectoryFree(setting.DestinationFolder, out string root, out long free, out long total))
                    {
                        if (m_settings.WarnArchiverDestinationSpaceGB > 0)
                        {
                            // The GB threshold is converted with long literals; for example, 5 GB
                            // is 5,368,709,120 bytes.
                            if (free < (m_settings.WarnArchiverDestinationSpaceGB * 1024L * 1024L * 1024L)) // free < xxx GB
                            {
                                // The user gets a popup only when overwriting is off; with
                                // overwriting on, Archive reclaims space, so the warning is only
                                // logged.
                                if (!m_QLinkConfig.AllowOverwriteArchivedRolls)
                                {
                                    msgService.PopupMessage(string.Format(TubeResources.UserMessages.ARCHIVER_GETTING_FULL_WARNING, rollstate, setting.DestinationFolder, AuxiliaryFunctions.AuxMath.BytesToSize(free, AuxiliaryFunctions.SizeUnit.MB).Item1));
                                }
                                else
                                {
                                    log.Warn(string.Format(TubeResources.UserMessages.ARCHIVER_GETTING_FULL_WARNING, rollstate, setting.DestinationFolder, AuxiliaryFunctions.AuxMath.BytesToSize(free, AuxiliaryFunctions.SizeUnit.MB).Item1));

                                }
                                
                            }
                        }
                    }
                }
            }
        }
    }
}
