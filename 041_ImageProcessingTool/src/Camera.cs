/*
 * Receives frames from a shared camera thread object and turns each camera's latest stripe into an
 * opaque 32-bit bitmap. When the thread raises its frame event, the static handler walks the
 * static Cameras list and passes each camera the pointer at its own index. ProcessImage copies
 * that stripe into the camera's native buffer under the instance lock, then hands a bitmap to
 * OnImageUpdated. A camera ignores frames until CreateBuffer has allocated its buffer, so
 * CreateBuffer must come before any frame is expected.
 */
namespace ImageProcessingTool
{
    #region uses

    using Native;

    using Brilato.Core;

    using JalbeNix.ServiceRegistry;

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;

    using TubeContracts.Configuration.EagleView;
    using TubeContracts.Hardware;
    using TubeContracts.Infrastructure;

    using TubeHardware;

    #endregion

    public partial class Camera
    {
        #region defines

        private const int defaultCameraBrightness = 50;

        private const int GD_Settings_NumberOfTubeScanImageBuffersForTraversingCamera = 4;

        private const int GD_Settings_NumberOfCameraDriverImageBuffersForTraversingCamera = 16;

        #endregion

        #region variables

        #region public

        public static List<Camera> Cameras { get; private set; }

        public string SerialNumber { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int Brightness { get; private set; }

        public bool HasGainBoost { get; private set; }

        public Action<Bitmap> OnImageUpdated { get; set; }

        /// <summary>
        /// True only after CreateBuffer has run, because the native buffer is the only state
        /// checked.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this.imageBuffer != null;
            }
        }

        #endregion

        #region private static

        private static uEyeIPToolThreadClass cameraThreadClass;

        /// <summary>
        /// Has one entry per camera driver image buffer, so 16 entries.
        /// </summary>
        private static int[] StripeOffsets16 = new int[GD_Settings_NumberOfCameraDriverImageBuffersForTraversingCamera];

        private static int GD_Settings_StripeWidthPerCamera;

        #endregion

        #region private

        private ExclusiveNativeBuffer imageBuffer = null;

        private object syncObject = new object();

        #endregion

        #endregion

        #region initialization

        static Camera()
        {
            InitializeCameras();
        }

        public void CreateBuffer()
        {
            if (this.imageBuffer == null)
            {
                // Holds Width times Height pixels of 4 bytes each, matching the one int per pixel
                // that ProcessImage writes. Later calls keep the existing buffer.
                this.imageBuffer = new ExclusiveNativeBuffer($"{nameof(Camera)}.{nameof(this.CreateBuffer)}", this.Width, this.Height, 4, false, false, true);
            }
        }

        #endregion

        /// <summary>
        /// The lock ProcessImage holds while it overwrites the buffer, so other code can take it to
        /// read the buffer without seeing a frame half copied.
        /// </summary>
        public object SyncObject
        {
            get
            {
                return this.syncObject;
            }
        }

        #region public static functions

        public static void ExitAllCameras()
        {
            bool bFrameAvailable;
            bool bOverlayAvailable;
            // Both out values are discarded.
            cameraThreadClass.StopCameraThread(out bFrameAvailable, out bOverlayAvailable, true);
        }

        #endregion

        #region private functions

        /// <summary>
        /// Reads Width times Height ints from the pointer, so the source must hold at least that
        /// many. For example, a 1280 by 1024 camera copies 1,310,720 values.
        /// </summary>
        private unsafe void ProcessImage(nint imagePointer)
        {
            lock (syncObject)
            {
                if (!this.Enabled)
                {
                    return;
                }

                int* bitmap = (int*)(void*)this.imageBuffer.MemoryPtr;
                int* tube = (int*)imagePointer;

                // Rows and columns are walked in the same order in both buffers, so the two
                // pointers advance in step. The OR sets the top byte, so 0x00123456 becomes
                // 0xFF123456.
                for (int row = 0; row < Height; row++)
                {
                    for (int column = 0; column < Width; column++)
                    {
                        *bitmap = *tube;

                        // 0xFF000000; alpha
                        *bitmap = *bitmap | unchecked((int)0xFF000000);

                        ++bitmap;
                        ++tube;
                    }
                }

                if (this.OnImageUpdated != null)
                {
                    // Runs inside the lock, so a slow handler delays this camera's next copy.
                    this.OnImageUpdated(this.imageBuffer.ToBitmap(true, null, null, false, true));
                }
            }
        }

        /// <summary>
        /// Existing memory is reused when it is at least as large in width, height, camera count,
        /// stripe width, sensor height and line distance. Image length and the current image width
        /// and height from settings must match exactly. For example, an instance 2048 wide is kept
        /// for a required width of 1024, but a settings width change of any size forces a rebuild.
        /// </summary>
        private static void uEyeThread_ReinitMainMemory(int aRequiredWidth, int aRequiredHeight, int aNumberOfStripeCamerasExpected, int aStripeWidthPerCamera, int aCameraSensorHeightOfStripeCameras, int maxDistanceBetweenTraversingCameraImages_StripeCameraLines, int traversingCameraImagesLength)
        {
            int currentTraversingCameraImageWidth = CameraImageSettings.ImageWidth;

            int currentTraversingCameraImageHeight = CameraImageSettings.ImageHeight;

            bool needToCreateNewTSMemory = tsMemory.Instance == null || tsMemory.Instance.CurrentWidth < aRequiredWidth || tsMemory.Instance.CurrentHeight < aRequiredHeight || tsMemory.Instance.CurrentNumberOfCameras < aNumberOfStripeCamerasExpected || tsMemory.Instance.CurrentStripeWidthPerCamera < aStripeWidthPerCamera || tsMemory.Instance.CurrentCameraSensorHeightOfStripeCameras < aCameraSensorHeightOfStripeCameras || tsMemory.Instance.CurrentMaxDistanceBetweenTraversingCameraImages_StripeCameraLines < maxDistanceBetweenTraversingCameraImages_StripeCameraLines || tsMemory.Instance.CurrentTraversingCameraImagesLength != traversingCameraImagesLength || tsMemory.Instance.CurrentTraversingCameraImageWidth != currentTraversingCameraImageWidth || tsMemory.Instance.CurrentTraversingCameraImageHeight != currentTraversingCameraImageHeight;
            // Disposes the old instance before the new one is assigned, so two are never held at
            // once.
            if (needToCreateNewTSMemory && tsMemory.Instance != null)
            {
                AuxiliaryFunctions.Termination.SafeDispose(ref tsMemory.Instance);
            }

            if (needToCreateNewTSMemory)
            {
                tsMemory.Instance = new tsMemory(aRequiredWidth, aRequiredHeight, aNumberOfStripeCamerasExpected, aStripeWidthPerCamera, aCameraSensorHeightOfStripeCameras, maxDistanceBetweenTraversingCameraImages_StripeCameraLines, traversingCameraImagesLength, currentTraversingCameraImageWidth, currentTraversingCameraImageHeight);
            }
        }

        private static void StartCameraThreadClassObject(uEyeIPToolThreadClass aEyeThreadClassObject)
        {
            // A null argument throws ArgumentNullException.
            if (aEyeThreadClassObject != null)
            {
                AuxiliaryFunctions.InternalTrace.WriteLine("TubeScanMain.StartCameraThreadClassObject: Initializing controller board. (Sending initial I2C instructions.)");
                // Subscribes before the thread starts, so the first frames already reach the
                // handler.
                aEyeThreadClassObject.CameraFrameEvent += aEyeThreadClassObject_CameraFrameEvent;
                Vision.SetThreadClassObject(aEyeThreadClassObject);
                ((IControllerConfiguration)IOControlService).SetEncoderDirection(false);
                AuxiliaryFunctions.InternalTrace.WriteLine("TubeScanMain.StartCameraThreadClassObject: Controller board initialized.");

                aEyeThreadClassObject.StartCameraThread();
            }
            else
            {
                throw new ArgumentNullException(nameof(aEyeThreadClassObject), $"{nameof(aEyeThreadClassObject)} can't be null value");
            }
        }

        /// <summary>
        /// lastStripes is indexed by each camera's position in Cameras, so it needs at least
        /// Cameras.Count entries. Cameras are processed one after another on the thread that raises
        /// the event.
        /// </summary>
        private static void aEyeThreadClassObject_CameraFrameEvent(nint[] lastStripes)
        {
            for (int c = 0, e = Cameras.Count; c < e; c++)
            {
                Cameras[c].ProcessImage(lastStripes[c]);
            }
        }

        #endregion

        #region private static functions

        /// <summary>
        /// Sets the stripe cameras to 4.0 frames per second and turns the external trigger off.
        /// </summary>
        private static void SetSoftwareTrigger()
        {
            cameraThreadClass.SetFrameRateForStripeCameras(4.0);
            cameraThreadClass.SetExternalTriggerEnabledState(false);
        }

        #endregion

        #region properties

        /// <summary>
        /// Looked up in the settings registry on every access. Because of the cast with as, it is
        /// null if the entry is not of this type. The memory reinitialization reads it twice, once
        /// for width and once for height.
        /// </summary>
        private static IEagleViewCameraImage CameraImageSettings
        {
            get
            {
                return ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.EagleViewCameraImage] as IEagleViewCameraImage;
            }
        }

        private static IDSCameraSettings IDSCameraSettings
        {
            get
            {
                return ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.IDSCamera] as IDSCameraSettings;
            }
        }

        private static IIOControlService IOControlService
        {
            get
            {
                return ServiceExtensions.Services[ServiceType.IOControl] as IIOControlService;
            }
        }

        #endregion
    }
}
