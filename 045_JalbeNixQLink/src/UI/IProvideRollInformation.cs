/*
 * Exposes the current roll ticket, with property change notification through
 * INotifyPropertyChanged.
 */
using System.ComponentModel;
using TubeContracts.QLink;

namespace JalbeNix.QLink.UI
{
	public interface IProvideRollInformation : INotifyPropertyChanged
	{
		IRollTicket CurrentRoll { get; }
	}
}
