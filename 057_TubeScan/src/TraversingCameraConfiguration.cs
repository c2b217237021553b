/*
 * Exposes traversing camera geometry, display and motor settings through one lazily created shared
 * instance that implements ITraversingCameraConfiguration. At construction, each field is looked
 * up once from ServiceExtensions.Settings by SettingsType and cast with as, so a missing or
 * mismatched entry leaves that field null. The properties then read from or write to those
 * settings objects on each call instead of caching values. Several results are derived from
 * others: sizes from widths and heights, opacity and alpha from a transparency percentage, and the
 * default rotation and repeat-count logic from the live image flags.
 */
using System.Drawing;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using ImageUI;

namespace TubeScan
{
    public class TraversingCameraConfiguration : ITraversingCameraConfiguration
    {
        /// <summary>
        /// Created on the first read of Instance and reused afterwards.
        /// </summary>
        private static TraversingCameraConfiguration instance;
        /// <summary>
        /// These references are taken when the instance is built; if ServiceExtensions.Settings
        /// later holds a different object for a type, this instance keeps using the earlier one.
        /// </summary>
        private IWebViewingSettings m_WebViewingSetting = ServiceExtensions.Settings[SettingsType.WebViewing] as IWebViewingSettings;
        private StripeCameraSettings m_StripeCameraSettings = ServiceExtensions.Settings[SettingsType.StripeCamera] as StripeCameraSettings;
        private IHardwareSettings m_HardwareSettings = ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;
        private IImageAcquisitionSettings m_ImageAcquisitionSettings = ServiceExtensions.Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;
        private IViewWindow m_ViewWindowSettings = ServiceExtensions.Settings[SettingsType.EagleViewViewWindow] as IViewWindow;
        private IUserInterface m_UserInterfaceSettings = ServiceExtensions.Settings[SettingsType.EagleViewUserInterface] as IUserInterface;
        private IEagleViewCameraImage m_CameraImageSettings = ServiceExtensions.Settings[SettingsType.EagleViewCameraImage] as IEagleViewCameraImage;
        private IStepperMotor m_StepperMotorSettings = ServiceExtensions.Settings[SettingsType.EagleViewStepperMotor] as IStepperMotor;
        private IScanModeInspectionSetting m_ScanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;


        public static TraversingCameraConfiguration Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TraversingCameraConfiguration();
                }
                return instance;
            }
        }

        public double TraversingCameraResolution
        {
            get
            {
                return this.m_CameraImageSettings.Resolution_mm;
            }
        }

        public Rectangle TraversingCameraRegistrationArea
        {
            get
            {                
                // The registration area is a band of columns starting at Stabilization.FirstColumn
                // and NumberOfColumns wide, covering the full image height from row 0.
                return new Rectangle(this.m_CameraImageSettings.Stabilization.FirstColumn, 0, this.m_CameraImageSettings.Stabilization.NumberOfColumns, this.TraversingCameraImageHeight);
            }
        }

        public int ReferenceImageSequenceHeight
        {
            get
            {
                return this.m_ImageAcquisitionSettings.TraversingCamera_CorrectedDistanceBetweenImages_StripeCameraLines;
            }
        }

        public int ReferenceImageWidth
        {
            get
            {
                return this.m_ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels;
            }
        }

        public Size CylinderImageSize
        {
            get
            {
                // Width comes from the stripe width in used pixels, and height from the corrected
                // distance between images in stripe camera lines.
                return new Size(this.ReferenceImageWidth, this.ReferenceImageSequenceHeight);
            }
        }

        public int TraversingCameraImageWidth
        {
            get
            {
                return this.m_CameraImageSettings.ImageWidth;
            }
        }

        public int TraversingCameraImageHeight
        {
            get
            {
                return this.m_CameraImageSettings.ImageHeight;
            }
        }

        public Size TraversingCameraImageSize
        {
            get
            {
                return new Size(this.TraversingCameraImageWidth, this.TraversingCameraImageHeight);
            }
        }

        public Rectangle TraversingCameraImageRectangle
        {
            get
            {
                // Anchored at the origin (0,0) with the camera image size.
                return new Rectangle(new Point(), this.TraversingCameraImageSize);
            }
        }

        public Size TraversingCameraImageSizeInReferenceImageCoordinates
        {
            get
            {
                // A Transposer built from the traversing camera resolution and the stripe camera
                // resolution converts width and height separately, giving the camera image size in
                // reference image units.
                Transposer tr = new Transposer(new Resolution(this.TraversingCameraResolution), new Resolution(this.m_HardwareSettings.StripeCameraResolutionMM));
                int width = tr.Convert(this.TraversingCameraImageWidth);
                int height = tr.Convert(this.TraversingCameraImageHeight);
                return new Size(width, height);
            }
        }

        public bool SwapXPosition
        {
            get
            {
                // XOR of the three flags is true when an odd number of them are set; for example,
                // mirror and rotate both true with opposite orientation false gives false.
                return m_WebViewingSetting.MirrorLeftRight ^ m_WebViewingSetting.RotateLiveImage ^ m_WebViewingSetting.TraversingCameraOppositeXOrientations;
            }
        }

        public bool SwapYPosition
        {
            get
            {
                return m_WebViewingSetting.RotateLiveImage;
            }
        }

        public int NumberOfRepeats 
        { 
            get 
            {
                return this.m_ImageAcquisitionSettings.TraversingCamera_NumberOfLabelsOnCylinder;
            } 
        }

        public byte ProcessingAreaAlpha
        {
            get
            {
                // Scales the opacity to 0..255 and the cast truncates the result; for example,
                // opacity 0.7 gives 178.5, which becomes 178.
                return (byte)(this.ProcessingAreaOpacity * 255);
            }
        }

        public double ProcessingAreaOpacity
        {
            get
            {
                // Turns the transparency percentage into an opacity; for example, 30 gives 0.7 and
                // 0 gives a fully opaque 1.0.
                return (1 - this.m_UserInterfaceSettings.ProcessingAreaTransparencyPercentage / 100d);
            }
        }


        public double StepperMotorResolution
        {
            get
            {
                return this.m_StepperMotorSettings.TraverseResolution_mm;
            }
        }

        public Rotation4 DefaultImageRotation
        {
            get
            {
                // A rotated live image maps to 180 degrees; otherwise there is no rotation.
                if (!this.SwapYPosition)
                    return Rotation4.RotationNone;
                return Rotation4.Rotation180;
            }
        }

        public int ImageRotationToggleIndex
        {
            get
            {
                return this.m_UserInterfaceSettings.RotationToggleIndex;
            }
            set
            {
                this.m_UserInterfaceSettings.RotationToggleIndex = value;
            }
        }
    
        public bool InverseRepeatCountLogic
        {
            get
            {
                // Because DefaultImageRotation only yields None or 180, this is true exactly when
                // SwapYPosition is true.
                return this.DefaultImageRotation == Rotation4.Rotation90 || this.DefaultImageRotation == Rotation4.Rotation180;
            }
        }

        public bool IsLateralImageRotation
        {
            get
            {
                // The stored toggle index is cast directly to Rotation4 before the lateral check.
                return ImageAreaTransformation.IsLateralImageRotation((Rotation4)this.ImageRotationToggleIndex);                        
            }
        }

        public double AoiZoomFactor
        {
            get
            {
                // The stored AoiZoom is absolute, and this property exposes it relative to
                // ViewZoom. For example, AoiZoom 6 with ViewZoom 2 reads as 3, and setting 3
                // writes back 6.
                return this.m_ViewWindowSettings.AoiZoom / this.m_ViewWindowSettings.ViewZoom;
            }
            set
            {
                this.m_ViewWindowSettings.AoiZoom = value * this.m_ViewWindowSettings.ViewZoom;
            }
        }

        public double AoiZoomLeft
        {
            // Left and top map onto the stored zoom center X and Y without conversion.
            get { return this.m_ViewWindowSettings.ZoomCenterX; }
            set { this.m_ViewWindowSettings.ZoomCenterX = value; }
        }

        public double AoiZoomTop
        {
            get { return this.m_ViewWindowSettings.ZoomCenterY; }
            set { this.m_ViewWindowSettings.ZoomCenterY = value; }
        }

        public double StepperMotorCorrectionFactor
        {
            get
            {
                return this.m_UserInterfaceSettings.StepperMotorCorrectionFactor;
            }
            set
            {
                // Written straight through to the user interface settings object, so later reads
                // of this property see the new value.
                this.m_UserInterfaceSettings.StepperMotorCorrectionFactor = value;
            }
        }

        public bool KeepDetailImageCentered
        {
            get
            {
                return this.m_UserInterfaceSettings.KeepDetailImageCentered;
            }
        }
    }
}
