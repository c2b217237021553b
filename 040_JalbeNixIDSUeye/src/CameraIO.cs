/*
 * Maps the camera's digital IO onto the uEye GPIO and trigger APIs. The flash output is GPIO four,
 * read and written through two private helpers that wrap the native configuration calls. The
 * trigger input comes from the trigger status. Input and output counts are fixed at two, and a
 * non-Success status throws UeyeCameraException with the camera's serial.
 */
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using uEye.Defines;

namespace JalbeNix.IDS.Ueye
{
    public class CameraIO : ICameraIO
    {
        private Camera camera;

        public CameraIO(Camera camera)
        {
            this.camera = camera;
        }

        public int NumberOfInputs
        {
            get { return 2; }
        }

        public int NumberOfOutputs
        {
            get { return 2; }
        }

        public bool FlashOutputSignalStateIsSet
        {
            get
            {
                uEye.Defines.IO.GPIOConfiguration configuration;
                uEye.Defines.IO.State state;
                // The result depends only on the pin's level, not on how the pin is configured.
                Status status = GetSignalState(uEye.Defines.IO.GPIO.Four, out configuration, out state);
                if (status != Status.Success)
                    throw new UeyeCameraException(status, camera.SerialNumber,"Failed to get flash output signal state");
                return (state == uEye.Defines.IO.State.High);
            }
            set
            {
                // Writing always configures the pin as Flash, so setting either level also puts
                // GPIO four in flash mode.
                Status status = SetSignalState(uEye.Defines.IO.GPIO.Four, uEye.Defines.IO.GPIOConfiguration.Flash, value ? uEye.Defines.IO.State.High : uEye.Defines.IO.State.Low);
                if (status != Status.Success)
                    throw new UeyeCameraException(status, camera.SerialNumber,"Failed to set flash output signal state!");
            }
        }

        public bool TriggerInputSignalStateIsSet
        {
            get {
                Status status = camera.NativeCameraObject.Trigger.GetStatus(out var triggerState);
                if (status != Status.Success)
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get trigger input signal state!");
                // Any positive trigger status counts as set.
                return (triggerState > 0);
            }
        }

        private Status GetSignalState(uEye.Defines.IO.GPIO gpio, out uEye.Defines.IO.GPIOConfiguration config, out uEye.Defines.IO.State state)
        {
            uEye.Defines.IO.GPIOConfiguration configurationCapability;
            // Only the current configuration and the state are passed back to callers.
            return camera.NativeCameraObject.IO.Gpio.GetConfiguration(gpio, out  configurationCapability, out config, out state);
        }

        private Status SetSignalState(uEye.Defines.IO.GPIO gpio, uEye.Defines.IO.GPIOConfiguration config, uEye.Defines.IO.State state )
        {
           return camera.NativeCameraObject.IO.Gpio.SetConfiguration(gpio, config, state );
        }
    }
}
