/*
 * Presents an order-level net counter, labelling it "Order" instead of the wrapped description
 * when the roll-management settings enable single-lane processing.
 */
namespace JalbeNix.QLink.UI.NetCounter
{
    using JalbeNix.ServiceRegistry;

    using TubeContracts.Configuration;

    using TubeSystem.Workflow.NetCounters;

    /// <summary>
    /// View model that represents the <see cref="OrderNetCounter"/> model.
    /// </summary>
    public class PressOrderNetCounterViewModel : NetCounterBaseViewModel
    {
        /// <summary>
        /// The counter becomes the base wrapped counter. Roll stays unset, so roll matching in
        /// PressOrderViewModel passes over this entry.
        /// </summary>
        public PressOrderNetCounterViewModel(OrderNetCounter netCounter)
        {
            this.m_NetCounter = netCounter;
        }

        /// <summary>
        /// Returns a constant true; no other state affects it.
        /// </summary>
        public bool VisualEnhance
        {
            get
            {
                return true;
            }
        }

        public override string Description
        {
            get
            {
                // Settings are looked up on every read, so a change to SingleLaneProcessing shows
                // the next time Description is re-read. If the lookup does not yield
                // IRollManagementSettings, the wrapped description is used.
                IRollManagementSettings rollSettings = ServiceExtensions.Settings[SettingsType.RollManagement] as IRollManagementSettings;
                if (rollSettings != null && rollSettings.SingleLaneProcessing)
                {
                    return "Order";
                }

                return base.Description;
            }
        }
    }
}
