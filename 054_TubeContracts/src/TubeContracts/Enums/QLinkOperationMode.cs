/*
 * Operation modes with implicit values from Editor at 0 to RollReel at 7.
 */
namespace TubeContracts.Enums
{
    public enum QLinkOperationMode
    {
        Editor,
        Rewinder,
        Viewer,
        Both,
        Cutter,
        Normal,
        NormalBarcodes,
        RollReel
    }
}
