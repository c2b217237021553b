using System;

namespace TubeContracts.Enums
{
    /// <summary>
    /// Members are single bits, so a state can hold several, for example Waste | Start.
    /// </summary>
    [Flags]
    public enum WasteState
    {
        None = 0,
        Error = 1,
        Waste = 2,
        Start = 4,
        Sample = 8,
        Stop = 0x10,
        SampleComing = 0x20,
        /// <summary>
        /// Defective repeats are being counted, the activation count is not reached yet.
        /// </summary>
        WasteCounting = 0x40,
        /// <summary>
        /// The lane is masked out; its defects are not recorded.
        /// </summary>
        Masked = 0x80,
        AutoWasteWarningLane = 0x100,
        DefectInLane = 0x200,
        Chunk = 0x400,
        RejectWaste = 0x800,
        QualityWaste = 0x1000,
    }
}
