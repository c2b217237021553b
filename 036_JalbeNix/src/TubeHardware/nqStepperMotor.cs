namespace TubeHardware
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using TubeContracts.Configuration;

    /// <summary>
    /// Progress of a calibration drive: position reached, whether the drive is over, and the try.
    /// </summary>
    public delegate void ActualisationToken(double aPositionInMm, bool finishedDrive, int currentTryCounter);

    /// <summary>
    /// Outcome of the calibration: the stall at the minimum end stop must be found (the reference
    /// position), a stall on the way to the maximum means the traverse is blocked or shorter.
    /// </summary>
    public class StallDetectionResult
    {
        public bool stallMinPositionFound;

        public bool stallMaxPositionFound;

        public bool IsOk => stallMinPositionFound && !stallMaxPositionFound;
    }

    /// <summary>
    /// The stepper motor that moves the traversing camera across the web.
    /// </summary>
    public interface nqIStepperMotor
    {
        void Initialize();

        void Uninitialize();

        /// <summary>
        /// Stall detection parameters of one direction, as the five bytes of the driver's
        /// SetStallParam command.
        /// </summary>
        void SetStallDetectionParams(bool reverse, byte irunIhold, byte vmaxVmin, byte shaftAcc, byte absThrDelThr, byte stallModes);

        /// <summary>
        /// Motion parameters of one direction: currents, velocities, shape/step mode byte and
        /// shaft/acceleration byte of the driver's SetMotorParam command.
        /// </summary>
        void SetMotorMovementParams(bool reverse, byte irunIhold, byte vmaxVmin, byte shapeStepMode, byte shaftAcc);

        /// <summary>
        /// Searches the reference position by stall detection, with up to maxTries tries.
        /// </summary>
        StallDetectionResult WaitForCalibrate(int maxTries, ActualisationToken progress);

        short GetActualPositionInSteps();

        /// <summary>
        /// Drives to the position, reporting the position on the way and when it stands (with the
        /// given try counter); a cancel stops the motor.
        /// </summary>
        void SetTargetPositionInSteps(int tryCounter, double positionInSteps, CancellationToken cancellationToken, ActualisationToken progress);
    }

    /// <summary>
    /// Stepper motor driver (AMIS-30624 command set) on the I2C bus of the traversing camera.
    /// </summary>
    public class nqStepperMotor : nqIStepperMotor
    {
        private const byte MotorAddress = 0x60;
        private const byte CmdGetFullStatus1 = 0x81;
        private const byte CmdGetFullStatus2 = 0xFC;
        private const byte CmdResetPosition = 0x86;
        private const byte CmdSetMotorParam = 0x89;
        private const byte CmdSetPosition = 0x8B;
        private const byte CmdSoftStop = 0x8F;
        private const byte CmdSetStallParam = 0x96;
        private static readonly TimeSpan DriveTimeout = TimeSpan.FromSeconds(60);

        private readonly IStepperMotorConfiguration m_Configuration;
        private readonly byte[][] m_MotorParams = new byte[2][];
        private readonly byte[][] m_StallParams = new byte[2][];

        public nqStepperMotor(IStepperMotorConfiguration configuration)
        {
            m_Configuration = configuration;
        }

        public InqEye CameraProvidingI2C { get; set; }

        public double ResolutionInMM { get; set; }

        public short FullDistanceInSteps { get; set; }

        /// <summary>
        /// Throws when the driver does not answer.
        /// </summary>
        public void Initialize()
        {
            ReadStatus(CmdGetFullStatus1);
        }

        public void Uninitialize()
        {
            Send(CmdSoftStop);
        }

        public void SetStallDetectionParams(bool reverse, byte irunIhold, byte vmaxVmin, byte shaftAcc, byte absThrDelThr, byte stallModes)
        {
            m_StallParams[reverse ? 1 : 0] = new byte[] { 0xFF, 0xFF, irunIhold, vmaxVmin, shaftAcc, absThrDelThr, stallModes };
            Send(CmdSetStallParam, m_StallParams[reverse ? 1 : 0]);
        }

        public void SetMotorMovementParams(bool reverse, byte irunIhold, byte vmaxVmin, byte shapeStepMode, byte shaftAcc)
        {
            m_MotorParams[reverse ? 1 : 0] = new byte[] { 0xFF, 0xFF, irunIhold, vmaxVmin, shaftAcc, 0x00, shapeStepMode };
            Send(CmdSetMotorParam, m_MotorParams[reverse ? 1 : 0]);
        }

        /// <summary>
        /// Each try drives backwards over more than the full traverse until the end stop stalls
        /// the motor, makes that position 0, then drives forwards to the full distance less the
        /// safety distance, which must be reached without a stall.
        /// </summary>
        public StallDetectionResult WaitForCalibrate(int maxTries, ActualisationToken progress)
        {
            var result = new StallDetectionResult();
            for (int attempt = 1; attempt <= maxTries && !result.IsOk; attempt++)
            {
                progress?.Invoke(0, false, attempt);
                result.stallMinPositionFound = Drive(true, -2 * FullDistanceInSteps);
                result.stallMaxPositionFound = false;
                if (result.stallMinPositionFound)
                {
                    Send(CmdResetPosition);
                    result.stallMaxPositionFound = Drive(false, FullDistanceInSteps - m_Configuration.SafetyDistanceFromLimitsInSteps);
                }
                progress?.Invoke(GetActualPositionInSteps() * ResolutionInMM, true, attempt);
            }
            return result;
        }

        public short GetActualPositionInSteps()
        {
            byte[] status = ReadStatus(CmdGetFullStatus2);
            return (short)((status[1] << 8) | status[2]);
        }

        public void SetTargetPositionInSteps(int tryCounter, double positionInSteps, CancellationToken cancellationToken, ActualisationToken progress)
        {
            short target = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(positionInSteps)));
            var reverse = target < GetActualPositionInSteps();
            if (m_MotorParams[reverse ? 1 : 0] != null)
            {
                Send(CmdSetMotorParam, m_MotorParams[reverse ? 1 : 0]);
            }
            Send(CmdSetPosition, 0xFF, 0xFF, (byte)(target >> 8), (byte)target);
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < DriveTimeout)
            {
                Thread.Sleep(50);
                if (cancellationToken.IsCancellationRequested)
                {
                    Send(CmdSoftStop);
                    break;
                }
                if ((ReadStatus(CmdGetFullStatus1)[5] >> 5) == 0)
                {
                    break;
                }
                progress?.Invoke(GetActualPositionInSteps() * ResolutionInMM, false, tryCounter);
            }
            progress?.Invoke(GetActualPositionInSteps() * ResolutionInMM, true, tryCounter);
        }

        /// <summary>
        /// Drives to the target with the stall parameters of the direction and returns whether the
        /// motor stalled on the way.
        /// </summary>
        private bool Drive(bool reverse, int target)
        {
            if (m_StallParams[reverse ? 1 : 0] != null)
            {
                Send(CmdSetStallParam, m_StallParams[reverse ? 1 : 0]);
            }
            short position = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, target));
            Send(CmdSetPosition, 0xFF, 0xFF, (byte)(position >> 8), (byte)position);
            var watch = Stopwatch.StartNew();
            byte[] status;
            do
            {
                Thread.Sleep(50);
                status = ReadStatus(CmdGetFullStatus1);
            }
            while ((status[5] >> 5) != 0 && watch.Elapsed < DriveTimeout);
            // Motion [7:5] is 0 once the motor stands; Stall is bit 1 of the same byte.
            return (status[5] & 0x02) != 0;
        }

        private void Send(byte command, params byte[] data)
        {
            int ret = CameraProvidingI2C.WriteOverSerialBus(SerialPortType.sptI2C, MotorAddress, command, false, data, data.Length);
            if (ret != 0)
            {
                throw new Exception($"Stepper motor command 0x{command:X2} failed: {ret}");
            }
        }

        private byte[] ReadStatus(byte command)
        {
            byte[] status = new byte[8];
            int ret = CameraProvidingI2C.ReadI2C(MotorAddress, command, ref status);
            if (ret != 0)
            {
                throw new Exception($"Stepper motor status 0x{command:X2} could not be read: {ret}");
            }
            return status;
        }
    }

    /// <summary>
    /// Stepper motor of a simulated traversing camera: calibrated at once, and at once where it is
    /// sent.
    /// </summary>
    public class nqStepperMotorSimulator : nqIStepperMotor
    {
        public InqEye CameraProvidingI2C { get; set; }

        public double ResolutionInMM { get; set; }

        public short FullDistanceInSteps { get; set; }

        public void Initialize()
        {
        }

        public void Uninitialize()
        {
        }

        public void SetStallDetectionParams(bool reverse, byte irunIhold, byte vmaxVmin, byte shaftAcc, byte absThrDelThr, byte stallModes)
        {
        }

        public void SetMotorMovementParams(bool reverse, byte irunIhold, byte vmaxVmin, byte shapeStepMode, byte shaftAcc)
        {
        }

        public StallDetectionResult WaitForCalibrate(int maxTries, ActualisationToken progress)
        {
            progress?.Invoke(0, true, 1);
            return new StallDetectionResult { stallMinPositionFound = true };
        }

        private short m_Position;

        public short GetActualPositionInSteps()
        {
            return m_Position;
        }

        public void SetTargetPositionInSteps(int tryCounter, double positionInSteps, CancellationToken cancellationToken, ActualisationToken progress)
        {
            m_Position = (short)Math.Round(positionInSteps);
            progress?.Invoke(m_Position * ResolutionInMM, true, tryCounter);
        }
    }
}
