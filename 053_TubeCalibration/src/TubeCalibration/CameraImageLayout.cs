namespace TubeCalibration
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using JalbeNix.ServiceRegistry;
    using Brilato.Core.ImageProcessing;
    using Image = Brilato.Core.ImageProcessing.Image;

    /// <summary>
    /// This class manages the positioning of all cameras.
    /// - It holds the initialization parameters and is central point for the calibration tool to access these
    /// - It is very symmetrical in trying to have one layout method for all the cameras, so every camera gets the same information
    /// - Generally it will be queried for spefic camera IDs, since it still contains all the data.
    /// - It is a singleton
    /// </summary>
    internal class CameraImageLayout
    {
        #region members

        private static CameraImageLayout instance;

        private readonly List<ImageBufferInfo> m_cameraBufferInfos = new List<ImageBufferInfo>();
        private bool m_imageSizeChanged;
        #endregion

        #region Properties

        public static CameraImageLayout Instance
        {
            get
            {
                // Lazy singleton without locking; it assumes first access happens on a single
                // thread.
                return instance ?? (instance = new CameraImageLayout());
            }
        }

        public bool SingleCameraView { get; private set; }
        /// <summary>
        /// The getter reads and clears the flag, so only the first reader after a set sees true.
        /// </summary>
        public bool ImageSizeChanged
        {
            get
            {
                var returnValue = m_imageSizeChanged;
                m_imageSizeChanged = false;
                return returnValue;
            }
            set
            {
                m_imageSizeChanged = value;
            }
        }

        public bool SingleCameraViewChangedByUser { get; set; }

        /// <summary>
        /// Returns if the sensor has ever been configured before.
        /// </summary>
        public bool CameraHasBeenRunningBefore
        {
            get
            {
                // CameraSensorSize is null until the first camera initialization, and all the
                // sensor-based members below throw until then.
                return CameraSensorSize != null;
            }
        }

        /// <summary>
        /// The image sizes of the cameras are not always known at app startup time. They get fixed only when the cameras
        /// are initialized, which can occur many times throughout the lifetime of the app.
        /// This variable will store the image size after the first camera initialization and will be used for cameras
        /// that may need to be initialized at a later time.
        /// </summary>
        /// <remarks>
        /// This is NOT necessarily the maximum camera frame size, but will represent the last size that the camera sensors were set to
        /// It may be useful in the future to remember the maximum size.
        /// </remarks>
        public Size? CameraSensorSize { get; set; } // the size is passed in the CameraParameters, and stored here for readability
        #endregion

        #region "Calibration specific stripe overlay methods"
        /// <summary>
        /// Null until Initialize or NeedsUpdate assigns it; StripeModeEnabled and everything built
        /// on it throw before that.
        /// </summary>
        public CameraInitializationParams InitParams { get; private set; }
        /// <summary>
        /// Get or sets the number of stripe mode stripes that fit into one magnified image.
        /// How these will be arranged is inspectioneer specific.
        /// </summary>
        public int NumberOfStripeModeStripesPerImage { get; set; } = 5;

        /// <summary>
        /// Gets the averaged camera image (the visible part in the calibration window)
        /// </summary>
        public Image AveragedCameraImage { get; set; }

        /// <summary>
        /// Gets the averaged camera image with overexposure status information
        /// </summary>
        public Image AveragedCameraImageWithSaturationInformation { get; set; }

        public int NumberOfImagesToAverage { get; set; } = 1;

        public bool StripeModeEnabled
        {
            get
            {
                return InitParams.StripeModeEnabled;
            }
        }
        /// <summary>
        /// These counters and the clear flag are only stored here; their rules are kept by callers.
        /// </summary>
        public int AverageImageCounter { get; set; }

        public int AccumulatedImageCounter { get; set; }

        public bool ClearAccumulatedCameraImages { get; set; }
        #endregion

        #region Helper methods

        /// <summary>
        /// Stitched big image of all the camera parts in one image buffer.
        /// In Calbration stripe mode, this will be the concatenated stripes of multiple magnified copies of the spoiler
        /// In single camera mode, only the lowest camera buffer will be in here
        /// In non-stripe mode, this will be width x (camera height * num cameras)
        /// </summary>
        public WpfImage DisplayImage { get; set; }

        /// <summary>
        /// The height of the cross section displayed for the user to see.
        /// In single camera mode, and non-stripe mode, this will be the camera size given in the initialization,
        /// and independent of magnification.
        /// </summary>
        public int DisplayStripeHeight
        {
            get
            {
                if (!StripeModeEnabled)
                    return CameraSensorSize.Value.Height;
                return InitParams.StripeHeight;
            }
        }

        private int DisplayStripeWidth
        {
            get
            {
                // Single view shows only camera 0; otherwise the camera strips sit side by side.
                // With 3 cameras of width 1024, the width is 3072.
                if (SingleCameraView)
                    return GetCameraBufferInfo(0).Aoi.Width;
                return HardwareConfig.ExpectedCameraCount * GetCameraBufferInfo(0).Aoi.Width;
            }
        }

        private int DisplayBufferHeight
        {
            get
            {
                if (!StripeModeEnabled)
                    return CameraSensorSize.Value.Height;
                // Stripes are stacked vertically; 5 stripes of height 40 give a buffer height of
                // 200.
                return NumberOfStripeModeStripesPerImage * DisplayStripeHeight;
            }
        }

        private Brilato.Core.SystemSettings.HardwareSettings HardwareConfig
        {
            get
            {
                return ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Hardware] as Brilato.Core.SystemSettings.HardwareSettings;
            }
        }

        /// <summary>
        /// Counter that keeps track of the stripe mode stripe number that should currently be displayed.
        /// </summary>
        private int StripeModeCounter { get; set; }

        public int StripeOffsetY
        {
            get
            {
                if (!StripeModeEnabled)
                    return 0;
                // With a stripe height of 40 and a counter of 3, the offset is 120.
                return this.DisplayStripeHeight * StripeModeCounter;
            }
        }

        /// <summary>
        /// This is used for the Display Line to know how big can it be scaled.
        /// </summary>
        public int MaximumStripeHeight
        {
            get
            {
                // The 12 must be kept in step with the InputLine constants named below.
                if (!this.StripeModeEnabled)
                    return this.DisplayStripeHeight;
                // 12 = InputLine.InitialHeight + InputLine.SplitterHeight (needs to be changed if these constants are changed)
                return this.DisplayStripeHeight + 12;
            }
        }

        private int StripeCenterY
        {
            get
            {
                return DisplayStripeHeight / 2;
            }
        }

        private int SensorCenterY
        {
            get
            {
                return CameraSensorSize.Value.Height / 2;
            }
        }

        public Rectangle CameraFullSizeRectangle
        {
            get
            {
                return new Rectangle(new Point(), CameraSensorSize.Value);
            }
        }
        public ImageBufferInfo DisplayStripeBufferInfo
        {
            get
            {
                // Y is the same stripe offset as StripeOffsetY; the stripe slot in the display
                // buffer that is currently being filled.
                return new ImageBufferInfo(0, (StripeModeCounter * DisplayStripeHeight), DisplayStripeWidth, DisplayStripeHeight);
            }
        }
        public ImageBufferInfo DisplayBufferInfo
        {
            get
            {
                return new ImageBufferInfo(0, 0, DisplayStripeWidth, DisplayBufferHeight);
            }
        }

        private int GetYTargetReal(int camID)
        {
            // The sensor row where the stripe should start: the stripe is centered on the sensor,
            // then shifted by the global offset and the per-camera offset. With a sensor height of
            // 1000, a stripe height of 40, a global offset of 10 and a camera offset of -5, the
            // result is 500 - 20 + 10 - 5 = 485.
            return SensorCenterY - StripeCenterY + InitParams.GlobalStripeOffset + InitParams.GetStripeOffset(camID);
        }

        public int GetYTargetOffset(int camID)
        {
            // The offset of that target inside the camera's AOI. Simulated cameras already deliver
            // the stripe, so their offset is 0.
            return InitParams.IsSimuCam ? 0 : GetYTargetReal(camID) - GetCameraBufferInfo(camID).Aoi.Y;
        }

        public ImageBufferInfo GetCameraImageAoi(int camID)
        {
            // In stripe mode the stripe is cut out of the sensor image at the per-camera offset;
            // otherwise the full height from row 0 is used.
            return new ImageBufferInfo(0, StripeModeEnabled ? GetYTargetOffset(camID) : 0, CameraSensorSize.Value.Width, DisplayStripeHeight);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Moves the single/multi camera view toggle to the opposite state
        /// </summary>
        public void ApplySingleCameraViewChange()
        {
            // The toggle only flips if the user asked for it, and each request flips it once.
            if (SingleCameraViewChangedByUser)
            {
                SingleCameraView = !SingleCameraView;
                SingleCameraViewChangedByUser = false;
            }
        }

        /// <summary>
        /// Set the camera information based on the buffer index so it can be read later by the layout
        /// </summary>
        /// <param name="camInfo">The camera information.</param>
        public void AddCameraInfo(ImageBufferInfo camInfo)
        {
            // Entries are indexed by the order they were added, so cameras must be added in camera
            // ID order. Initialize clears the list.
            m_cameraBufferInfos.Add(camInfo);
        }

        /// <summary>
        /// Returns the camera information for a specific buffer
        /// </summary>
        /// <param name="camID">The buffer id to access the stored information with.</param>
        public ImageBufferInfo GetCameraBufferInfo(int camID)
        {
            return m_cameraBufferInfos[camID];
        }

        /// <summary>
        /// Overrides a buffer setting based on the specific camera number.
        /// </summary>
        /// <param name="camID">The cam identifier.</param>
        /// <param name="camInfo">The cam information.</param>
        public ImageBufferInfo SetCameraBufferInfo(int camID, ImageBufferInfo camInfo)
        {
            return m_cameraBufferInfos[camID] = camInfo;
        }

        /// <summary>
        /// Validates the stripe offset, independent of sensor.
        /// </summary>
        /// <param name="desiredOffset">The desired offset.</param>
        public int GetValidStripeOffset(Int32 desiredOffset)
        {
            // The offset is moved back so the stripe stays on the sensor: its top edge at 0 at
            // least, its bottom edge at the last sensor line at most.
            int subStripeHeightHalf = InitParams.StripeHeight / 2;
            int offsetTop = SensorCenterY - subStripeHeightHalf + desiredOffset;
            int offsetBottom = SensorCenterY + desiredOffset + subStripeHeightHalf;

            int returnValue = desiredOffset;

            if (offsetTop < 0)
                returnValue -= offsetTop;

            // With a sensor height of 1000, a stripe height of 40 and a desired offset of 490,
            // offsetBottom is 1010, so the offset returned is 490 - (1010 - 999) = 479.
            if (offsetBottom >= CameraSensorSize.Value.Height)
                returnValue -= offsetBottom - (CameraSensorSize.Value.Height - 1);

            return returnValue;
        }

        /// <summary>
        /// Evalutates if the current settings are different to the ones given in the paramter.
        /// We can do this because we always store the current settings and only update on ICamera.Initialize()
        /// </summary>
        /// <param name="paramsToCheck">The parameters to check.</param>
        /// <returns><c>true</c> If the new params are different to the current ones; <c>false</c> otherwise.
        /// Will also save the new configuration in this class</returns>
        public bool NeedsUpdate(CameraInitializationParams paramsToCheck)
        {
            // only needs update if anything stripe relevant has changed. Spoilervariables are not changed.
            bool needsUpdate = InitParams.StripeHeight != paramsToCheck.StripeHeight || InitParams.StripeModeEnabled != paramsToCheck.StripeModeEnabled || (InitParams.GlobalStripeOffset != paramsToCheck.GlobalStripeOffset && paramsToCheck.StripeModeEnabled);
            if (needsUpdate)
                InitParams = paramsToCheck;
            return needsUpdate;
        }
        #endregion
        /// <summary>
        /// Gets the stripe offset specifically for the calibration.
        /// </summary>
        public int? StripeOffset
        {
            get
            {
                if (!StripeModeEnabled)
                    return null;
                return InitParams.GlobalStripeOffset;
            }
        }

        public void Initialize(CameraInitializationParams initParams)
        {
            InitParams = initParams;
            StripeModeCounter = 0;
            // Clears the buffer infos, so callers must add the camera info again with
            // AddCameraInfo after every Initialize.
            m_cameraBufferInfos.Clear();
        }

        /// <summary>
        /// Increment the stripe mode counter after an image has been acquired and also processed.
        /// </summary>
        public void IncrementStripeModeCounter()
        {
            if (!StripeModeEnabled)
                return;

            var stripeModeCounter = StripeModeCounter + 1;
            StripeModeCounter = stripeModeCounter;

            // The counter wraps around, so StripeOffsetY cycles through the stripe slots from 0 to
            // NumberOfStripeModeStripesPerImage-1.
            if (stripeModeCounter >= NumberOfStripeModeStripesPerImage)
                StripeModeCounter = 0;
        }
    }
}
