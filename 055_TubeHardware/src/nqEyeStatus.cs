using System;

namespace TubeHardware
{
    /// <summary>
    /// Capture status of a camera.
    /// </summary>
    public static class nqEyeStatus
    {
        /// <summary>
        /// One bit per uEye capture status error; IS_CAP_STATUS_NONE means no error.
        /// </summary>
        [Flags]
        public enum nqEyeStatusFlags
        {
            IS_CAP_STATUS_NONE = 0,
            IS_CAP_STATUS_API_NO_DEST_MEM = 1 << 0,
            IS_CAP_STATUS_API_IMAGE_LOCKED = 1 << 1,
            IS_CAP_STATUS_DRV_OUT_OF_BUFFERS = 1 << 2,
            IS_CAP_STATUS_DRV_DEVICE_NOT_READY = 1 << 3,
            IS_CAP_STATUS_USB_TRANSFER_FAILED = 1 << 4,
            IS_CAP_STATUS_DEV_TIMEOUT = 1 << 5,
            IS_CAP_STATUS_ETH_BUFFER_OVERRUN = 1 << 6,
            IS_CAP_STATUS_ETH_MISSED_IMAGES = 1 << 7
        }
    }
}
