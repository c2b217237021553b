/*
 * Reports live acquisition figures from the native camera: the frame rate from the timing API and
 * the frame count from the trigger counter. The temperatures, the overload handler values and
 * their Supported flags are fixed at zero or false. Only the frame rate throws, on a non-Success
 * status.
 */
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using uEye.Defines;

namespace JalbeNix.IDS.Ueye
{
	public class Statistics : IAcquisitionStatistics
	{
	    private Camera camera;

	    public Statistics(Camera camera)
	    {
            this.camera = camera;
	    }
        public double FramesPerSecond
	    {
	        get
	        {
                double fps;
	            // The current rate as the driver measures it, read fresh on every access.
	            Status status = camera.NativeCameraObject.Timing.Framerate.GetCurrentFps(out fps);
                if (status != Status.Success)
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get frames per second!");
	            return fps;
	        }
	    }
	
	    public long FrameCount
	    {
	        get {

                int count;
                // The value comes from the trigger counter, not from the image sequence.
                camera.NativeCameraObject.Trigger.Counter.Get(out count);
	            return count; }
	    }

        // Temperatures and the overload handler are not supported here: they read zero or false.
        public double SensorTemperature
        {
            get { return 0; }
        }

        public double BoardTemperature
        {
            get { return 0; }
        }

        public bool OverloadHandlerActive
        {
            get { return false; }
        }

        public double OverloadHandlerThreshold
        {
            get { return 0; }
        }

        public double OverloadHandlerCameraBufferFillState
        {
            get { return 0; }
        }

        /// <summary>
        /// All three protected Supported flags report false, in line with the fixed values above.
        /// </summary>
        protected bool SensorTemperatureSupported
        {
            get { return false; }
        }

        protected bool BoardTemperatureSupported
        {
            get { return false; }
        }

        protected bool OverloadHandlerActiveSupported
        {
            get { return false; }
        }

    }
}
