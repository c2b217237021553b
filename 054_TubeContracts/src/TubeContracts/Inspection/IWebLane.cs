/*
 * Lane that also gives its left, right and width in millimetres.
 */
namespace TubeContracts.Inspection
{
    public interface IWebLane : ILane
    {
        double LeftMM { get; }
        double RightMM { get; }
        double WidthMM { get; }
    }
}
