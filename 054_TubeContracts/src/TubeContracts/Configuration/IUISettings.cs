/*
 * User interface preferences with change notification: window placement, permission flags, crash
 * reporting options and panel behaviour. MainWindowPosition uses System.Drawing.Point and
 * StrobeWindowPosition uses the WPF System.Windows.Rect, so the two positions come in different
 * types.
 */
namespace TubeContracts.Configuration
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows;

    public interface IUISettings : INotifyPropertyChanged
    {
        string ZoomRectangleColorName { get; set; }

        bool AdvancedPermissions { get; set; }

        string SettingsDlgCode { get; set; }

        bool ShowCoarseRegistrationSettings { get; set; }

        bool MovableMainWindow { get; set; }

        bool AllowReferenceMoveDuringInspection { get; set; }

        System.Drawing.Point MainWindowPosition { get; set; }

        Rect StrobeWindowPosition { get; set; }

        string TeamViewerURL { get; set; }
        bool SendCrashReport { get; set; }
        bool CrashReportQuestionDisabled { get; set; }
        bool HideCameraBufferStatus { get; set; }
        bool AutoSaveOnExit { get; set; }

        bool HideableControlPanel { get; set; }

        void DisableCrashSettingsNotification();
    }
}
