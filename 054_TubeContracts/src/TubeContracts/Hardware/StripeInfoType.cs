using System.ComponentModel;

namespace TubeContracts.Hardware
{
    /// <summary>
    /// Encapsulates the type of a stripe information
    /// </summary>
    public enum StripeInfoType
    {
        /// <summary>
        /// The camera acquisition was paused
        /// </summary>
        [Description("Camera acquisition paused")]
        CameraWasPaused,

        /// <summary>
        /// The machine was stopped
        /// </summary>
        [Description("Machine stopped")]
        MachineWasStopped,

        /// <summary>
        /// There occured an error during acquisition
        /// </summary>
        [Description("Camera error")]
        Error,

        /// <summary>
        /// There was a time out during attempt to get next stripe
        /// </summary>
        [Description("Unexepected camera timeout")]
        TimeOut,

        /// <summary>
        /// Occurs whenever a camera missed a trigger.
        /// </summary>
        [Description("Missed camera trigger")]
        MissedTrigger,

        /// <summary>
        /// No stripe event; placed last so the stored values of the others stay as they are.
        /// </summary>
        None
    }
}
