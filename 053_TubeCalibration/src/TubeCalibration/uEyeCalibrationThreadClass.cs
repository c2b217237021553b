using System;
using System.Linq;
using System.Threading;
using Brilato.Core;
using TubeHardware;

namespace TubeCalibration
{
    /// <summary>
    /// Camera thread of the calibration tool: hands every stripe frame on to the window and runs
    /// without a web speed (no missed-trigger detection is needed while calibrating).
    /// </summary>
    internal class uEyeCalibrationThreadClass : uEyeThreadClass
    {
        public delegate void CameraFrameEventHandler(IntPtr[] lastStripes);

        public event CameraFrameEventHandler CameraFrameEvent;

        public uEyeCalibrationThreadClass(int aNumberOfStripeCamerasExpected, bool aTraversingCameraExpected, bool aUseSimulation, bool aEnableMissingTriggerDetection, TubeContracts.Configuration.IStepperMotorConfiguration stepperMotorSettings, ThreadPriority startupPriority) : base(aNumberOfStripeCamerasExpected, aTraversingCameraExpected, aUseSimulation, aEnableMissingTriggerDetection, stepperMotorSettings, startupPriority)
        {
        }

        protected override double GetCurrentSpeed_m_per_sec()
        {
            return 0;
        }

        protected override double GetMinSpeedMissedTriggerDetect_m_per_sec()
        {
            return 0;
        }

        protected override void doEventTraversingCameraThreadInitialized()
        {
        }

        protected override void doEventTraversingCameraThreadFinished()
        {
        }

        protected override void doEventTraversingCameraFrame(IntPtr lastImage)
        {
        }

        protected override void doEventCameraFrame(CamLineCounters lineInfo)
        {
            var stripes = lineInfo.GetStripes();
            try
            {
                // A cycle without a stripe from every camera (after a pause or an error) is not
                // shown.
                if (stripes.Length > 0 && stripes.All(s => s != null))
                {
                    CameraFrameEvent?.Invoke(stripes.Select(s => s.Data).ToArray());
                }
            }
            finally
            {
                // The stripes stay locked until the window has copied them.
                foreach (var stripe in stripes.Where(s => s != null))
                {
                    stripe.Unlock(nameof(doEventCameraFrame));
                }
            }
        }
    }
}
