/*
 * Three severities for a camera error, Info, Warning and Error, numbered 0 to 2.
 */
namespace JalbeNix.Vision.Enums
{
    public enum CameraErrorSeverity
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }
}
