using mv.impact.acquire;

namespace JalbeNix.MV.BlueFox.OverloadHandling
{
    /// <summary>
    /// An overload handler with disabled status check.
    /// This means that every stripe is at least submitted for rendering. Without check
    /// the crash/performance drop occurs way earlier after a specific number
    /// of long cycle stripes appear. 
    /// The number of long cycle stripes depends on the cameras and/or their settings.
    /// </summary>
    internal class OverloadHandlerNoCheck : OverloadHandlerBase
    {
        /// <summary>
        /// Never skips a frame. It reports zeroed statistics so consumers can see the handler is
        /// inactive.
        /// </summary>
        public override bool CheckStatusAndProcess( Camera camera, Request request, int maxNumberOfCameraBuffers ) {
            camera.SetOverloadStatistics( false, 0, 0 );
            return false;
        }
    }
}
