using NLog;
using JalbeNix.Vision.Contracts;
using System;
using System.Windows.Forms;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry
{
    public class NullCameraInfoService : IService, ICameraInfoProvider, ICameraInfoService
    {
        /// <summary>
        /// Registration happens in the constructor, so creating an instance is enough to make it
        /// available through ServiceExtensions.
        /// </summary>
        public NullCameraInfoService()
        {
            ServiceExtensions.Register(this);
        }

        public event Action<CameraStripeInfo> AcquiredLine = (e) => { };

        public event Action<object, CameraStripeEventArgs> CameraPausing = (e, f) => { };

        public event Action<object, CameraStripeEventArgs> MachineStopped = (e, f) => { };

        public event Action<object, CameraStripeEventArgs> MachineStarted = (e, f) => { };

        public event Action<object, CameraStripeEventArgs> CameraPaused = (e, f) => { };

        public event Action<object, CameraStripeEventArgs> CameraResumed = (e, f) => { };

        /// <summary>
        /// CurrentSpeed and AverageSpeed both report a constant 10, so speed-based checks see a
        /// moving machine.
        /// </summary>
        public double CurrentSpeed => 10;

        public double AverageSpeed => 10;

        public long MaxSignalLine => 0;

        public double MaxCameraRepeat => 0;

        /// <summary>
        /// Each read returns a new default CameraStripeInfo, so two reads never give the same
        /// instance.
        /// </summary>
        public CameraStripeInfo LastCameraStripe => new CameraStripeInfo();

        public CameraStripeInfo LastMachineStop => new CameraStripeInfo();

        public ServiceType ServiceType => ServiceType.CameraInfo;

        public bool MachineRunning => true;

        public void AddStripeInfos(long startLine, long lineCount, StripeInfo[] infos)
        { }

        public void FireAcquiredLine(int missedTriggers, long timeStamp, StripeInfo[] infos)
        { }

        public void FireCameraPaused()
        { }

        public void FireCameraPausing()
        { }

        public void FireCameraResumed()
        { }

        /// <summary>
        /// Always reports true and raises no event.
        /// </summary>
        public bool FireMachineStopped()
        {
            return true;
        }

        public StripeInfo[] GetStripeInfos(long start, long length)
        {
            // Array.Empty returns a shared zero-length array for any range, so nothing is
            // allocated.
            return Array.Empty<StripeInfo>();
        }

        public bool HasStripeInfos(long start, long length, params StripeInfoType[] info)
        {
            // Reports false for any range and any requested info types, including none.
            return false;
        }

        public void PauseCamera()
        { }

        public long QuerySignalLine(long cameraLine)
        {
            return 0;
        }

        public void Reset()
        { }

        public void ResetMaxSignalLine(int repeat, long signalLine)
        { }

        public void SetCameraThread(object cameraThread)
        { }

        public void StartCamera()
        { }
    }
}
