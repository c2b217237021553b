/*
 * Contract for sending special-mode flags, image spacing and trigger offset (both in encoder
 * pulses) to a traversing camera, with SpecialModes exposing the mode word.
 */
namespace JalbeNix.Controller.Contracts
{
    public interface ITraversingCameraCommunication
    {
        ushort SpecialModes { get; }


        void ConfigureSpecialModes(bool locateLedsLive, bool calibrationMode, bool fullResolutionMode, bool hardwareStabilization, TimeRegister enabledFlashes);

        void SetDistanceBetweenImages(int encoderPulses);

        void SetTriggerOffset(int encoderPulses);
    }
}
