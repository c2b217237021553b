/*
 * Only two speeds: Medium is 2 and High follows as 3.
 */
namespace TubeContracts.Enums
{
    public enum NumberRecognitionSpeed
    {
        Medium = 2,
        High,
    }
}
