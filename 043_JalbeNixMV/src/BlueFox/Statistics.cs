using mv.impact.acquire;
using JalbeNix.Vision.Contracts;

namespace JalbeNix.MV.BlueFox
{
    /// <summary>
    /// Queries the statistics of the device
    /// </summary>
    public class Statistics : IAcquisitionStatistics
    {
        private Camera camera;

        internal mv.impact.acquire.Statistics statistics;

        public Statistics( Camera camera ) {
            this.camera = camera;
            statistics = new mv.impact.acquire.Statistics( camera.Device );
        }

        /// <summary>Number of successfully acquired WEX frames.</summary>
        public int FrameCount => (int)statistics.frameCount - (int)statistics.errorCount;

        /// <summary>Frame rate of WEX images. Frames per second.</summary>
        public double FramesPerSecond => statistics.framesPerSecond.read();

        /// <summary>Temperature the image sensor.</summary>
        public double SensorTemperature {
            get {
                camera.DeviceControl.deviceTemperatureSelector.writeS( "Sensor" );
                return (double)camera.DeviceControl.deviceTemperature;
            }
        }

        /// <summary>Temperature of the device's mainboard.</summary>
        public double BoardTemperature {
            get {
                camera.DeviceControl.deviceTemperatureSelector.writeS( "Mainboard" );
                return (double)camera.DeviceControl.deviceTemperature;
            }
        }

        /// <summary>Set when overload handler is active.</summary>
        public bool OverloadHandlerActive { get; internal set; }

        /// <summary>Threshold that limits camera buffer processing.</summary>
        public double OverloadHandlerThreshold { get; internal set; }

        /// <summary>Fill status of triggered buffers.</summary>
        public double OverloadHandlerCameraBufferFillState { get; internal set; }

        /// <summary>
        /// The interface member reports all frames, including failed ones, unlike the public
        /// FrameCount.
        /// </summary>
        long IAcquisitionStatistics.FrameCount => (int)statistics.frameCount;
    }
}
