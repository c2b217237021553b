/*
 * Overall error level running from NoError at 0 through Info and Warning to Error at 3, one step
 * above the matching CameraErrorSeverity numbers.
 */
namespace JalbeNix.Vision.Enums
{
    public enum CameraStatusErrorLevel
    {
        NoError = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
