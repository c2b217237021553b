/*
 * A read-only interval exposing integer Start, Stop and Length values.
 */
namespace TubeContracts.Inspection.RollCounter
{
    public interface IInterval
    {
        int Start { get; }
        int Stop { get; }
        int Length { get; }
    }
}
