/*
 * Contract for driving a controller: mode switches, light durations per TimeRegister, trigger
 * frequency, stripe height, output pins, register reads, StopFlash and FlashData, and reset.
 * IOChanged reports pin states as IOPins, and ReadSupported tells callers whether reads are
 * available. SetTriggerFrequency and SetStripeHeight return a value rather than void, and
 * FlashData also reports a number through its out parameter.
 */
using JalbeNix.Controller.V3;
using System;

namespace JalbeNix.Controller.Contracts
{
    public interface IFPGACommunication
    {
        bool ReadSupported { get; }

        ITimingsCalculator TimingsCalculator { get; }


        event Action<IOPins> IOChanged;


        void Refresh();

        void SetEncoderDirection(bool forward);

        void SetBidirectionalMode(bool bidi);

        void SetCPMode(bool cp);

        void SetEVMode(bool ev);

        void SetEncoderMultiplier(int multiplier);

        void SetDuration(TimeRegister adress, bool eagleView, TimeSpan duration);

        double SetTriggerFrequency(double frequency);

        void SetGlobalTrigger(bool enabled);

        int SetStripeHeight(int encoderPulses);

        void SendTestData(byte d0, byte d1);

        int ReadRegister(AddressNames address);

        void SetIO(IOPins register);

        void StopController();

        bool StopFlash();

        bool FlashData(byte[] data, out int value);

        void Reset(bool bootloaderMode);

        void SetIsoV24(bool enabled);

        void SetIsoGnd(bool enabled);
    }
}
