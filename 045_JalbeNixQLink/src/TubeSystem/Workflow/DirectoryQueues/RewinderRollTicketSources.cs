/*
 * Rewinder variant of roll ticket sources with no behaviour of its own.
 */
using TubeContracts;

using JalbeNix.QLink.RollManagement;

namespace TubeSystem.Workflow.DirectoryQueues
{
    public class RewinderRollTicketSources : RollTicketSources
    {
        public RewinderRollTicketSources()
        {

        }
    }

}
