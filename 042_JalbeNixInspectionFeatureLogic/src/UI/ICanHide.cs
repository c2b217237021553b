/*
 * Lets a UI element report through CanHide whether it may be hidden.
 */
namespace JalbeNix.InspectionFeatureLogic.UI
{
    public interface ICanHide
    {
        bool CanHide { get; }
    }
}
