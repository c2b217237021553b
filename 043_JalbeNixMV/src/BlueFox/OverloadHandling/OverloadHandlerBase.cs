using mv.impact.acquire;
using JalbeNix.Vision.Contracts;

namespace JalbeNix.MV.BlueFox.OverloadHandling
{
    /// <summary>Base class of overload handler.
    /// </summary>
    internal abstract class OverloadHandlerBase
    {
        /// <summary>Returns whether to skip processing the latest image.</summary>
        public abstract bool CheckStatusAndProcess( Camera camera, Request request, int maxNumberOfCameraBuffers );
        /// <summary>
        /// Must be assigned before CheckStatusAndProcess runs in the derived handlers that read it.
        /// </summary>
        public IOverloadHandlerSettings Settings { get; set; }
    }
}
