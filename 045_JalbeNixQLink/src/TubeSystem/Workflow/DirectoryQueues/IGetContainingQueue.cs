/*
 * Contract that returns the watching directory queue for a given roll state.
 */
using TubeContracts.QLink;

namespace TubeSystem.Workflow.DirectoryQueues
{
	public interface IGetContainingQueue
	{
		WatchingDirectoryQueue GetQueue(RollState state);
	}
}
