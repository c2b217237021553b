/*
 * Supplies the live-average, live-minimum and reference colour buffers plus zone info that the
 * coarse inspection reads and writes for each repeat.
 */
using Native;
using JalbeNix.AuxiliaryInspection;

namespace CoarseInspection
{
    public interface ICoarseInspectionBuffers
    {
        ExclusiveNativeBufferRGBTuple AvgLiveGrRGB { get; }
        ExclusiveNativeBufferRGBTuple MaxRefGrRGB { get; }
        ExclusiveNativeBufferRGBTuple MinLiveGrRGB { get; }
        ExclusiveNativeBufferRGBTuple MinRefGrRGB { get; }
        InspectionZonesInfo ZoneInfo { get; }
    }
}
