using System;
using mv.impact.acquire;
using mv.impact.acquire.GenICam;
using JalbeNix.Vision.Contracts;

namespace JalbeNix.MV.BlueFox
{
    public class CameraIO : ICameraIO
    {
        /// <summary>
        /// Guards the select-then-access pair in GetPinStatus and SetPinStatus.
        /// </summary>
        public object syncObj = new object();

        public CameraIO(Camera camera)
        {
            DigitalIOControl = new DigitalIOControl(camera.Device);

        }

        public DigitalIOControl DigitalIOControl { get; private set; }
        public int NumberOfInputs => 2;
        public int NumberOfOutputs => 4;

        public bool GetInput(int pinIndex)
        {
            if (ValidateInputPin(pinIndex))
                return GetPinStatus(pinIndex);
            throw new MVCameraException($"Invalid pin index '{pinIndex}' for camera input signal (valid range is between 4 and 5)");
        }

        public bool GetOutput(int pinIndex)
        {
            if (ValidateOutputPin(pinIndex))
                return GetPinStatus(pinIndex);
            throw new MVCameraException($"Invalid pin index '{pinIndex}' for camera output signal (valid range is between 0 and 3)");
        }

        /// <summary>
        /// Checks the same 0 to 3 range as ValidateOutputPin.
        /// </summary>
        public void SetOutput(int pinIndex, bool isSet)
        {
            if (pinIndex < 0 || pinIndex > 3)
                throw new MVCameraException($"Invalid pin index '{pinIndex}' for camera output signal (valid range is between 0 and 3)");
            SetPinStatus(pinIndex, isSet);
        }

        private bool GetPinStatus(long pinIndex)
        {
            lock (syncObj)
            {
                // first select the right line
                DigitalIOControl.lineSelector.write(pinIndex);

                // and than read its actual value
                return Convert.ToBoolean(DigitalIOControl.lineStatus.read());
            }
        }

        /// <summary>
        /// Setting true turns the line inverter on and false turns it off. The inverter is written
        /// only when its current state differs, so a repeated call writes nothing.
        /// </summary>
        private void SetPinStatus(long pinIndex, bool isSet)
        {
            lock (syncObj)
            {
                // first select the right line
                DigitalIOControl.lineSelector.write(pinIndex);

                // We use inverted Logic
                var isInverted = Convert.ToBoolean(DigitalIOControl.lineInverter.read());

                // and than change the value of that flag
                if (isInverted && !isSet)
                {
                    DigitalIOControl.lineInverter.write(TBoolean.bFalse);
                    return;
                }

                if (!isInverted & isSet)
                {
                    DigitalIOControl.lineInverter.write(TBoolean.bTrue);
                }
            }
        }

        // Flash output status
        public bool FlashOutputSignalStateIsSet
        {
            get => GetPinStatus(0);
            set => SetPinStatus(0, value);
        }

        // Trigger input status
        public bool TriggerInputSignalStateIsSet => GetPinStatus(4);

        /// <summary>
        /// Only 4 and 5 pass.
        /// </summary>
        internal static bool ValidateInputPin(int pinIndex) =>
            pinIndex > 3 && pinIndex < 6;

        /// <summary>
        /// Only 0 to 3 pass.
        /// </summary>
        internal static bool ValidateOutputPin(int pinIndex) =>
            pinIndex is >= 0 and < 4;

    }
}
