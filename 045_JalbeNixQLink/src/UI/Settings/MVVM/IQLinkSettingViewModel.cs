/*
 * Settings view model contract that adds a settable selection flag to its base interfaces.
 */
using TubeContracts.MVVM;

namespace JalbeNix.QLink.UI.Settings.MVVM
{
	public interface IQLinkSettingViewModel : IViewModelBase, IHideChildWindows
	{
		bool IsSelected { get; set; }
	}
}
