/*
 * Lists rollmap notification kinds; Invalidate comes first with the value zero.
 */
namespace TubeContracts.Rollmap
{
    public enum NotifyAction
    {
        Invalidate,
        UpdateMaximum,
        NavigateToCurrent,
        PauseBackgroundDrawing,
        ResumeBackgroundDrawing
    }
}
