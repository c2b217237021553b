/*
 * Contract for receiving a DefectsData snapshot with the NotifyAction describing the change.
 */
using TubeContracts.Rollmap;

namespace TubeSystem.Objects.RollMap
{
	public interface IDefectsPresenter
	{
		void NotifyUpdate(DefectsData aDefectsData, NotifyAction aNotifyAction);
	}
}
