using System;

namespace TubeContracts.Enums
{
    /// <summary>
    /// The low bits 1 to 0x40 match InspectionDefectType from InspectionDefect through SkipViewing.
    /// </summary>
    [Flags]
    public enum SignalTypes
    {
        None = 0,

        /// <summary>
        /// Regular defect signal.
        /// </summary>
        Inspection = 1,

        DistanceMonitoring = 2,
        DeltaE = 4,
        Barcode = 8,
        Numbering = 0x10,
        QLink = 0x20,
        SkipViewing = 0x40,

        // MSB to LSB, first byte is prefix
        // second byte is sufix
        // third and fourth are value
        QLinkDefect = 0x01000000 | QLink,                        // 0000 0001 0000 0000 0000 0000 0010 0000
        /// <summary>
        /// The QLink values keep the QLink bit, so HasFlag(QLink) is true for all four.
        /// </summary>
        QLinkWaste = 0x02000000 | QLink,                         // 0000 0010 0000 0000 0000 0000 0010 0000
        /// <summary>
        /// Start is 0x04000000 plus Waste, and Stop is 0x08000000 plus Waste, so both also test
        /// true for QLinkWaste.
        /// </summary>
        QLinkWasteStart = 0x06000000 | QLink,                    // 0000 0110 0000 0000 0000 0000 0010 0000
        QLinkWasteStop = 0x0a000000 | QLink,                     // 0000 1010 0000 0000 0000 0000 0010 0000

        /// <summary>
        /// A value not realy a signal on a TIM (it is not used at the moment)
        /// </summary>
        RepeatCounter = 0x10000000,

        /// <summary>
        /// Slate at head after pharma rewinding process.
        /// </summary>
        RewindedPharma = 0x20000000,

        /// <summary>
        /// The high bits 28 to 31 are signals of their own that need no inspection bits.
        /// </summary>
        ClearQueue = 0x40000000,
        /// <summary>
        /// This is bit 31, the sign bit, so the enum value is negative.
        /// </summary>
        Calibration = Int32.MinValue, // 0x80000000

        /// <summary>
        /// Signal kinds of the signal output strategies (050), on the free bits 7 to 14.
        /// </summary>
        SlowDown = 0x80,
        SlowDownForward = 0x100,
        ExternalSignal = 0x200,
        DefectBackwards = 0x400,
        SelectorControl = 0x800,
        ImmediatelyRewind = 0x1000,
        DualMarkerDoNotMonitor = 0x2000,
        UserAndInspectionRequestToggle = 0x4000,

        // QLink signal suffixes (second byte)
        Break = 0x00010000,
        IgnoreOneSignalAfterWasteEnds = 0x00020000,
        SplicePlus = 0x00040000,
        SpliceMinus = 0x00080000,
        TemporarySplice = 0x00100000,
        EndOfWeb = 0x00200000,

        /// <summary>
        /// A QLink signal inside an invalid block, an additional striper or an auxiliary ignore
        /// zone (the last on the free bit 15).
        /// </summary>
        InInvalidBlock = 0x00400000,
        InAdditionalStriper = 0x00800000,
        InAuxiliaryIgnoreZone = 0x8000,
    }
}
