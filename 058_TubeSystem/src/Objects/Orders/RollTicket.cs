/*
 * Keeps the record of one inspected roll: its IDs, order and article data, counters, state
 * timestamps, per-lane states and IDs, and a SHA-256 signature tied to licensed usage.
 * Constructors fill it from an order or from the roll counter service, deriving RollID, a unique
 * ID built from serial number plus creation time, and a directory resolved against
 * DeserializedFrom. Property setters raise the static RollTicketChanged event unless
 * IsDeserializing is set, so bulk fills (constructors, CreateEmpty, SetValues) wrap their
 * assignments in that flag. Binary persistence serializes the whole object with BinaryFormatter
 * behind a length prefix. TryUpdateHash signs the ticket and IsValid recomputes the hash to check
 * it.
 */
using AuxiliaryFunctions.IO;
using Brilato.Licensing;
using JalbeNix.Serialization.Xml;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Xml.Serialization;
using TubeContracts.Inspection;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeResources;
using TubeStorage;
using TubeSystem.Objects.RollMap;
using TubeStorage.Binary;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using NLog;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection.RollCounter;
using TubeSystem.Workflow.NetCounters;

namespace TubeSystem.Objects.Orders
{
    [Serializable]
    [DebuggerDisplay("{RollID} | {State}")]
    public class RollTicket : IBinaryAccess, IBinaryBase, IRollTicket, IRollTicketInfo, ICustomDeserializable
    {
        #region Static stuff
        /// <summary>
        /// Used only to log failures while fingerprinting roll map files.
        /// </summary>
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Raised with the ticket and the changed member's name; the empty delegate lets it be
        /// invoked without a null check. It is initialized before Empty, so it already exists while
        /// CreateEmpty runs.
        /// </summary>
        public static event Action<RollTicket, string> RollTicketChanged = delegate { };

        /// <summary>
        /// IsEmpty compares a ticket's RollUniqueID with this instance's, which CreateEmpty leaves
        /// at its initial value.
        /// </summary>
        public static readonly RollTicket Empty = CreateEmpty();

        #endregion

        public const int SerializationVersion = 1;
        public const string PublicName = "RollTicket";
        public const string CurrentVersion = "0.9";
        /// <summary>
        /// Returned by IBinaryBase.StorageSize; it is paired with IsFixedSize returning false.
        /// </summary>
        private int _fixedStorageSize = -1;
        public const string FileExtension = ".item";
        public const string ErrorExtension = ".error";
        public const string ROLL_CREATION_LOCK_NAME = "TubeScanRollCreator";

        /// <summary>
        /// Read by IBinaryBase.Version, whose setter discards assignments, so it keeps its default.
        /// </summary>
        short _version;

        #region Instance stuff
        private string m_FileNameWithoutExt;

        private RollState m_State;

        private string m_Version = "0.9";
        private string m_RollDescription = string.Empty;
        private string m_InspectionMachineName = string.Empty;
        private string m_RollID = String.Empty;
        /// <summary>
        /// Assigned directly rather than through the RepeatConfig setter, so UpdateLanes does not
        /// run for this default.
        /// </summary>
        private IRepeatConfig m_RepeatConfig = new RepeatConfig(0, 0, 0, 0, 0, 0, 0, 0, false, new IWebLane[0], 0, 0, true);


        public RollTicket() { }
        /// <summary>
        /// The directory becomes DeserializedFrom, the base that RelativeDirectory is combined with
        /// in AbsoluteDirectory.
        /// </summary>
        public RollTicket(string ticketDirectory)
        {
            DeserializedFrom = ticketDirectory;
        }

        /// <summary>
        /// currentOrder and its CurrentPosition are dereferenced in both branches, so neither may
        /// be null. OrderID, OrderPosition and RollNumber are set before GetInitialRollID because
        /// it formats them, and CreationTime is already set by its initializer when
        /// CreateUniqueRollId reads it.
        /// </summary>
        public RollTicket(string serialNumber, string inspectionMachineName, bool inProduction, IOrder currentOrder, string rollID, string defaultDirectory, string ticketDirectory, string currentJobName)
            : this(ticketDirectory)
        {
            IsProductionRoll = inProduction;
            // Suppresses change events while the constructor fills the ticket; it is cleared at
            // the end.
            IsDeserializing = true;
            InspectionMachineName = inspectionMachineName;
            ArticleID = currentOrder.CurrentPosition.ArticleID;
            ArticleDescription = currentOrder.CurrentPosition.ArticleDescription;
            OrderID = currentOrder.OrderID;
            OrderDescription = currentOrder.OrderDescription;
            OrderPosition = currentOrder.CurrentPosition.Index;
            TemplateName = currentJobName;
            if (serialNumber == null) serialNumber = "unknown";

            InspectionMachineSerialNumber = serialNumber;

            RollUniqueID = CreateUniqueRollId(InspectionMachineSerialNumber);

            if (inProduction)
            {
                // A production roll follows the position's count, e.g. CurrentRollCount 4 gives
                // RollNumber 5; a non-empty rollID argument is used as is.
                RollNumber = currentOrder.CurrentPosition.CurrentRollCount + 1;
                RollID = GetInitialRollID(rollID);

                var rid = GetRollIDWithTime();
                var orderDir = new DirectoryInfo(currentOrder.Directory);
                // Resolved against ticketDirectory, this climbs two levels and enters the order
                // folder; with ticketDirectory X\Y\Z and order folder O, AbsoluteDirectory becomes
                // X\O\ followed by the roll ID with time.
                RelativeDirectory = Path.Combine("..\\..\\", orderDir.Name, rid);
            }
            else
            {
                // The as-cast yields null if the registered service is not an
                // IRollCounterReadService, and reading RollNumber then throws.
                RollNumber = (JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService).RollNumber;
                RollID = GetInitialRollID(null);
                RelativeDirectory = String.Empty;

                // With RelativeDirectory empty, AbsoluteDirectory is defaultDirectory itself.
                DeserializedFrom = defaultDirectory;
            }
            IsDeserializing = false;
        }

        /// <summary>
        /// Renames the roll folder to the sanitized RollID plus creation time, updates the last
        /// segment of RelativeDirectory, then backs the ticket up. Returns false when no rename is
        /// needed, when the target equals the current path, or when any step throws, for example
        /// when the target folder already exists.
        /// </summary>
        public bool CorrectDirectoryName()
        {
            if (!NeedsRenaming) return false;

            var parent = Path.GetDirectoryName(AbsoluteDirectory);
            try
            {
                var newDir = Path.Combine(parent, GetRollIDWithTime());
                if (newDir == AbsoluteDirectory) return false;
                Directory.Move(AbsoluteDirectory, newDir);
                // Only the last path segment is replaced, so the "..\\..\\order" prefix from the
                // production constructor is kept.
                if (!String.IsNullOrWhiteSpace(RelativeDirectory)) RelativeDirectory = Path.Combine(Path.GetDirectoryName(RelativeDirectory), GetRollIDWithTime());

                // Runs only after the move and the path update have both succeeded.
                RollTicketExtensions.BackUpToDataDirectory(this);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Compares just the folder name, so a change to RollID or CreationTime makes this true.
        /// </summary>
        public bool NeedsRenaming { get { return Path.GetFileName(AbsoluteDirectory) != GetRollIDWithTime(); } }
        /// <summary>
        /// IsDeserializing is listed first in the initializer so the later setters, including
        /// RepeatConfig, which calls UpdateLanes, raise no events. RollID is derived afterwards
        /// from OrderID and RollNumber 0.
        /// </summary>
        private static RollTicket CreateEmpty()
        {
            var rt = new RollTicket { IsDeserializing = true, ArticleID = "DEFAULT_JOB", RollNumber = 0, DeserializedFrom = Directories.PathTemp, RepeatConfig = new RepeatConfig(0, 0, 0, 0, 0, 0, 0, 0, false, new IWebLane[0], 0, 0, true), RelativeDirectory = String.Empty };
            rt.RollID = rt.GetInitialRollID(null);
            rt.IsDeserializing = false;

            return rt;
        }



        /// <summary>
        /// Set only by the production constructor; SetValues does not copy it, so clones and loaded
        /// tickets keep this instance's value.
        /// </summary>
        [XmlIgnore]
        public bool IsProductionRoll { get; private set; }

        /// <summary>
        /// Reflects the current State, unlike IsProductionRoll, which records how the ticket was
        /// created.
        /// </summary>
        [XmlIgnore]
        public bool IsInProduction { get { return m_State == RollState.InProduction; } }

        public string Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }

        public int RollNumber { get; set; }

        /// <summary>
        /// RollSize stays -1 until this runs; it measures the folder usage on disk.
        /// </summary>
        public void UpdateRollSize()
        {
            RollSize = Directories.GetDirectoryUsed(AbsoluteDirectory);
        }

        public long RollSize { get; private set; } = -1;

        /// <summary>
        /// With RollNumber 0, as in Empty, the article ID is shown. Otherwise the stored
        /// description is used, or RollID when none is stored. Because SetValues copies the
        /// getter's result, a copy stores that fallback as an explicit description.
        /// </summary>
        public string RollDescription
        {
            get
            {
                string d = String.Empty;
                if (RollNumber == 0)
                {
                    d = ArticleID;
                }
                else
                {
                    d = String.IsNullOrEmpty(m_RollDescription) ? RollID : m_RollDescription;
                }
                return d;
            }
            set
            {
                if (m_RollDescription != value)
                {
                    m_RollDescription = value;
                    NotifyRollTicketChanged();
                }
            }
        }

        public string RollID
        {
            get { return m_RollID; }
            set
            {
                if (m_RollID != value)
                {
                    m_RollID = value;
                    NotifyRollTicketChanged();
                }
            }
        }

        /// <summary>
        /// The internal setter lets outside callers change state only through ChangeState, which
        /// also stamps the time. A move to BackedUp raises no change event.
        /// </summary>
        public RollState State
        {
            get { return m_State; }
            internal set
            {
                if (m_State != value)
                {
                    m_State = value;

                    if (value != RollState.BackedUp)
                    {
                        NotifyRollTicketChanged();
                    }
                }
            }
        }

        /// <summary>
        /// False for a blank OrderID or the NO_ORDER placeholder.
        /// </summary>
        public bool HasOrder
        {
            get { return !string.IsNullOrWhiteSpace(OrderID) && UserMessages.NO_ORDER != OrderID; }
        }

        public int OrderPosition { get; set; }

        /// <summary>
        /// The getter falls back to the serial number; the setter ignores blank values, so a name
        /// once set cannot be cleared.
        /// </summary>
        public string InspectionMachineName
        {
            get { return String.IsNullOrWhiteSpace(m_InspectionMachineName) ? InspectionMachineSerialNumber : m_InspectionMachineName; }
            set
            {
                if ((!string.IsNullOrWhiteSpace(value) && value != m_InspectionMachineName))
                {
                    m_InspectionMachineName = value;
                }
            }
        }

        public int RepeatCounter { get; set; }

        public int DefectCounter { get; set; }

        public int InspectionOffCounter { get; set; }

        /// <summary>
        /// XmlSerializer omits the element when the value equals this default.
        /// </summary>
        [DefaultValue(RollTicketUsage.None)]
        public RollTicketUsage AllowedUsage { get; set; } = RollTicketUsage.None;

        [DefaultValue(null)]
        public string RollHash { get; set; }

        /// <summary>
        /// Both hashes cover AllowedUsage, RollUniqueID and RepeatCounter and differ only in where
        /// the roll map files are looked up; a match with either counts. A null RollHash never
        /// matches, because the computed strings are never null.
        /// </summary>
        [XmlIgnore]
        public bool IsValid { get => CalculateRollHash() == RollHash || CalculateRollHash_OLD() == RollHash; }

        /// <summary>
        /// Signs the ticket when the license service permits the requested usage. With None the
        /// best allowed level is chosen: Editable if writable, else Viewable if readable. If
        /// nothing was signed and the existing signature no longer matches, usage and hash are
        /// cleared; a still-valid signature is kept. Returns true only when a signature was
        /// written.
        /// </summary>
        public bool TryUpdateHash(RollTicketUsage explicitUsage = RollTicketUsage.None)
        {
            var licensed = false;
            void Sign(RollTicketUsage u)
            {
                // AllowedUsage is part of the hashed data, so it must be set before the hash is
                // computed.
                AllowedUsage = u;
                RollHash = CalculateRollHash();
                licensed = true;
            }
            // A missing service, or one of another type, skips signing altogether.
            if (JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.License] is ILicenseService ls)
            {
                switch (explicitUsage)
                {
                    case RollTicketUsage.None:
                        if (ls.IsWritableQLink()) Sign(RollTicketUsage.Editable);
                        else if (ls.IsReadableQLink()) Sign(RollTicketUsage.Viewable);
                        break;
                    case RollTicketUsage.Viewable:
                        if (ls.IsReadableQLink()) Sign(explicitUsage);
                        break;
                    case RollTicketUsage.Editable:
                        if (ls.IsWritableQLink()) Sign(explicitUsage);
                        break;
                    default:
                        break;
                }
            }
            // IsValid is evaluated with the unchanged AllowedUsage, since Sign did not run.
            if (!licensed && !IsValid)
            {
                AllowedUsage = RollTicketUsage.None;
                RollHash = null;
            }
            return licensed;
        }
        [System.Diagnostics.DebuggerStepThrough]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerHidden]
        [System.Diagnostics.DebuggerStepperBoundary]
        [System.Security.SecurityCritical]
        private string CalculateRollHash()
        {

            // Hashes the ticket fields, then samples rollmap.tdf and rollmap.tdi under a path
            // built from OrderID. That path is relative unless OrderID is rooted, so it resolves
            // against the process's current directory.
            var sha = SHA256.Create();
            HashTicket(sha);
            HashFileFingerPrint(sha, Path.Combine(OrderID, "rollmap.tdf"));
            HashFileFingerPrint(sha, Path.Combine(OrderID, "rollmap.tdi"));

            // Finalize hash computation
            byte[] emptyData = new byte[0];
            sha.TransformFinalBlock(emptyData, 0, 0);
            // Produces uppercase hex byte pairs separated by hyphens, e.g. "3F-A0-…", 95
            // characters for 32 bytes.
            return BitConverter.ToString(sha.Hash);
        }
        [System.Diagnostics.DebuggerStepThrough]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerHidden]
        [System.Diagnostics.DebuggerStepperBoundary]
        [System.Security.SecurityCritical]
        private string CalculateRollHash_OLD()
        {

            // Same sequence as CalculateRollHash, but the roll map files are read from
            // AbsoluteDirectory.
            var sha = SHA256.Create();
            HashTicket(sha);
            HashFileFingerPrint(sha, Path.Combine(AbsoluteDirectory, "rollmap.tdf"));
            HashFileFingerPrint(sha, Path.Combine(AbsoluteDirectory, "rollmap.tdi"));

            // Finalize hash computation
            byte[] emptyData = new byte[0];
            sha.TransformFinalBlock(emptyData, 0, 0);
            return BitConverter.ToString(sha.Hash);
        }
        [System.Diagnostics.DebuggerStepThrough]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerHidden]
        [System.Diagnostics.DebuggerStepperBoundary]
        [System.Security.SecurityCritical]
        private void HashTicket(SHA256 hash)
        {
            // The three values are written back to back with no separator, e.g. "Editable", the
            // unique ID, then "1200", as UTF-8 text.
            using (var ms = new MemoryStream())
            using (var sw = new StreamWriter(ms))
            {
                sw.Write(AllowedUsage.ToString());
                sw.Write(RollUniqueID);
                sw.Write(RepeatCounter);
                // Without Flush the writer's buffered characters would be missing from the array.
                sw.Flush();
                var d = ms.ToArray();
                // Only updates the running hash state; the output buffer is the input array and
                // its content is unaffected.
                hash.TransformBlock(d, 0, d.Length, d, 0);
            }
        }
        [System.Diagnostics.DebuggerStepThrough]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerHidden]
        [System.Diagnostics.DebuggerStepperBoundary]
        [System.Security.SecurityCritical]
        private void HashFileFingerPrint(SHA256 hash, string fileName)
        {
            // add file fingerprint

            try
            {
                var buffer = new byte[65536]; // block of 64kb
                
                // The using block belongs to this if, so nothing is opened for a missing file.
                if (File.Exists(fileName))
                using (var fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // hash first block
                    var read = fs.Read(buffer, 0, buffer.Length);
                    hash.TransformBlock(buffer, 0, read, buffer, 0);

                    // hash last block
                    var streamLength = fs.Seek(0, SeekOrigin.End);
                    // For a file of 64 KB or less the first read already covered everything, so no
                    // second block is hashed.
                    var bytesToEnd = streamLength - read;
                    if (bytesToEnd > 0)
                    {
                        // For a 100 KB file the first read takes 65536 bytes, leaving 36864, so
                        // toRead is 36864.
                        var toRead = (int)Math.Min(buffer.Length, bytesToEnd); // at most 64k, but less if the file is smaller
                        fs.Seek(toRead, SeekOrigin.End);
                        read = fs.Read(buffer, 0, toRead);
                        hash.TransformBlock(buffer, 0, read, buffer, 0);
                    }
                }


            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error hashing file {0}. It won't be viewable/editable. RollState={1}", fileName, this.State);
            }
        }









        /// <summary>
        /// Percentage of repeats counted as bad. It is 100 when every lane is Waste, which also
        /// holds when there are no lanes, because All is true on an empty sequence. A nonzero count
        /// never shows below 0.1: 1 defect in 5000 repeats would be 0.02. Example: 3 defects plus 2
        /// uninspected with the flag set over 1000 repeats gives 0.5.
        /// </summary>
        [XmlIgnore]
        public double DefectRate
        {
            get
            {

                if (LanesStates.All(p => p == LaneProcessingState.Waste)) return 100;
                var counts = CountNotInsepctedAsBad ? DefectCounter + InspectionOffCounter : DefectCounter;
                if (counts == 0) return 0;
                return Math.Max(counts * 100.0 / RepeatCounter, 0.1);
            }
        }


        /// <summary>
        /// RepeatHeightMM is the length of one repeat; 2000 repeats at 250 mm gives 500 m. ToImages
        /// multiplies repeats by LaneCount and ImagesPerLane.
        /// </summary>
        public double TotalLength_m { get { return RepeatCounter * RepeatConfig.RepeatHeightMM / 1000.0; } }
        public double ToLength_m(double repeatCount) { return repeatCount * RepeatConfig.RepeatHeightMM / 1000.0; }
        public double ToLength_mm(double repeatCount) { return repeatCount * RepeatConfig.RepeatHeightMM; }
        public double ToRepeats(double length_mm) { return length_mm / RepeatConfig.RepeatHeightMM; }
        public double ToLabels(double repeatCount) { return repeatCount * RepeatConfig.LaneCount; }
        public double ToImages(double repeatCount) { return ToLabels(repeatCount) * RepeatConfig.ImagesPerLane; }

        /// <summary>
        /// Only a different reference triggers UpdateLanes, so assigning a new but equal config
        /// still resizes the lanes and raises events.
        /// </summary>
        public IRepeatConfig RepeatConfig
        {
            get { return m_RepeatConfig; }
            set
            {
                if (!ReferenceEquals(value, m_RepeatConfig))
                {
                    m_RepeatConfig = value;
                    UpdateLanes(value);
                }
            }
        }

        /// <summary>
        /// Makes DefectRate add InspectionOffCounter to the defects.
        /// </summary>
        public bool CountNotInsepctedAsBad { get; set; }

        public int LastAutoCreatedUserWasteIndex { get; set; }

        /// <summary>
        /// Path.GetFullPath collapses ".." segments and resolves relative paths against the current
        /// directory; when both parts are blank the result is empty.
        /// </summary>
        public string AbsoluteDirectory
        {
            get
            {
                var toReturn = Path.Combine(DeserializedFrom, RelativeDirectory);
                if (String.IsNullOrWhiteSpace(toReturn)) return String.Empty;
                return Path.GetFullPath(toReturn);
            }
        }

        #region State Flags
        public DateTime PendingTime { get; internal set; }
        public DateTime SkippedTime { get; internal set; }
        public DateTime DeletedTime { get; internal set; }
        public DateTime SealedTime { get; internal set; }
        public DateTime FinishedTime { get; internal set; }
        public DateTime ArchivedTime { get; internal set; }
        public DateTime BackedUpTime { get; internal set; }
        /// <summary>
        /// InProduction has no stamp of its own and reports CreationTime; any state not listed
        /// gives DateTime.MaxValue.
        /// </summary>
        public DateTime StateTime
        {
            get
            {
                switch (State)
                {
                    case RollState.Deleted: return DeletedTime;
                    case RollState.Finished: return FinishedTime;
                    case RollState.Pending: return PendingTime;
                    case RollState.Sealed: return SealedTime;
                    case RollState.Skipped: return SkippedTime;
                    case RollState.Archived: return ArchivedTime;
                    case RollState.BackedUp: return BackedUpTime;
                    case RollState.InProduction: return CreationTime;
                    default: return DateTime.MaxValue;
                }
            }
        }
        /// <summary>
        /// State is assigned before the time is stamped, so a RollTicketChanged handler still sees
        /// the previous StateTime. Moving to InProduction stamps nothing.
        /// </summary>
        public void ChangeState(RollState newState)
        {
            if (newState == State) return;
            State = newState;
            var now = DateTime.Now;

            switch (newState)
            {
                case RollState.Pending: PendingTime = now; break;
                case RollState.Skipped: SkippedTime = now; break;
                case RollState.Deleted: DeletedTime = now; break;
                case RollState.Sealed: SealedTime = now; break;
                case RollState.Finished: FinishedTime = now; break;
                case RollState.Archived: ArchivedTime = now; break;
                case RollState.BackedUp: BackedUpTime = now; break;
                default: break;
            }
        }

        #endregion

        #region Lanes

        /// <summary>
        /// Resizes states and IDs to LaneCount and gives each lane with a blank ID the name RollID
        /// plus its 1-based number, e.g. RollID "A_5" with 3 lanes gives "A_5_1" to "A_5_3".
        /// Existing IDs are kept, so they do not follow a later RollID change.
        /// </summary>
        public void UpdateLanes(IRepeatConfig repeatConfig)
        {
            var min = repeatConfig.LaneCount;
            LanesStates.Resize(min);
            LaneIDs.Resize(min);
            for (int i = 0; i < min; i++)
            {
                if (string.IsNullOrWhiteSpace(GetLaneID(i)))
                {
                    ChangeLaneID(i, string.Format("{0}_{1}", RollID, i + 1));
                }
            }

            NotifyRollTicketChanged(nameof(LanesStates));
            NotifyRollTicketChanged(nameof(LaneIDs));
        }

        /// <summary>
        /// NonSerialized keeps subscribers out of BinaryFormatter output. Load copies values into
        /// the existing instance, so handlers attached here stay attached.
        /// </summary>
        [field: NonSerialized]
        public event LaneStateChangedDelegate LaneStateChanged = delegate { };
        [field: NonSerialized]
        public event LaneIDChangedDelegate LaneIDChanged = delegate { };

        /// <summary>
        /// An overridden lane state can be replaced only by another overridden state, otherwise
        /// false is returned. LaneStateChanged fires on every change even when notifyChange is
        /// false; only the ticket-level event is deferred.
        /// </summary>
        public bool ChangeLaneState(int lane, LaneProcessingState newState, bool notifyChange = true)
        {
            var oldState = LanesStates[lane];
            if (oldState.IsOverriden() && !newState.IsOverriden()) return false;

            var needsUpdate = false;
            if (oldState != newState)
            {
                needsUpdate = true;
                LanesStates[lane] = newState;
                LaneStateChanged(new StateChangedEventArgs(lane, oldState, newState));
            }

            if (needsUpdate && notifyChange) NotifyRollTicketChanged(nameof(LanesStates));
            return needsUpdate;
        }
        /// <summary>
        /// Extra entries beyond the lane count are ignored, and lanes past the array keep their
        /// state; e.g. 5 states for 3 lanes apply the first 3. One ticket-level event is raised at
        /// most.
        /// </summary>
        public void ChangeLaneStates(LaneProcessingState[] states)
        {
            var count = Math.Min(states.Length, LanesStates.Count);
            var changed = false;
            for (int i = 0; i < count; i++)
            {
                changed |= ChangeLaneState(i, states[i], false);
            }
            if (changed) NotifyRollTicketChanged(nameof(LanesStates));
        }
        /// <summary>
        /// Same trimming as ChangeLaneStates. The single notification carries the LanesStates name,
        /// as ChangeLaneID's does.
        /// </summary>
        public void ChangeLaneIDs(string[] ids)
        {
            var count = Math.Min(ids.Length, LaneIDs.Count);
            var changed = false;
            for (int i = 0; i < count; i++)
            {
                changed |= ChangeLaneID(i, ids[i], false);
            }
            if (changed) NotifyRollTicketChanged(nameof(LanesStates));
        }

        public bool ChangeLaneID(int lane, string newID, bool notifyChange = true)
        {
            var oldState = LaneIDs[lane];

            var needsUpdate = false;
            if (oldState != newID)
            {
                needsUpdate = true;
                LaneIDs[lane] = newID;

                LaneIDChanged(lane, oldState, newID);
            }

            if (needsUpdate && notifyChange) NotifyRollTicketChanged(nameof(LanesStates));
            return needsUpdate;
        }

        /// <summary>
        /// Unlike UpdateLanes, this leaves LaneIDs untouched and fills in no IDs.
        /// </summary>
        public void UpdateLaneStates(IRepeatConfig repeatConfig)
        {
            LanesStates.Resize(repeatConfig.LaneCount);
            NotifyRollTicketChanged(nameof(LanesStates));
        }
        public LaneProcessingState GetLaneState(int lane)
        {
            return LanesStates[lane];
        }
        /// <summary>
        /// Returns a new array, so changing it does not affect the ticket.
        /// </summary>
        public LaneProcessingState[] GetLaneStates()
        {
            return LanesStates.ToArray();
        }

        public string GetLaneID(int lane)
        {
            return LaneIDs[lane];
        }

        public string[] GetLaneIDs()
        {
            return LaneIDs.ToArray();
        }
        #endregion


        #region Roll Data
        public string RollUniqueID { get;set; } = string.Empty;

        /// <summary>
        /// NoDefect is the value the collection is constructed with.
        /// </summary>
        public ResizableCollection<LaneProcessingState> LanesStates { get; set; } = new ResizableCollection<LaneProcessingState>(LaneProcessingState.NoDefect);

        public ResizableCollection<string> LaneIDs { get; set; } = new ResizableCollection<string>(string.Empty);

        public string ArticleDescription { get; set; } = string.Empty;

        public string ArticleID { get; set; } = string.Empty;

        public string OrderID { get; set; } = string.Empty;

        public string OrderDescription { get; set; } = string.Empty;

        public string Operator { get; set; } = string.Empty;

        public string InspectionMachineSerialNumber { get; set; } = string.Empty;

        /// <summary>
        /// Fixed when the object is constructed; it feeds both RollUniqueID and the folder name
        /// from GetRollIDWithTime.
        /// </summary>
        public DateTime CreationTime { get; internal set; } = DateTime.Now;

        public string TemplateName { get; set; } = string.Empty;

        public string RelativeDirectory { get; set; } = string.Empty;

        /// <summary>
        /// Not written to XML, so a loader has to set it after reading; it is the base of
        /// AbsoluteDirectory.
        /// </summary>
        [XmlIgnore]
        public string DeserializedFrom { get; set; } = string.Empty;
        #endregion

        /// <summary>
        /// Copies the other ticket's values under IsDeserializing so no events fire. Fields not
        /// listed, such as TemplateName, BackedUpTime, LostMeters, IsProductionRoll and RollSize,
        /// keep this instance's values.
        /// </summary>
        private void SetValues(RollTicket other)
        {
            IsDeserializing = true;
            RollID = other.RollID;
            Operator = other.Operator;
            RollUniqueID = other.RollUniqueID;
            ArticleID = other.ArticleID;
            ArticleDescription = other.ArticleDescription;
            RollNumber = other.RollNumber;
            RelativeDirectory = other.RelativeDirectory;
            DeserializedFrom = other.DeserializedFrom;
            InspectionMachineName = other.InspectionMachineName;
            InspectionMachineSerialNumber = other.InspectionMachineSerialNumber;
            OrderID = other.OrderID;
            OrderDescription = other.OrderDescription;
            OrderPosition = other.OrderPosition;
            RollDescription = other.RollDescription;
            RepeatCounter = other.RepeatCounter;
            DefectCounter = other.DefectCounter;
            InspectionOffCounter = other.InspectionOffCounter;
            // The source getter falls back to the computed name, so the copy stores that name
            // explicitly.
            FileNameWithoutExt = other.FileNameWithoutExt;
            LastAutoCreatedUserWasteIndex = other.LastAutoCreatedUserWasteIndex;
            CountNotInsepctedAsBad = other.CountNotInsepctedAsBad;


            // RollID is already copied at this point, so any blank IDs that UpdateLanes fills in
            // later use the copied RollID.
            LanesStates.AssignFrom(other.LanesStates);
            LaneIDs.AssignFrom(other.LaneIDs);
            CreationTime = other.CreationTime;
            PendingTime = other.PendingTime;
            DeletedTime = other.DeletedTime;
            SkippedTime = other.SkippedTime;
            SealedTime = other.SealedTime;
            FinishedTime = other.FinishedTime;
            ArchivedTime = other.ArchivedTime;
            AllowedUsage = other.AllowedUsage;
            RollHash = other.RollHash;
            // Assigned directly rather than through ChangeState, so the copied timestamps are not
            // overwritten.
            State = other.State;
            Version = other.Version;


            if (other.RepeatConfig != null)
            {
                // A new RepeatConfig instance never shares the source's reference, so UpdateLanes
                // always runs here and resizes the lanes to its LaneCount.
                this.RepeatConfig = new RepeatConfig(other.RepeatConfig);
            }
            IsDeserializing = false;
        }

        public override string ToString()
        {
            return this.RollID;
        }

        #region IRollTicket
        /// <summary>
        /// Identity is the RollUniqueID string, compared ordinally, not the object reference.
        /// </summary>
        public bool IsSameRollAs(IRollTicket other)
        {
            if (other == null) return false;
            return RollUniqueID.Equals(other.RollUniqueID);
        }
        public bool IsSameRollAs(string uniqueRollID)
        {
            return RollUniqueID.Equals(uniqueRollID);
        }
        public bool IsEmpty
        {
            get { return IsSameRollAs(RollTicket.Empty); }
        }
        /// <summary>
        /// BinaryFormatter writes every instance field except the NonSerialized events; static
        /// members such as Empty are not included.
        /// </summary>
        public byte[] Store()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf1 = new BinaryFormatter();
                bf1.Serialize(ms, this);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// The deserialized object only serves as a source for SetValues, so this instance keeps
        /// its identity and subscribers.
        /// </summary>
        public void Load(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                BinaryFormatter bf1 = new BinaryFormatter();
                RollTicket rt = (RollTicket)bf1.Deserialize(ms);
                SetValues(rt);
            }
        }
        #endregion

        #region IObjectIO
        /// <summary>
        /// Layout is an Int32 length followed by the payload; the return value counts both, e.g. a
        /// 1500-byte payload returns 1504.
        /// </summary>
        int IBinaryAccess.BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
        {
            var data = Store();

            writer.Write(data.Length);
            writer.Write(data);
            return data.Length + sizeof(int);

        }

        /// <summary>
        /// aObjectVersion is not consulted; the layout written by BinaryWrite is read back
        /// directly.
        /// </summary>
        int IBinaryAccess.BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
        {
            var count = reader.ReadInt32();

            var data = reader.ReadBytes(count);

            Load(data);

            return count + sizeof(int);
        }

        #region IBinaryBase
        short IBinaryBase.Version { get { return _version; } set { } }


        bool IBinaryBase.IsFixedSize { get { return false; } }

        int IBinaryBase.StorageSize { get { return _fixedStorageSize; } }
        #endregion
        #endregion

        #region Clone

        /// <summary>
        /// DeserializedFrom and RelativeDirectory are copied, so the clone resolves to the same
        /// AbsoluteDirectory.
        /// </summary>
        public IRollTicket Clone()
        {
            var other = new RollTicket();
            other.SetValues(this);
            return other;
        }

        [XmlIgnore]
        public DateTime CreationDate { get => CreationTime; }

        [XmlIgnore]
        public string FileNameWithoutExt
        {
            // Until a value is assigned, this follows RollID and CreationTime through
            // GetRollIDWithTime.
            get => m_FileNameWithoutExt ?? CorrectedFileNameWithoutExt;
            set => m_FileNameWithoutExt = value;
        }

        public string CorrectedFileNameWithoutExt => GetRollIDWithTime();

        #endregion

        /// <summary>
        /// While true, NotifyRollTicketChanged raises nothing; it is excluded from XML.
        /// </summary>
        [XmlIgnore]
        public bool IsDeserializing { get; set; }

        public double LostMeters { get; set; }

        /// <summary>
        /// Converts meters to repeats, e.g. 5 m at 250 mm per repeat gives 20.
        /// </summary>
        public double LostRepeats { get => 1000 * LostMeters / RepeatConfig.RepeatHeightMM; }

        /// <summary>
        /// A blank argument yields OrderID_OrderPosition_RollNumber, or OrderID_RollNumber when the
        /// position is 0 or less: order "O42" at position 2, roll 5 gives "O42_2_5". A non-blank
        /// argument is returned unchanged.
        /// </summary>
        internal string GetInitialRollID(string rollID)
        {
            if (String.IsNullOrWhiteSpace(rollID))
            {
                if (OrderPosition > 0)
                {
                    return string.Format("{0}_{1}_{2}", OrderID, OrderPosition, RollNumber);
                }
                return string.Format("{0}_{1}", OrderID, RollNumber);
            }
            else return rollID;
        }

        internal string CreateUniqueRollId(string serialNumber)
        {
            return string.Format("{0}_{1}", serialNumber, CreationTime.ToString(Files.CasualDateTimeFormat));
        }

        /// <summary>
        /// Space is passed to MakeSafeFileName along with underscore before the creation time is
        /// appended; this string is the target folder name in CorrectDirectoryName.
        /// </summary>
        internal string GetRollIDWithTime()
        {
            var rid = Files.MakeSafeFileName(RollID, new char[] { ' ' }, '_');
            return string.Format("{0}_{1}", rid, CreationTime.ToString(Files.CasualDateTimeFormat));
        }

        /// <summary>
        /// Raises no event and does not re-sign. RepeatCounter is hashed, so a signed ticket fails
        /// IsValid after a change until TryUpdateHash runs.
        /// </summary>
        public void UpdateCounter(int repeats, int defects, int notInspected)
        {
            RepeatCounter = repeats;
            DefectCounter = defects;
            InspectionOffCounter = notInspected;
        }

        /// <summary>
        /// CallerMemberName supplies the calling property, e.g. "RollID" from its setter; lane
        /// methods pass explicit names.
        /// </summary>
        private void NotifyRollTicketChanged([CallerMemberName] string propertyName = "")
        {
            if (!IsDeserializing)
            {
                RollTicketChanged(this,propertyName);
            }
        }
        #endregion
    }
}
