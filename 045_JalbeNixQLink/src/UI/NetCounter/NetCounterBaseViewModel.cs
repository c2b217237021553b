/*
 * Wraps a net counter model so that WPF bindings can read its counts, lengths, defect rate and
 * description. It also passes lane and reset operations through to that model. Every member reads
 * from or writes to m_NetCounter, which a subclass constructor assigns. Changes in the wrapped
 * counter reach bound views only when a caller invokes NotifyChanges or NotifyDescriptionChanged.
 * These raise property-change events for the forwarded properties.
 */
namespace JalbeNix.QLink.UI.NetCounter
{
    using TubeContracts.Pattern;
    using TubeContracts.QLink;

    using TubeSystem.Workflow.NetCounters;

    /// <summary>
    /// Base class for the view models that represent the <see cref="INetCounter"/> model.
    /// </summary>
    public abstract class NetCounterBaseViewModel : NotifyPropertyChanged, INetCounter
    {
        /// <summary>
        /// The wrapped counter that every member goes through. The base constructor leaves it
        /// unset, so a subclass must assign it before any property or method is used.
        /// </summary>
        protected INetCounter m_NetCounter;

        public NetCounterBaseViewModel()
        {
        }

        /// <summary>
        /// Only subclasses set this. PressOrderViewModel skips counters whose Roll is null when it
        /// matches a renamed roll, so an order-level counter never gets that notification.
        /// </summary>
        public IRollTicket Roll { get; protected set; }

        /// <summary>
        /// Raises change events only for the count, rate and length properties listed here. The
        /// Inspection counters, TotalRepeatCounter and RollNumber are not refreshed by it. It is
        /// virtual so subclasses can add their own properties.
        /// </summary>
        public virtual void NotifyChanges()
        {
            NotifyPropertyChange(nameof(NettoRepeatCounter));
            NotifyPropertyChange(nameof(NettoLabelCounter));
            NotifyPropertyChange(nameof(DefectRate));
            NotifyPropertyChange(nameof(GoodLength_m));
            NotifyPropertyChange(nameof(TotalLength_m));
            NotifyPropertyChange(nameof(NettoRepeatCounter));
        }

        /// <summary>
        /// Kept apart from NotifyChanges so that renaming a roll refreshes only its label and does
        /// not re-read every count.
        /// </summary>
        public void NotifyDescriptionChanged()
        {
            NotifyPropertyChange(nameof(Description));
        }
        /// <summary>
        /// The properties are virtual so that a subclass can replace one value and keep the rest.
        /// PressOrderNetCounterViewModel does this for Description.
        /// </summary>
        public virtual double DefectRate => this.m_NetCounter.DefectRate;

        public virtual string Description => this.m_NetCounter.Description;

        public virtual long InspectionDefectiveRepeatCounter => this.m_NetCounter.InspectionDefectiveRepeatCounter;

        public virtual long InspectionDisabledLabelCounter => this.m_NetCounter.InspectionDisabledLabelCounter;

        public virtual long InspectionDisabledRepeatCounter => this.m_NetCounter.InspectionDisabledRepeatCounter;

        public virtual long InspectionGoodLabelCounter => this.m_NetCounter.InspectionGoodLabelCounter;

        public virtual long InspectionGoodRepeatCounter => this.m_NetCounter.InspectionGoodRepeatCounter;

        public virtual long TotalRepeatCounter => this.m_NetCounter.TotalRepeatCounter;

        public virtual long NettoLabelCounter => this.m_NetCounter.NettoLabelCounter;

        public virtual long NettoRepeatCounter => this.m_NetCounter.NettoRepeatCounter;

        public virtual int RollNumber => this.m_NetCounter.RollNumber;

        public virtual double GoodLength_m => this.m_NetCounter.GoodLength_m;

        public virtual double TotalLength_m => this.m_NetCounter.TotalLength_m;

        /// <summary>
        /// The lane index goes to the wrapped counter unchecked, so range rules for lanes are
        /// whatever that counter enforces.
        /// </summary>
        public long GetInspectionLabelCounter(int lane)
        {
            return this.m_NetCounter.GetInspectionLabelCounter(lane);
        }

        public long GetNettoLabelCounter(int lane)
        {
            return this.m_NetCounter.GetNettoLabelCounter(lane);
        }

        /// <summary>
        /// This and the setters below only forward the call and raise no notifications. A caller
        /// must follow them with NotifyChanges for bound views to show the new values.
        /// </summary>
        public void Reset()
        {
            this.m_NetCounter.Reset();
        }

        public void SetInspectionCounter(long value, int lane)
        {
            this.m_NetCounter.SetInspectionCounter(value, lane);
        }

        public void SetNettoCounter(long value, int lane)
        {
            this.m_NetCounter.SetNettoCounter(value, lane);
        }

        public void SetNettoLabelCounter(long value)
        {
            this.m_NetCounter.SetNettoLabelCounter(value);
        }

        public void SetNettoRepeatCounter(long value)
        {
            this.m_NetCounter.SetNettoRepeatCounter(value);
        }

        public void UpdateLaneCounterIndices()
        {
            this.m_NetCounter.UpdateLaneCounterIndices();
        }
    }
}
