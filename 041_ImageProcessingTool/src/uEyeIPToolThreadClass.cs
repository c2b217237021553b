/*
 * Adapts the camera thread base class for this tool. The speeds are fixed, the traversing-camera
 * events do nothing, and each stripe-camera frame is passed to CameraFrameEvent as an array of
 * stripe data pointers before the stripes are unlocked. Handlers run synchronously inside
 * doEventCameraFrame.
 */
using Brilato.Core;
using System;
using System.Linq;
using System.Threading;
using TubeContracts;
using TubeHardware;

namespace ImageProcessingTool
{
    internal class uEyeIPToolThreadClass : uEyeThreadClass
    {
        /// <summary>
        /// The private parameterless constructor leaves only the full constructor for creating
        /// instances.
        /// </summary>
        private uEyeIPToolThreadClass() { }

        #region EVENT DECLARATION

        // Define the delegate.
        public delegate void CameraFrameEventHandler(IntPtr[] lastStripes);

        // Define the event using the delegate.
        public event CameraFrameEventHandler CameraFrameEvent;

        #endregion

        public uEyeIPToolThreadClass(int aNumberOfStripeCamerasExpected, bool aTraversingCameraExpected, bool aUseSimulation, bool aEnableMissingTriggerDetection, TubeContracts.Configuration.IStepperMotorConfiguration stepperMotorSettings, ThreadPriority startupPriority) : base(aNumberOfStripeCamerasExpected, aTraversingCameraExpected, aUseSimulation, aEnableMissingTriggerDetection, stepperMotorSettings, startupPriority)
        {
        }

        protected override double GetCurrentSpeed_m_per_sec()
        {
            // The speed is fixed at 20/12, about 1.667 m/s. The minimum speed for missed-trigger
            // detection below is half of that, 10/12, about 0.833 m/s.
            return 20.0 / 12.0;
        }

        protected override double GetMinSpeedMissedTriggerDetect_m_per_sec()
        {
            return 10.0 / 12.0;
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
            // The event is invoked without a null check, so a handler must be subscribed before
            // the first frame arrives. The unlock loop runs only after every handler has returned
            // without throwing.
            CameraFrameEvent(stripes.Select(c => c.Data).ToArray());

            // The frame's stripes stay locked until handlers have returned, so they must not
            // keep the stripe pointers afterwards.
            foreach (var stripe in stripes)
                stripe.Unlock(nameof(doEventCameraFrame));
        }
    }
}
