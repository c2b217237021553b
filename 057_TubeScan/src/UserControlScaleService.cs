/*
 * Turns the user-control window size and two settings objects into scale factors for drawing a
 * stripe image. The width scale is the window width divided by the used stripe pixels; the height
 * scale switches to fitting the camera repeat height when the width scale would make the image too
 * tall. The constructor registers the service. Initialize must run before any scale is read,
 * because those properties dereference the settings fields it fills. Setters and settings handlers
 * raise change notifications for the derived properties they affect.
 */
using System.ComponentModel;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Pattern;

namespace TubeScan
{
    public class UserControlScaleService : NotifyPropertyChanged, IUserControlScaleService, IService
    {
        private IScanModeInspectionSetting m_ScanModeInspectionSettings;
        private IImageAcquisitionSettings m_ImageAcquisitionSettings;
        private int m_UserControlWindowWidth = 1024;
        private int m_UserControlWindowHeight = 450;

        public UserControlScaleService() => ServiceExtensions.Register(this);

        public ServiceType ServiceType => ServiceType.UserControlScale;

        /// <summary>
        /// Same formula as UserControlWindowScaleWidth; for example, 1024 / 4096 used pixels gives
        /// 0.25.
        /// </summary>
        public double UserControlScale => (double)UserControlWindowWidth / m_ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels;

        /// <summary>
        /// Example: a repeat height of 2000 lines at width scale 0.25 gives 500, which exceeds the
        /// default height of 450, so the reference counts as squeezed; the int cast truncates
        /// before the comparison.
        /// </summary>
        public bool ReferenceSqueezed => (int)(m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines * UserControlWindowScaleWidth) > UserControlWindowHeight;

        /// <summary>
        /// When squeezed, the height scale fits the repeat into the window height, 450 / 2000 =
        /// 0.225 instead of 0.25; otherwise both axes share the width scale.
        /// </summary>
        public double UserControlWindowScaleHeight =>
            ReferenceSqueezed
                ? (double)UserControlWindowHeight / m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines
                : UserControlWindowScaleWidth;
        public double UserControlWindowScaleWidth => (double)UserControlWindowWidth / m_ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels;
        public int UserControlWindowWidth
        {
            get => m_UserControlWindowWidth;
            set
            {
                if (value != m_UserControlWindowWidth)
                {
                    // The old derived values are captured before the field changes, so only those
                    // that actually changed are announced afterwards.
                    var heightValue = UserControlWindowScaleHeight;
                    var reference = ReferenceSqueezed;
                    m_UserControlWindowWidth = value;
                    NotifyPropertyChange(nameof(UserControlWindowWidth));
                    NotifyPropertyChange(nameof(UserControlWindowScaleWidth));
                    NotifyPropertyChange(nameof(UserControlScale));
                    if (heightValue != UserControlWindowScaleHeight)
                    {
                        NotifyPropertyChange(nameof(UserControlWindowScaleHeight));
                    }

                    if (reference != ReferenceSqueezed)
                    {
                        NotifyPropertyChange(nameof(ReferenceSqueezed));
                    }
                }
            }
        }

        public int UserControlWindowHeight
        {
            get => m_UserControlWindowHeight;
            set
            {
                if (value != m_UserControlWindowHeight)
                {
                    var heightValue = UserControlWindowScaleHeight;
                    var reference = ReferenceSqueezed;
                    // Window height does not enter either width-based scale, so those need no
                    // notification here.
                    m_UserControlWindowHeight = value;
                    NotifyPropertyChange(nameof(UserControlWindowHeight));
                    if (heightValue != UserControlWindowScaleHeight)
                    {
                        NotifyPropertyChange(nameof(UserControlWindowScaleHeight));
                    }

                    if (reference != ReferenceSqueezed)
                    {
                        NotifyPropertyChange(nameof(ReferenceSqueezed));
                    }
                }
            }
        }
        /// <summary>
        /// False while either settings lookup has failed, because the as casts give null when an
        /// entry is not of the expected type.
        /// </summary>
        public bool Initialized => m_ScanModeInspectionSettings != null && m_ImageAcquisitionSettings != null;

        public void Initialize()
        {
            // Repeated calls after a success do nothing, which keeps the handlers from being
            // subscribed twice; a failed call leaves no subscriptions and can be retried.
            if (Initialized)
            {
                return;
            }

            m_ScanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
            m_ImageAcquisitionSettings = ServiceExtensions.Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;

            if (Initialized)
            {
                m_ScanModeInspectionSettings.PropertyChanged += OnScanModeInspectionSettingsChanged;
                m_ImageAcquisitionSettings.PropertyChanged += OnImageAcquisitionSettingsChanged;
            }
        }

        /// <summary>
        /// Notifies without comparing old and new values, so listeners may get a notification even
        /// when the derived value is unchanged.
        /// </summary>
        private void OnImageAcquisitionSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IImageAcquisitionSettings.CameraRepeatHeightCorrected_lines))
            {
                NotifyPropertyChange(nameof(UserControlWindowScaleHeight));
                NotifyPropertyChange(nameof(ReferenceSqueezed));
            }

        }

        private void OnScanModeInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IScanModeInspectionSetting.StripeWidthNumberOfUsedPixels))
            {
                NotifyPropertyChange(nameof(UserControlWindowScaleWidth));
                NotifyPropertyChange(nameof(UserControlScale));
                NotifyPropertyChange(nameof(ReferenceSqueezed));
            }
        }
    }
}
