/*
 * Read-only acquisition figures for one device: frame count and rate, sensor and board
 * temperatures, and the overload handler's activity, threshold and buffer fill state.
 */
namespace JalbeNix.Vision.Contracts
{
    public interface IAcquisitionStatistics
    {
        long FrameCount { get; }
        double FramesPerSecond { get; }
        double SensorTemperature { get; }
        double BoardTemperature { get; }
        bool OverloadHandlerActive { get; }
        double OverloadHandlerThreshold { get; }
        double OverloadHandlerCameraBufferFillState { get; }
    }
}
