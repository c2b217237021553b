/*
 * Shows a zoom window over a bitmap, with the registration zone drawn at the position held in the
 * registration zoom tool settings. When the user moves the zone, the window passes the new point
 * to the callback given to the constructor.
 */
using System;
using System.Drawing;
using ImageUI.WpfControls;
using ImageUI.WpfControls.Zooming;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using Size = System.Drawing.Size;
using SystemWindow = System.Windows.Window;

namespace TubeScan.Zooming
{
    internal class RegistrationZoneZoomTool
    {
        private const int ZoomDistanceToRegistrationZoneInImagePixels = 50;

        private readonly ZoomToolWindow registrationZoneZoomWindow = new ZoomToolWindow();
        private readonly IRegistrationZoomToolSettings settings = ServiceExtensions.Settings[SettingsType.RegistrationZoomTool] as IRegistrationZoomToolSettings;

        public RegistrationZoneZoomTool(Action<Point> registrationZonePositionChangedAction)
        {
            registrationZoneZoomWindow.Initialize(settings);
            registrationZoneZoomWindow.RegistrationZonePositionChangedAction = registrationZonePositionChangedAction;
        }

        public void Show(Bitmap image)
        {
            registrationZoneZoomWindow.Visibility = System.Windows.Visibility.Visible;
            registrationZoneZoomWindow.Source = image.ToBitmapSource();
            // The zone is read from the settings on every Show, so the window starts from the
            // currently stored position.
            registrationZoneZoomWindow.UpdateRegistrationZone(settings.RegistrationZoneInImagePixel);
            registrationZoneZoomWindow.InvalidateArrange();
        }
    }
}
