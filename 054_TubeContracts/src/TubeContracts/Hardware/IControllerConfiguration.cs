using JalbeNix.Controller.Contracts;
using JalbeNix.Controller.V3;
using System;

namespace TubeContracts.Hardware
{
    /// <summary>
    /// Direct controller configuration; every call changes the controller state.
    /// </summary>
    public interface IControllerConfiguration
    {
        /// <summary>
        /// Supplies the timing calculations used with SetDuration.
        /// </summary>
        ITimingsCalculator TimingsCalculator { get; }

        /// <summary>
        /// Sets the encoder direction.
        /// </summary>
        /// <param name="forward">
        /// True for forward, false for reverse.
        /// </param>
        void SetEncoderDirection(bool forward);

        /// <summary>
        /// Sets the bidirectional mode.
        /// </summary>
        /// <param name="bidi">
        /// True for forward, false for reverse.
        /// </param>
        void SetBidirectionalMode(bool bidi);

        /// <summary>
        /// Sets the CP mode.
        /// </summary>
        /// <param name="cp">
        /// True or false.
        /// </param>
        void SetCPMode(bool cp);

        /// <summary>
        /// Sets the eagle view mode.
        /// </summary>
        /// <param name="ev">
        /// True or false.
        /// </param>
        void SetEVMode(bool ev);

        /// <summary>
        /// Sets the ISO GND mode.
        /// </summary>
        /// <param name="enabled">
        /// True or false.
        /// </param>
        void SetIsoGnd(bool enabled);

        /// <summary>
        /// Sets the ISO V24 mode.
        /// </summary>
        /// <param name="enabled">
        /// True or false.
        /// </param>
        void SetIsoV24(bool enabled);

        /// <summary>
        /// Sets the encoder multiplier.
        /// </summary>
        /// <param name="multiplier">
        /// The multiplier for the encoder.
        /// </param>
        void SetEncoderMultiplier(int multiplier);

        /// <summary>
        /// Writes a duration into the named time register; eagleView chooses which timing mode the
        /// value is for.
        /// </summary>
        void SetDuration(TimeRegister adress, bool eagleView, TimeSpan duration);

        /// <summary>
        /// Sets the software trigger.
        /// </summary>
        /// <param name="frequency">
        /// The software trigger frequency.
        /// </param>
        /// <returns>
        /// The effective frequency (may differ from requested depending on FPGA timing resolution).
        /// </returns>
        double SetSoftwareTrigger(double frequency);

        /// <summary>
        /// Sets the global trigger.
        /// </summary>
        /// <param name="enabled">
        /// True or false.
        /// </param>
        void SetGlobalTrigger(bool enabled);

        /// <summary>
        /// Sets the stripe height.
        /// </summary>
        /// <param name="encoderPulses">
        /// The encoder pulses.
        /// </param>
        int SetStripeHeight(int encoderPulses);

        /// <summary>
        /// Sends test data.
        /// </summary>
        /// <param name="d1">
        /// The d 1.
        /// </param>
        /// <param name="d2">
        /// The d 2.
        /// </param>
        void SendTestData(byte d1, byte d2);

        /// <summary>
        /// Reads the register.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <returns>
        /// The register value.
        /// </returns>
        int ReadRegister(AddressNames address);

        /// <summary>
        /// Stops the controller.
        /// </summary>
        void StopController();

        /// <summary>
        /// Gives you access to the configuration via the specified controller.
        /// </summary>
        /// <returns>
        /// The controller.
        /// </returns>
        ICachedFPGACommunication GetController();
    }
}
