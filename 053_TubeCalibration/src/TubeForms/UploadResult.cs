/*
 * Names the states an upload can report: in progress, succeeded or failed.
 */
namespace TubeForms
{
    public enum UploadResult
    {
        Uploading,
        Success,
        Error
    }
}
