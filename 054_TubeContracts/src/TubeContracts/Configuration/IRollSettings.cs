/*
 * Per-roll limits and repeat sizes, with change notification. Repeat height is settable in
 * millimetres, while its pixel and camera-line forms are get-only. RepeatCountToRepeatLength turns
 * a long repeat count into a double length.
 */
namespace TubeContracts.Configuration
{
    using System.ComponentModel;

    public interface IRollSettings : INotifyPropertyChanged
    {
        double PhysicalRepeatHeight_mm { get; set; }

        int PhysicalRepeatHeight_px { get; }

        double MaxPhysicalRepeatHeight_mm { get; set; }

        int ImagesPerLane { get; set; }

        int MaxDefectStorageEntriesPerRoll { get; }

        int MaxRepeatsPerRoll { get; set; }

        double EagleViewTrackingOffsetMM { get; set; }

        int MaxCameraRepeatHeight_lines { get; }

        double RepeatCountToRepeatLength(long repeatCount);

        int MaximumNumberOfRepeatsOverflowAutoresetSecondes { get; set; }
    }
}
