/*
 * Declares a view that exposes only a read-only Title string.
 */
namespace TubeContracts.MVVM
{
    public interface IViewBase
    {
        string Title { get; }
    }
}
