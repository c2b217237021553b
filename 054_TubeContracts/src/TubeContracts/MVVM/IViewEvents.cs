/*
 * Declares two parameterless view hooks, OnActivated and OnClosing.
 */
namespace TubeContracts.MVVM
{
    public interface IViewEvents
    {
        void OnActivated();
        void OnClosing();
    }
}
