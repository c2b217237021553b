using mv.impact.acquire;

namespace JalbeNix.MV.BlueFox.OverloadHandling
{
    /// <summary>
    /// Overload handler, which is active but only checks the overload state every, configured number
    /// of stripes. When not all buffers are rendered for a long time, a performance drop can occur 
    /// reducing the frame rate.
    /// </summary>
    internal class OverloadHandlerActiveEverySoManyStripes : OverloadHandlerAlwaysActive
    {
        private int stripeCounter = 0;

        /// <summary>
        /// Returns false, so no skip, on every stripe in between. Only each N-th call runs the full
        /// check and updates the overload statistics.
        /// </summary>
        public override bool CheckStatusAndProcess( Camera camera, Request request, int maxNumberOfCameraBuffers ) {
            if ( ++stripeCounter < Settings.CheckOverloadStatusEverySoManyStripes ) {
                return false;
            }
            // The counter restarts whether or not the full check then reports an overload.
            stripeCounter = 0;
            return base.CheckStatusAndProcess( camera, request, maxNumberOfCameraBuffers );
        }
    }
}
