/*
 * Background service that periodically scans a ticket folder for *.item files and archives those
 * whose state and age allow it. It can also list the same files with their archiving timing for a
 * caller. Initialize must run first: it resolves the license and QLink settings services, picks
 * the folder and search depth, registers the matching settings and builds the shared
 * ArchiverContext. Start then runs Execute on a lowest-priority thread that calls EnumerateTickets
 * every 60 seconds until Stop cancels it. The scan and the listing both lead into the static
 * Archive method, which takes the roll for exclusive use, repairs its directory name and deletes
 * the ticket file after a successful archive.
 */
using AuxiliaryFunctions.IO;
using NLog;
using Brilato.Licensing;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;
using RollTicket = TubeSystem.Objects.Orders.RollTicket;

namespace TubeSystem.Workflow.Archiving
{
    /// <summary>
    /// Enumerates all ticket-files in a headless QLink system (ThroughPut, IRMA etc...).
    /// This class looks for files in <see cref="Directories.PathOrders"/> folder.
    /// </summary>
    public class TicketArchiver : ITicketArchiver, IInitializableService
    {
        /// <summary>
        /// Commands cancellation (service is being stopped).
        /// </summary>
        CancellationTokenSource m_cancelSource;

        /// <summary>
        /// Ticket archiving object that is managed by the QLink service.
        /// </summary>
        ArchiverContext m_archiver = null;

        /// <summary>
        /// Non-null from Start until Stop; Start creates a thread only while this is null.
        /// </summary>
        Thread m_archiverThread;
        /// <summary>
        /// Pause between scans; the wait ends early when cancellation is requested.
        /// </summary>
        const int ArchivingPauseTimeSeconds = 60;

        public bool IsRunning
        {
            // False before Start, after Stop, and once the thread has returned from Execute.
            get { return ((m_archiverThread != null) && (m_archiverThread.IsAlive)); }
        }

        /// <summary>
        /// Set by Initialize: the temp folder, top level only, on a rewinder license, otherwise the
        /// TicketSystem folder under the orders path including all subdirectories.
        /// </summary>
        string m_SearchDirectory;
        SearchOption m_SearchOption;
        static NLog.Logger log = LogManager.GetCurrentClassLogger();

        ILicenseService m_LicenseService;
        IQLinkSettings m_QLinkSettings;

        public TicketArchiver()
        {
            // Registers itself in the constructor, before Initialize has resolved any
            // dependencies.
            ServiceExtensions.Register(this);
        }

        /// <summary>
        /// Starts ticket archiving processing in background.
        /// </summary>
        public void Start()
        {
            if (!this.Initialized)
                throw new InvalidOperationException("Not yet initialized!");

            // Calling Start again while a thread exists does nothing; each new thread gets a new
            // token source because a cancelled source stays cancelled.
            if (m_archiverThread == null)
            {
                m_cancelSource = new CancellationTokenSource();
                m_archiverThread = new Thread(Execute);
                m_archiverThread.Priority = ThreadPriority.Lowest;
                m_archiverThread.Start();
            }
        }

        /// <summary>
        /// Stops ticket archiving processing in background.
        /// </summary>
        public void Stop()
        {
            if (!this.Initialized)
                throw new InvalidOperationException("Not yet initialized!");

            if (IsRunning)
            {
                log.Info("Stopping TicketArchiver");
                LogManager.Flush();
                // Raised back to normal so Join does not wait long on a starved lowest-priority
                // thread; raised before the cancel, while the thread is surely still alive.
                m_archiverThread.Priority = ThreadPriority.Normal;
                m_cancelSource.Cancel();
                // Join blocks until Execute sees the token and exits, which can take until the
                // current file is done, since EnumerateTickets checks cancellation only between
                // files.
                m_archiverThread.Join();
                // Both fields are cleared so that a later Start builds a fresh thread and token.
                m_cancelSource = null;
                m_archiverThread = null;
            }
        }

        /// <summary>
        /// Initialize returns at once after both services have been found; if either lookup yields
        /// nothing, the rest stays unset, Start and Stop keep throwing, and a later Initialize
        /// tries again.
        /// </summary>
        public bool Initialized { get { return (m_QLinkSettings != null) && (m_LicenseService != null); } }
        public void Initialize()
        {
            if (this.Initialized)
                return;

            m_LicenseService = ServiceExtensions.Services[ServiceType.License] as ILicenseService;
            m_QLinkSettings = ServiceExtensions.Settings[SettingsType.QLink] as IQLinkSettings;

            if (Initialized)
            {
                ArchivingSettings arcSettings;
                // The license decides both where tickets are looked for and which settings class
                // is registered; RewinderArchivingSettings fits the ArchivingSettings variable, so
                // the context takes either.
                if (m_LicenseService.IsQLinkRewinder())
                {
                    m_SearchDirectory = Directories.PathTemp;
                    m_SearchOption = SearchOption.TopDirectoryOnly;
                    arcSettings = new RewinderArchivingSettings();
                    arcSettings.Register();
                }
                else
                {
                    // all ticket files are located at .\Orders\JOB_upper_lower\TicketSystem
                    m_SearchDirectory = Path.Combine(Directories.PathOrders, "TicketSystem");
                    m_SearchOption = SearchOption.AllDirectories;
                    arcSettings = new ArchivingSettings();
                    arcSettings.Register();
                }
                this.m_archiver = new ArchiverContext(arcSettings);
            }
        }

        public ServiceType ServiceType { get { return ServiceType.TicketArchiver; } }

        /// <summary>
        /// Executes ticket archiving processing 
        /// </summary>
        void Execute()
        {
            // Each pass scans first and waits afterwards, so the first scan runs as soon as the
            // thread starts.
            while (!m_cancelToken.IsCancellationRequested)
            {
                EnumerateTickets();
                try
                {
                    // WaitOne returns at once when the token is cancelled, so Stop does not wait
                    // out the rest of the pause.
                    m_cancelToken.WaitHandle.WaitOne(ArchivingPauseTimeSeconds * 1000);
                }
                catch
                { }
            }
            log.Info("TicketArchiver stopped.");
        }

        /// <summary>
        /// Enumerates all ticket-files in a headless QLink system (ThroughPut, IRMA etc...).
        /// This method looks for files in <see cref="Directories.PathOrders"/> folder.
        /// </summary>
        void EnumerateTickets()
        {
            try
            {
                // The file list is taken in full before processing starts; a failure to list, such
                // as a missing folder, ends this pass silently and the next pass runs after the
                // pause.
                string[] ticketFileNames = Directory.EnumerateFiles(m_SearchDirectory, "*.item", m_SearchOption)
                    .ToArray();
                foreach (var ticketFileName in ticketFileNames)
                {
                    if (m_cancelToken.IsCancellationRequested)
                        return;

                    try
                    {
                        // A listed file may have disappeared since the list was taken, for example
                        // after an earlier archive in the same pass.
                        if (File.Exists(ticketFileName))
                        {
                            using (FileLock fLock = new FileLock(ticketFileName))
                            {
                                // Only when IsLocked reports true is the ticket archived;
                                // otherwise it is left for a later pass.
                                if (fLock.IsLocked)
                                {
                                    ArchiveTicket(m_archiver, ticketFileName);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one file is logged and the loop goes on with the next file.
                        log.Warn(ex, "Error during processing of {0}. ", ticketFileName);
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Lazy iterator: nothing is read until the caller enumerates, and the folder is listed
        /// again on each enumeration. Unlike the background scan it takes no FileLock; each ticket
        /// is loaded, its size is refreshed, and it is wrapped together with the timing the context
        /// reports for it.
        /// </summary>
        public IEnumerable<IRollTicket> ListArchiveTickets()
        {
            string[] ticketFileNames = null;
            try
            {
                ticketFileNames = Directory.EnumerateFiles(m_SearchDirectory, "*.item", m_SearchOption)
                    .ToArray();
            }
            catch
            { }
            if (ticketFileNames != null)
            {
                foreach (var ticketFileName in ticketFileNames)
                {
                    ArchivingInfo resultTicket = null;
                    // The result is yielded after the try block because C# does not allow yield
                    // return inside a try that has a catch clause; files that fail to load are
                    // skipped without notice.
                    try
                    {
                        if (File.Exists(ticketFileName))
                        {
                            var roll = CustomXmlDeserializer.DeserializeTypeFile<RollTicket>(ticketFileName,
                                                                                             1,
                                                                                             Path.GetDirectoryName(ticketFileName));
                            roll.DeserializedFrom = Path.GetDirectoryName(ticketFileName);
                            roll.UpdateRollSize();
                            var archivingInfo = m_archiver.GetArchivingInfo(roll);
                            resultTicket = new ArchivingInfo()
                            {
                                Ticket = roll,
                                ArchiveIn = archivingInfo.min_age,
                                ArchiveAfter = archivingInfo.max_age,
                                ArchiveMode = archivingInfo.mode,
                                ArchiveRoll = () =>
                                {
                                    // The closure captures this file name and the loaded roll, so
                                    // a later call to Archive on the entry acts on the ticket as
                                    // it was when listed; checkDate false is passed where the
                                    // background scan uses the default true.
                                    return Archive(m_archiver, ticketFileName, roll, checkDate: false);
                                },
                            };
                        }
                    }
                    catch
                    { }
                    if (resultTicket != null)
                        yield return resultTicket;
                }
            }
        }

        /// <summary>
        /// Used by the background scan: it loads the ticket from its file, records the folder it
        /// came from, and hands it to Archive with the age check enabled.
        /// </summary>
        internal static void ArchiveTicket(IArchiverContext archiver, string ticketFileName)
        {
            var rollTicket = CustomXmlDeserializer.DeserializeTypeFile<RollTicket>(ticketFileName,
                                                                                   1,
                                                                                   Path.GetDirectoryName(ticketFileName));
            rollTicket.DeserializedFrom = Path.GetDirectoryName(ticketFileName);
            Archive(archiver, ticketFileName, rollTicket);
        }

        /// <summary>
        /// Returns true only when the ticket was archived and its file deleted. A roll is taken up
        /// when it needs renaming or when the context allows archiving, and the exclusive
        /// registration must succeed, otherwise nothing happens and false is returned.
        /// </summary>
        static bool Archive(IArchiverContext archiver, string ticketFileName,
                            RollTicket roll, bool checkDate = true)
        {
            var usages = new RollUserList(roll);
            if (roll.NeedsRenaming || archiver.CanArchive(roll, checkDate))
            {
                if (usages.RegisterExclusive("Archiver", 0))
                {
                    try
                    {
                        // When the directory name was corrected, the stored file name is reset and
                        // the ticket rewritten to the same path, so the file on disk holds the
                        // corrected data.
                        if (roll.CorrectDirectoryName())
                        {
                            roll.FileNameWithoutExt = null;
                            roll.StoreTicket(ticketFileName);
                        }
                        // Checked again because a roll can get this far only for renaming, and
                        // such a roll is rewritten but not archived; the ticket file is deleted
                        // only after the context reports success.
                        if (archiver.CanArchive(roll, checkDate) && archiver.Archive(roll))
                        {
                            File.Delete(ticketFileName);
                            return true;
                        }
                    }
                    finally
                    {
                        // Runs on every way out of the try, including exceptions; a failed
                        // unregister is only logged.
                        if (!usages.Unregister("Archiver", 3000))
                        {
                            log.Warn("Couldn't unregister {0} for roll {1}", "Archiver", roll.RollUniqueID);
                        }
                    }
                }
            }
            return false;
        }

        public void CheckSpace()
        {
            m_archiver.CheckSpace();
        }

        /// <summary>
        /// Reads the current source's token, so it can only be used between Start and Stop, while
        /// the source exists.
        /// </summary>
        private CancellationToken m_cancelToken { get { return m_cancelSource.Token; } }

        #region ArchivingInfo
        /// <summary>
        /// Listing entry returned by ListArchiveTickets: it forwards the IRollTicket members to the
        /// wrapped ticket and adds the archiving mode, the two time spans from the context and a
        /// deferred archive action.
        /// </summary>
        public class ArchivingInfo : IRollTicket
        {
            public IRollTicket Ticket { get; set; }

            internal Func<bool> ArchiveRoll;
            public TimeSpan? ArchiveIn { get; set; }
            public TimeSpan? ArchiveAfter { get; set; }
            public ArchivingMode ArchiveMode { get; set; }
            /// <summary>
            /// Divides RollSize by 1024 * 1024 and rounds up, so 1,572,864 gives 1.5 and reports 2.
            /// </summary>
            public int SizeMB { get { return (int)Math.Ceiling(Ticket.RollSize / (1024d * 1024)); } }

            public bool Archive()
            {
                // ArchiveRoll is set only by ListArchiveTickets, so this runs the shared archive
                // path for the file the entry was listed from.
                return ArchiveRoll.Invoke();
            }

            #region IRollTicket
            public DateTime CreationDate { get { return Ticket.CreationDate; } }
            public int DefectCounter
            {
                get { return Ticket.DefectCounter; }
                set { Ticket.DefectCounter = value; }
            }

            public double DefectRate { get { return Ticket.DefectRate; } }

            public int InspectionOffCounter
            {
                get { return Ticket.InspectionOffCounter; }
                set { Ticket.InspectionOffCounter = value; }
            }

            public int LastAutoCreatedUserWasteIndex { get { return Ticket.LastAutoCreatedUserWasteIndex; } }

            public DateTime CreationTime { get { return Ticket.CreationTime; } }

            public DateTime PendingTime { get { return Ticket.PendingTime; } }

            public DateTime DeletedTime { get { return Ticket.DeletedTime; } }

            public DateTime SkippedTime { get { return Ticket.SkippedTime; } }

            public DateTime SealedTime { get { return Ticket.SealedTime; } }

            public DateTime FinishedTime { get { return Ticket.FinishedTime; } }

            public DateTime ArchivedTime { get { return Ticket.ArchivedTime; } }

            public TubeContracts.Inspection.IRepeatConfig RepeatConfig
            {
                get { return Ticket.RepeatConfig; }
                set { Ticket.RepeatConfig = value; }
            }

            public int RepeatCounter
            {
                get { return Ticket.RepeatCounter; }
                set { Ticket.RepeatCounter = value; }
            }

            public RollState State { get { return Ticket.State; } }

            public string TemplateName { get { return Ticket.TemplateName; } }

            public double TotalLength_m { get { return Ticket.TotalLength_m; } }

            public string Version { get { return Ticket.Version; } }

            public RollTicketUsage AllowedUsage { get { return Ticket.AllowedUsage; } }

            public bool IsValid { get { return Ticket.IsValid; } }

            public string RollHash { get { return Ticket.RollHash; } }

            public double LostMeters
            {
                get { return Ticket.LostMeters; }
                set { Ticket.LostMeters = value; }
            }

            public double LostRepeats { get { return Ticket.LostRepeats; } }

            public string AbsoluteDirectory { get { return Ticket.AbsoluteDirectory; } }
            public string ArticleID { get { return Ticket.ArticleID; } }
            public string ArticleDescription { get { return Ticket.ArticleDescription; } }
            public string RollDescription { get { return Ticket.RollDescription; } }
            public string DeserializedFrom
            {
                get { return Ticket.DeserializedFrom; }
                set { Ticket.DeserializedFrom = value; }
            }
            public string FileNameWithoutExt
            {
                get { return Ticket.FileNameWithoutExt; }
                set { Ticket.FileNameWithoutExt = value; }
            }
            public string CorrectedFileNameWithoutExt
            {
                get { return Ticket.CorrectedFileNameWithoutExt; }
            }
            public string InspectionMachineName { get { return Ticket.InspectionMachineName; } }
            public string InspectionMachineSerialNumber { get { return Ticket.InspectionMachineSerialNumber; } }
            public bool IsEmpty { get { return Ticket.IsEmpty; } }
            public string Operator { get { return Ticket.Operator; } }
            public string OrderID { get { return Ticket.OrderID; } }
            public bool HasOrder { get { return Ticket.HasOrder; } }
            public string OrderDescription { get { return Ticket.OrderDescription; } }
            public int OrderPosition { get { return Ticket.OrderPosition; } }
            public string RelativeDirectory
            {
                get { return Ticket.RelativeDirectory; }
                set { Ticket.RelativeDirectory = value; }
            }
            public string RollUniqueID { get { return Ticket.RollUniqueID; } }
            public string RollID
            {
                get { return Ticket.RollID; }
                set { Ticket.RollID = value; }
            }
            public int RollNumber { get { return Ticket.RollNumber; } }

            public bool IsProductionRoll { get { return Ticket.IsProductionRoll; } }

            public bool IsInProduction { get { return Ticket.IsInProduction; } }

            public bool CountNotInsepctedAsBad { get { return Ticket.CountNotInsepctedAsBad; } }

            public long RollSize { get { return Ticket.RollSize; } }

            /// <summary>
            /// Explicit implementation so that the short Version of IBinaryBase does not clash with
            /// the string Version above.
            /// </summary>
            short TubeContracts.IO.IBinaryBase.Version
            {
                get { return ((TubeContracts.IO.IBinaryBase)Ticket).Version; }
                set { ((TubeContracts.IO.IBinaryBase)Ticket).Version = value; }
            }

            public bool IsFixedSize { get { return Ticket.IsFixedSize; } }

            public int StorageSize { get { return Ticket.StorageSize; } }

            public DateTime StateTime { get { return Ticket.StateTime; } }

            public double ToLength_m(double repeatCount)
            {
                return Ticket.ToLength_m(repeatCount);
            }

            public double ToLength_mm(double repeatCount)
            {
                return Ticket.ToLength_mm(repeatCount);
            }

            public double ToRepeats(double length_mm)
            {
                return Ticket.ToRepeats(length_mm);
            }

            public double ToLabels(double repeatCount)
            {
                return Ticket.ToLabels(repeatCount);
            }

            public double ToImages(double repeatCount)
            {
                return Ticket.ToImages(repeatCount);
            }

            public IRollTicket Clone()
            {
                return Ticket.Clone();
            }

            public void ChangeState(RollState newState)
            {
                Ticket.ChangeState(newState);
            }

            public bool IsSameRollAs(IRollTicket other)
            {
                return Ticket.IsSameRollAs(other);
            }

            public bool CorrectDirectoryName()
            {
                return Ticket.CorrectDirectoryName();
            }

            public bool TryUpdateHash(RollTicketUsage explicitUsage = RollTicketUsage.None)
            {
                return Ticket.TryUpdateHash(explicitUsage);
            }

            public void UpdateCounter(int repeats, int defects, int notInspected)
            {
                Ticket.UpdateCounter(repeats, defects, notInspected);
            }

            /// <summary>
            /// Declared with a no-op handler so the event field is never null; this wrapper itself
            /// does not raise it.
            /// </summary>
            public event LaneIDChangedDelegate LaneIDChanged = (i, o, n) => { };

            public LaneProcessingState GetLaneState(int lane)
            {
                return Ticket.GetLaneState(lane);
            }

            public LaneProcessingState[] GetLaneStates()
            {
                return Ticket.GetLaneStates();
            }

            public bool ChangeLaneState(int lane, LaneProcessingState state, bool notifyChange = true)
            {
                return Ticket.ChangeLaneState(lane, state, notifyChange);
            }

            /// <summary>
            /// ChangeLaneStates, UpdateLanes and all lane ID members throw NotSupportedException,
            /// while lane state reads and single-lane state changes are forwarded to the ticket.
            /// </summary>
            public void ChangeLaneStates(LaneProcessingState[] states)
            {
                throw new NotSupportedException();
            }

            public event LaneStateChangedDelegate LaneStateChanged = (s) => { };

            public void UpdateLanes(TubeContracts.Inspection.IRepeatConfig repeatConfig)
            {
                throw new NotSupportedException();
            }

            public bool IsSameRollAs(string uniqueOrderID)
            {
                return ((IRollTicketInfo)Ticket).IsSameRollAs(uniqueOrderID);
            }

            public void UpdateRollSize()
            {
                ((IRollTicketInfo)Ticket).UpdateRollSize();
            }

            public bool ChangeLaneID(int lane, string id, bool notifyChange = true)
            {
                throw new NotSupportedException();
            }

            public void ChangeLaneIDs(string[] names)
            {
                throw new NotSupportedException();
            }

            public string GetLaneID(int laneIndex)
            {
                throw new NotSupportedException();
            }

            public string[] GetLaneIDs()
            {
                throw new NotSupportedException();
            }
            #endregion IRollTicket
        }
        #endregion ArchivingInfo
    }
}
