namespace JalbeNix.Vision.Contracts
{
    // This base class captures the essentials for all cameras.
    // - status device
    public abstract class CameraBase
    {
        /// <summary>
        /// Only StartDevice and StopDevice change this flag; overrides must call the base to keep
        /// it accurate.
        /// </summary>
        public bool DeviceStarted
        {
            get;
            private set;
        }

        public virtual void StartDevice()
        {
            this.DeviceStarted = true;
        }

        public virtual void StopDevice()
        {
            this.DeviceStarted = false;
        }

    }
}
