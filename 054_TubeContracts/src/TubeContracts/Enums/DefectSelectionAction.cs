/*
 * Actions for a defect selection; None is the default zero, and the rest are numbered 1 to 10 in
 * order.
 */
namespace TubeContracts.Enums
{
    public enum DefectSelectionAction
    {
        None,
        NoForceNoVizualize,
        ForceAndVisualize,
        TargetReached,
        ShowNextDefect,
        TeachDefect,
        UpdateUIOnly,
        DefectImage,
        Delete,
        Duplicate,
        RepeatImage,
    }
}
