namespace Brilato.Core
{
    /// <summary>
    /// Run-time state of the production shared between the threads.
    /// </summary>
    public class tsProductionData
    {
        public static tsProductionData Instance { get; } = new tsProductionData();

        /// <summary>
        /// Set while the machine stands; the grab threads read it when a camera times out.
        /// </summary>
        public volatile bool MachineStopped;

        /// <summary>
        /// When set, stopping the cameras leaves the controller and its trigger running.
        /// </summary>
        public volatile bool KeepControllerAlive;

        /// <summary>
        /// Per stripe camera: true while the main white balance buffer is the one to fill next,
        /// false for the shadow buffer.
        /// </summary>
        public bool[] UseWhiteBalanceShadowBuffer;
    }
}
