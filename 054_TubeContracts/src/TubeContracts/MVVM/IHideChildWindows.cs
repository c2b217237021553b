/*
 * Declares a single HideChildWindows call, which IViewModelBase inherits.
 */
namespace TubeContracts.MVVM
{
    public interface IHideChildWindows
    {
        void HideChildWindows();
    }
}
