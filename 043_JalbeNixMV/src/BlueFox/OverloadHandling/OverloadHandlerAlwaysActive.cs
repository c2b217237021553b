/*
 * Decides per stripe whether to skip processing, with hysteresis. It compares the camera's
 * acquisition memory frame count, as a fraction of the available buffers, against a threshold.
 * Above the threshold it skips and remembers the overload. Afterwards it keeps skipping until the
 * request result queue holds no more than the configured count.
 */
using mv.impact.acquire;

namespace JalbeNix.MV.BlueFox.OverloadHandling
{
    /// <summary>An overload handler that checks the overload state for every stripe
    /// and is always active.
    /// </summary>
    internal class OverloadHandlerAlwaysActive : OverloadHandlerBase
    {
        /// <summary>
        /// Holds the overload between calls.
        /// </summary>
        private bool inOverloadState;

        public override bool CheckStatusAndProcess( Camera camera, Request request, int maxNumberOfCameraBuffers ) {
            // Example: 8 frames in memory with 10 buffers gives 0.8, which exceeds a threshold of
            // 0.75.
            double cameraBufferFillState = (double)camera.AcquisitionControl.mvAcquisitionMemoryFrameCount
                / (double)maxNumberOfCameraBuffers;
            double threshold = Settings.MaximumCameraBufferFillStatusPercentageBeforeStopProcessingImages;
            camera.SetOverloadStatistics( true, threshold, cameraBufferFillState );
            if ( cameraBufferFillState > threshold ) {
                inOverloadState = true;
                return true;
            }

            // Leaving overload depends on the result queue shrinking, not on the fill state
            // dropping back under the threshold.
            if ( inOverloadState ) {
                if ( camera.FunctionInterface.imageRequestResultQueueElementCount() > Settings.MaximumNumberOfRequestsInUseBeforeStartProcessingImagesAgain ) {
                    return true;
                }
                inOverloadState = false;
            }
            return false;
        }
    }
}
