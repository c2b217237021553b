/*
 * Makes a roll information provider bindable by forwarding every IRollTicket member to a cached
 * ticket. That ticket is the one the provider held at construction or at its last CurrentRoll
 * change. Notifications come from three sources. A CurrentRoll change on the provider swaps the
 * ticket and refreshes all roll info properties. The static RollTicket.RollTicketChanged event has
 * its property name re-raised. The roll management settings drive RollNumberVisibility through
 * ShowRollNumber. Dispose removes all three subscriptions and has to be called when the view model
 * is dropped.
 */
using JalbeNix.ServiceRegistry;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using TubeContracts.Configuration;
using TubeContracts.Inspection;
using TubeContracts.IO;
using TubeContracts.Pattern;
using TubeContracts.QLink;

using TubeSystem.Objects.Orders;

namespace JalbeNix.QLink.UI.Controls
{
    public partial class RollInformationViewModel : NotifyPropertyChanged, IRollTicket, IDisposable
    {
        /// <summary>
        /// The provider is kept so CurrentRoll can be reread on change. m_CurrentRoll caches the
        /// ticket that every forwarder uses until the next change.
        /// </summary>
        IProvideRollInformation m_rollInformationProvider;
        IRollTicket m_CurrentRoll;

        /// <summary>
        /// Resolved by the field initializer before the constructor body runs. The 'as' cast gives
        /// null when the service holds no matching object, which the constructor and Dispose check
        /// for.
        /// </summary>
        IRollManagementSettings m_RollManagementSettings = ServiceExtensions.Settings[SettingsType.RollManagement] as IRollManagementSettings;

        /// <summary>
        /// The ticket is captured once here; later swaps happen only in Notify_PropertyChanged.
        /// </summary>
        public RollInformationViewModel(IProvideRollInformation rollInformationProvider)
        {
            m_rollInformationProvider = rollInformationProvider;
            m_CurrentRoll = rollInformationProvider.CurrentRoll;
            if (rollInformationProvider != null)
            {
                rollInformationProvider.PropertyChanged += Notify_PropertyChanged;
                // RollTicket.RollTicketChanged is a static event: Dispose must unsubscribe, or the
                // view model stays referenced and keeps receiving roll changes.
                RollTicket.RollTicketChanged += RollTicket_RollTicketChanged;
            }

            // Subscribed so a change to ShowRollNumber reaches bindings on RollNumberVisibility.
            if (m_RollManagementSettings != null)
            {
                m_RollManagementSettings.PropertyChanged += RollManagementSettingsChanged;
            }
        }

        /// <summary>
        /// Drops the subscriptions taken in the constructor, so a replaced view model can be
        /// collected.
        /// </summary>
        public void Dispose()
        {
            // Removes the same handler methods the constructor added; each -= undoes one earlier
            // +=.
            m_rollInformationProvider.PropertyChanged -= Notify_PropertyChanged;
            RollTicket.RollTicketChanged -= RollTicket_RollTicketChanged;
            if (m_RollManagementSettings != null)
            {
                m_RollManagementSettings.PropertyChanged -= RollManagementSettingsChanged;
            }
        }

        /// <summary>
        /// Collapsed rather than Hidden, so a hidden roll number takes no layout space. The value
        /// is worked out from the current setting on every read.
        /// </summary>
        public Visibility RollNumberVisibility
        {
            get
            {
                if (!m_RollManagementSettings.ShowRollNumber)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        private void RollManagementSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches the property by its string name, so only a ShowRollNumber change leads to a
            // RollNumberVisibility notification.
            if (e.PropertyName == "ShowRollNumber")
            {
                NotifyPropertyChange("RollNumberVisibility");
            }
        }

        /// <summary>
        /// The sending ticket is not compared with m_CurrentRoll; the property name is re-raised on
        /// this view model as it arrives. A null or blank name refreshes all roll info properties.
        /// </summary>
        private void RollTicket_RollTicketChanged(RollTicket obj, string propertyName)
        {
            NotifyRollInfoChanged(propertyName);
        }

        private void Notify_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other provider properties are ignored. On a CurrentRoll change, the cached ticket is
            // replaced before the notifications, so bindings that reread see the new roll.
            if (e.PropertyName == nameof(IProvideRollInformation.CurrentRoll))
            {
                m_CurrentRoll = m_rollInformationProvider.CurrentRoll;
                NotifyRollInfoChanged();
            }
        }

        /// <summary>
        /// With a name, exactly that property is raised. Without one, reflection lists the
        /// properties declared directly on IRollTicketInfo and raises each of them. Properties from
        /// other interfaces, and this class's own RollNumberVisibility, are not included.
        /// </summary>
        private void NotifyRollInfoChanged(string propertyName = null)
        {
            if (!string.IsNullOrWhiteSpace(propertyName))
            {
                NotifyPropertyChange(propertyName);
                return;
            }

            foreach (PropertyInfo pi in typeof(IRollTicketInfo).GetProperties())
            {
                var prop = pi.Name;
                NotifyPropertyChange(prop);
            }
        }

        #region IRollTicket Methodes

        /// <summary>
        /// Each IRollTicket method in this region passes its arguments unchanged to the cached
        /// ticket and returns that ticket's result, so results follow the roll the provider last
        /// reported.
        /// </summary>
        public double ToLength_m(double repeatCount)
        {
            return m_CurrentRoll.ToLength_m(repeatCount);
        }

        public double ToLength_mm(double repeatCount)
        {
            return m_CurrentRoll.ToLength_mm(repeatCount);
        }

        public double ToRepeats(double length_mm)
        {
            return m_CurrentRoll.ToRepeats(length_mm);
        }

        public double ToLabels(double repeatCount)
        {
            return m_CurrentRoll.ToLabels(repeatCount);
        }

        public double ToImages(double repeatCount)
        {
            return m_CurrentRoll.ToImages(repeatCount);
        }

        /// <summary>
        /// Returns whatever the current ticket's Clone returns; this view model itself is not
        /// cloned.
        /// </summary>
        public IRollTicket Clone()
        {
            return m_CurrentRoll.Clone();
        }

        public void ChangeState(RollState newState)
        {
            m_CurrentRoll.ChangeState(newState);
        }

        public bool IsSameRollAs(IRollTicket other)
        {
            return m_CurrentRoll.IsSameRollAs(other);
        }

        public bool IsSameRollAs(string uniqueRollID)
        {
            return m_CurrentRoll.IsSameRollAs(uniqueRollID);
        }

        public bool CorrectDirectoryName()
        {
            return m_CurrentRoll.CorrectDirectoryName();
        }

        public bool TryUpdateHash(RollTicketUsage usage = RollTicketUsage.None)
        {
            return m_CurrentRoll.TryUpdateHash(usage);
        }

        public void UpdateCounter(int repeats, int defects, int notInspected)
        {
            m_CurrentRoll.UpdateCounter(repeats, defects, notInspected);
        }

        public bool ChangeLaneState(int lane, LaneProcessingState state, bool notifyChange = true)
        {
            return m_CurrentRoll.ChangeLaneState(lane, state, notifyChange);
        }

        public void ChangeLaneStates(LaneProcessingState[] states)
        {
            m_CurrentRoll.ChangeLaneStates(states);
        }

        public void UpdateLanes(IRepeatConfig repeatConfig)
        {
            m_CurrentRoll.UpdateLanes(repeatConfig);
        }

        /// <summary>
        /// Unlike the other forwarders, this one uses ?., so it does nothing while there is no
        /// current roll.
        /// </summary>
        public void UpdateRollSize()
        {
            m_CurrentRoll?.UpdateRollSize();
        }

        public bool ChangeLaneID(int lane, string id, bool notifyChange = true)
        {
            return m_CurrentRoll.ChangeLaneID(lane, id, notifyChange);
        }

        public void ChangeLaneIDs(string[] ids)
        {
            m_CurrentRoll.ChangeLaneIDs(ids);
        }

        public LaneProcessingState GetLaneState(int laneIndex)
        {
            return m_CurrentRoll.GetLaneState(laneIndex);
        }

        public LaneProcessingState[] GetLaneStates()
        {
            return m_CurrentRoll.GetLaneStates();
        }

        public string GetLaneID(int laneIndex)
        {
            return m_CurrentRoll.GetLaneID(laneIndex);
        }

        public string[] GetLaneIDs()
        {
            return m_CurrentRoll.GetLaneIDs();
        }


        #endregion

        #region IRollTicketInfo Properties

        /// <summary>
        /// Read-only pass-throughs: each read goes to whichever ticket is current at that moment,
        /// so values switch to the new roll as soon as bindings reread them after a CurrentRoll
        /// change.
        /// </summary>
        public string AbsoluteDirectory => m_CurrentRoll.AbsoluteDirectory;

        public string ArticleID => m_CurrentRoll.ArticleID;

        public string ArticleDescription => m_CurrentRoll.ArticleDescription;

        public bool CountNotInsepctedAsBad => m_CurrentRoll.CountNotInsepctedAsBad;

        public DateTime CreationDate => m_CurrentRoll.CreationDate;

        

        public string RollDescription => m_CurrentRoll.RollDescription;

        public double DefectRate => m_CurrentRoll.DefectRate;

        /// <summary>
        /// Setters write into the current ticket object, so a value set here belongs to that roll
        /// and does not carry over when the provider moves to another roll.
        /// </summary>
        public string DeserializedFrom { get => m_CurrentRoll.DeserializedFrom; set => m_CurrentRoll.DeserializedFrom = value; }

        public string FileNameWithoutExt { get => m_CurrentRoll.FileNameWithoutExt; set => m_CurrentRoll.FileNameWithoutExt = value; }

        public string InspectionMachineName => m_CurrentRoll.InspectionMachineName;

        public string InspectionMachineSerialNumber => m_CurrentRoll.InspectionMachineSerialNumber;

        public int InspectionOffCounter { get => m_CurrentRoll.InspectionOffCounter; set => m_CurrentRoll.InspectionOffCounter = value; }

        public bool IsEmpty => m_CurrentRoll.IsEmpty;

        public int LastAutoCreatedUserWasteIndex => m_CurrentRoll.LastAutoCreatedUserWasteIndex;

        public DateTime CreationTime => m_CurrentRoll.CreationTime;

        public DateTime PendingTime => m_CurrentRoll.PendingTime;

        public DateTime DeletedTime => m_CurrentRoll.DeletedTime;

        public DateTime SkippedTime => m_CurrentRoll.SkippedTime;

        public DateTime SealedTime => m_CurrentRoll.SealedTime;

        public DateTime FinishedTime => m_CurrentRoll.FinishedTime;

        public DateTime ArchivedTime => m_CurrentRoll.ArchivedTime;

        public string Operator => m_CurrentRoll.Operator;

        public string OrderID => m_CurrentRoll.OrderID;

        public bool HasOrder => m_CurrentRoll.HasOrder;

        public string OrderDescription => m_CurrentRoll.OrderDescription;

        public int OrderPosition => m_CurrentRoll.OrderPosition;

        public string RelativeDirectory { get => m_CurrentRoll.RelativeDirectory; set => m_CurrentRoll.RelativeDirectory = value; }

        public IRepeatConfig RepeatConfig { get => m_CurrentRoll.RepeatConfig; set => m_CurrentRoll.RepeatConfig = value; }

        public string RollUniqueID => m_CurrentRoll.RollUniqueID;

        public string RollID { get => m_CurrentRoll.RollID; set => m_CurrentRoll.RollID = value; }

        public int RollNumber => m_CurrentRoll.RollNumber;

        public RollState State => m_CurrentRoll.State;

        public string TemplateName => m_CurrentRoll.TemplateName;

        public double TotalLength_m => m_CurrentRoll.TotalLength_m;

        public string Version => m_CurrentRoll.Version;

        public RollTicketUsage AllowedUsage => m_CurrentRoll.AllowedUsage;

        public string RollHash => m_CurrentRoll.RollHash;

        #endregion

        #region NEW

        public event LaneStateChangedDelegate LaneStateChanged;
        public event LaneIDChangedDelegate LaneIDChanged;

        public string CorrectedFileNameWithoutExt => m_CurrentRoll.CorrectedFileNameWithoutExt;

        public bool IsProductionRoll => m_CurrentRoll.IsProductionRoll;

        public bool IsInProduction => m_CurrentRoll.IsInProduction;

        public double LostMeters { get => m_CurrentRoll.LostMeters; set => m_CurrentRoll.LostMeters = value; }

        public double LostRepeats => m_CurrentRoll.LostRepeats;

        #endregion

        #region NOT USED

        public bool IsValid => m_CurrentRoll.IsValid;

        public int DefectCounter { get => m_CurrentRoll.DefectCounter; set => m_CurrentRoll.DefectCounter = value; }

        public int RepeatCounter { get => m_CurrentRoll.RepeatCounter; set => m_CurrentRoll.RepeatCounter = value; }

        public long RollSize => m_CurrentRoll.RollSize;

        public DateTime StateTime => m_CurrentRoll.StateTime;

        /// <summary>
        /// The explicit implementation keeps the IBinaryBase Version of type short apart from the
        /// public string Version, and reaches the ticket through an IBinaryBase cast.
        /// </summary>
        short IBinaryBase.Version { get => ((IBinaryBase)m_CurrentRoll).Version; set => ((IBinaryBase)m_CurrentRoll).Version = value; }

        public bool IsFixedSize => m_CurrentRoll.IsFixedSize;

        public int StorageSize => m_CurrentRoll.StorageSize;

        #endregion
    }
}
