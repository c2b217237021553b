namespace TubeHardware
{
    /// <summary>
    /// Error counts of the camera grab threads, one set for the stripe cameras and one for the
    /// traversing camera, counted by driver return code.
    /// </summary>
    public class tsCameraErrors
    {
        public tsCameraErrorCounters StripeCameras = new tsCameraErrorCounters();

        public tsCameraErrorCounters TraversingCamera = new tsCameraErrorCounters();
    }

    public class tsCameraErrorCounters
    {
        public long IS_NO_SUCCESS_Errors;
        public long IS_TIMED_OUT_Errors;
        public long IS_IO_REQUEST_FAILED_Errors;
        public long IS_INVALID_PARAMETER_Errors;
        public long IS_INVALID_MEMORY_POINTER_Errors;
        public long IS_CANT_COMMUNICATE_WITH_DRIVER_Errors;
        public long UNKNOWN_Errors;

        /// <summary>
        /// Missed triggers found by the stripe timing check.
        /// </summary>
        public long TIMING_Errors;

        /// <summary>
        /// IS_CAPTURE_STATUS returns, by capture status flag.
        /// </summary>
        public tsCaptureStatusErrorCounters IS_CAP_STATUS_Errors = new tsCaptureStatusErrorCounters();

        /// <summary>
        /// All errors besides the USB transfer failures and device timeouts counted by capture
        /// status.
        /// </summary>
        public long OtherErrors =>
            IS_NO_SUCCESS_Errors + IS_TIMED_OUT_Errors + IS_IO_REQUEST_FAILED_Errors + IS_INVALID_PARAMETER_Errors + IS_INVALID_MEMORY_POINTER_Errors
            + IS_CANT_COMMUNICATE_WITH_DRIVER_Errors + UNKNOWN_Errors + TIMING_Errors
            + IS_CAP_STATUS_Errors.Total - IS_CAP_STATUS_Errors.IS_CAP_STATUS_USB_TRANSFER_FAILED_Errors - IS_CAP_STATUS_Errors.IS_CAP_STATUS_DEV_TIMEOUT_Errors;

        /// <summary>
        /// Any error was counted.
        /// </summary>
        public bool ErrorOccured => OtherErrors + IS_CAP_STATUS_Errors.IS_CAP_STATUS_USB_TRANSFER_FAILED_Errors + IS_CAP_STATUS_Errors.IS_CAP_STATUS_DEV_TIMEOUT_Errors > 0;
    }

    public class tsCaptureStatusErrorCounters
    {
        public long Total;
        public long NONE_Errors;
        public long IS_CAP_STATUS_API_NO_DEST_MEM_Errors;
        public long IS_CAP_STATUS_API_IMAGE_LOCKED_Errors;
        public long IS_CAP_STATUS_DRV_OUT_OF_BUFFERS_Errors;
        public long IS_CAP_STATUS_DRV_DEVICE_NOT_READY_Errors;
        public long IS_CAP_STATUS_USB_TRANSFER_FAILED_Errors;
        public long IS_CAP_STATUS_DEV_TIMEOUT_Errors;
        public long IS_CAP_STATUS_ETH_BUFFER_OVERRUN_Errors;
        public long IS_CAP_STATUS_ETH_MISSED_IMAGES_Errors;
    }
}
