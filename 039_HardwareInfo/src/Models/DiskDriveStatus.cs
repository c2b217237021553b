/*
 * Health states for a disk drive, matched by member name against the drive's WMI status text in
 * HDDModel. The Description texts are for display, and renaming a member changes which status
 * strings map to it.
 */
using System.ComponentModel;

namespace HardwareInfo.Models
{
    public enum DiskDriveStatus
    {
        [Description("The disk is functioning properly.")]
        OK,

        [Description("There is an error with the disk.")]
        Error,

        [Description("The disk is in a degraded state, possibly affecting performance.")]
        Degraded,

        [Description("The disk is predicted to fail soon. Replacement is recommended.")]
        PredFail,

        [Description("The disk is under stress, potentially leading to future issues.")]
        Stressed,

        [Description("There are non-recoverable errors on the disk.")]
        NonRecoverable,

        [Description("There is no media present (e.g., the disk is missing or not recognized).")]
        NoMedia,

        [Description("The status is reserved for special or undefined conditions.")]
        Reserved,

        /// <summary>
        /// Fallback for any status text that matches no member name.
        /// </summary>
        [Description("Other, unspecified status.")]
        Other,
    }
}
