/*
 * Contract for finding roll tickets among an observable collection of ticket sources, with a
 * write-only switch that turns events on or off.
 */
using System.Collections.ObjectModel;
using NLog;
using JalbeNix.QLink.UI;
using TubeContracts.Enums;
using TubeContracts.QLink;

namespace JalbeNix.QLink.RollManagement
{
	public interface IRollTicketSources
	{
		bool EventsEnabled { set; }

		ObservableCollection<RollTicketSource> Sources { get; }

		IRollTicket GetRollTicket(string rollID, string machineName, QLinkOperationMode mode);
		/// <summary>
		/// Looks up the daughter roll by lane ID and also returns that lane's index.
		/// </summary>
		IRollTicket GetDaugtherRollTicket(string laneID, string machineName, QLinkOperationMode mode, out int laneIndex);
	}
}
