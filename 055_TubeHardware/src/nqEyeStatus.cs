/*
 * Turns a uEye camera's capture status counters into a set of error flags.
 * CaptureStatusAndLogErrors first takes any status forced on the camera and returns it. Otherwise
 * it hands the driver an unmanaged buffer to fill with counters. Each nonzero counter listed in
 * s_Codes sets its flag and, if asked, is logged. The counters are then reset and the buffer is
 * freed, so after a successful read each call sees only what was counted since the previous one.
 */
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

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The driver's capture status codes, in the order of the flags.
        /// </summary>
        private static readonly (int code, nqEyeStatusFlags flag)[] s_Codes =
        {
            (uEye.IS_CAP_STATUS_API_NO_DEST_MEM, nqEyeStatusFlags.IS_CAP_STATUS_API_NO_DEST_MEM),
            (uEye.IS_CAP_STATUS_API_IMAGE_LOCKED, nqEyeStatusFlags.IS_CAP_STATUS_API_IMAGE_LOCKED),
            (uEye.IS_CAP_STATUS_DRV_OUT_OF_BUFFERS, nqEyeStatusFlags.IS_CAP_STATUS_DRV_OUT_OF_BUFFERS),
            (uEye.IS_CAP_STATUS_DRV_DEVICE_NOT_READY, nqEyeStatusFlags.IS_CAP_STATUS_DRV_DEVICE_NOT_READY),
            (uEye.IS_CAP_STATUS_USB_TRANSFER_FAILED, nqEyeStatusFlags.IS_CAP_STATUS_USB_TRANSFER_FAILED),
            (uEye.IS_CAP_STATUS_DEV_TIMEOUT, nqEyeStatusFlags.IS_CAP_STATUS_DEV_TIMEOUT),
            (uEye.IS_CAP_STATUS_ETH_BUFFER_OVERRUN, nqEyeStatusFlags.IS_CAP_STATUS_ETH_BUFFER_OVERRUN),
            (uEye.IS_CAP_STATUS_ETH_MISSED_IMAGES, nqEyeStatusFlags.IS_CAP_STATUS_ETH_MISSED_IMAGES)
        };

        /// <summary>
        /// Reads the capture status counters of the camera, resets them and returns a flag for
        /// each kind of error counted; with logErrors each one is logged with its count. Flags
        /// forced with the last image result (OverwriteCameraResultCommand) are returned instead.
        /// </summary>
        public static nqEyeStatusFlags CaptureStatusAndLogErrors(nqEye camera, int cameraIndex, bool logErrors, bool isTraversingCamera)
        {
            // A forced status skips the driver completely: no counters are read or reset and
            // nothing is logged.
            var forced = camera.TakeForcedStatus();
            if (forced.HasValue)
            {
                return forced.Value;
            }
            nqEyeStatusFlags status = nqEyeStatusFlags.IS_CAP_STATUS_NONE;
            int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(uEye.UEYE_CAPTURE_STATUS_INFO));
            System.IntPtr info = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            try
            {
                // Copying an empty structure in gives the driver a buffer of the full marshalled
                // size. fDeleteOld is false because the newly allocated block holds no earlier
                // structure to release.
                System.Runtime.InteropServices.Marshal.StructureToPtr(new uEye.UEYE_CAPTURE_STATUS_INFO { adwCapStatusCnt_Detail = new uint[256], reserved = new byte[60] }, info, false);
                // A nonzero return leaves status at IS_CAP_STATUS_NONE and skips the reset, so the
                // counters carry over to the next call; the finally block still frees the buffer.
                if (camera.CaptureStatus(uEye.IS_CAPTURE_STATUS_INFO_CMD_GET, info, (uint)size) != 0)
                {
                    return status;
                }
                var counts = (uEye.UEYE_CAPTURE_STATUS_INFO)System.Runtime.InteropServices.Marshal.PtrToStructure(info, typeof(uEye.UEYE_CAPTURE_STATUS_INFO));
                foreach (var code in s_Codes)
                {
                    // The driver code indexes the 256-entry detail array. For example, a count of
                    // 3 at the timeout code adds IS_CAP_STATUS_DEV_TIMEOUT and, with logErrors,
                    // logs "IS_CAP_STATUS_DEV_TIMEOUT x 3".
                    uint count = counts.adwCapStatusCnt_Detail[code.code];
                    if (count > 0)
                    {
                        status |= code.flag;
                        if (logErrors)
                        {
                            log.Warn("{0} {1}: {2} x {3}", isTraversingCamera ? "Traversing camera" : "Stripe camera", cameraIndex, code.flag, count);
                        }
                    }
                }
                // The reset comes only after a successful read, and its return value is not
                // checked.
                camera.CaptureStatus(uEye.IS_CAPTURE_STATUS_INFO_CMD_RESET, System.IntPtr.Zero, 0);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(info);
            }
            return status;
        }
    }
}
