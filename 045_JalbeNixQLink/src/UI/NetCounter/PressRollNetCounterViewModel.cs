/*
 * Shows one roll's press net counter by storing the given counter and its roll for the base view
 * model; VisualEnhance is always false.
 */
namespace JalbeNix.QLink.UI.NetCounter
{
    using TubeSystem.Workflow;
    using TubeSystem.Workflow.NetCounters;

    public class PressRollNetCounterViewModel : NetCounterBaseViewModel
    {
        public PressRollNetCounterViewModel(RollNetCounter netCounter)
        {
            m_NetCounter = netCounter;
            this.Roll = netCounter.Roll;
        }

        public bool VisualEnhance
        {
            get
            {
                return false;
            }
        }
    }
}
