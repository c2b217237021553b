/*
 * Wraps one roll's net counter for the slitter view and adds per-lane details only when
 * single-lane processing is set; otherwise Details stays the shared disabled Empty model, whose
 * evaluation does nothing.
 */
using System.Runtime.CompilerServices;
using System.Windows;

using JalbeNix.ServiceRegistry;

using TubeContracts.Configuration;
using TubeContracts.QLink;

using TubeSystem.Workflow.NetCounters;

namespace JalbeNix.QLink.UI.NetCounter
{
    public class SlitterRollNetCounterViewModel : NetCounterBaseViewModel
    {
        public Slitter.NetCounterDetailsViewModel Details { get; protected set; } = Slitter.NetCounterDetailsViewModel.Empty;

        public SlitterRollNetCounterViewModel(RollNetCounter netCounter)
        {
            m_NetCounter = netCounter;
            Roll = netCounter.Roll;
            if (RollManagementSettings.SingleLaneProcessing)
            {//Create ViewModel for RollDetails only for single lane because there is only one counter available 
                Details = new Slitter.NetCounterDetailsViewModel(netCounter.Roll, netCounter.CountersPerLane);
            }
           
        }

        public void EvaluateLaneCounters(bool notify = false)
        {
            // The total repeat counter is cast to int before it reaches the lanes, which use it as
            // the base for defect counts and rates; NotifyChanges runs only when notify is true.
            this.Details.EvaluateLaneCounters((int)m_NetCounter.TotalRepeatCounter,notify);
            if (notify)
            {
                NotifyChanges();
            }
        }

        internal void FireNotifyLaneStateChanged()
        {
            Details.FireNotifyLaneStateChanged();
        }

        internal void FireNotifyRollStateChanged()
        {
            Details.FireNotifyRollStateChanged();
        }

        /// <summary>
        /// Read anew on each use, so only the value at construction decides whether Details is
        /// created.
        /// </summary>
        private static IRollManagementSettings RollManagementSettings =>
            ServiceExtensions.Settings[SettingsType.RollManagement] as IRollManagementSettings;
    }

}
