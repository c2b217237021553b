/*
 * Window that hosts a ZoomToolControl and forwards settings, image source, zone updates and the
 * position callback to it. It hides itself when keyboard focus moves to something that is not one
 * of its own visual children.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TubeContracts.Configuration;

namespace ImageUI.WpfControls.Zooming {
    /// <summary>
    /// Logik für ZoomToolWindow.xaml
    /// </summary>
    public partial class ZoomToolWindow : Window {
        IRegistrationZoomToolSettings settings;
        public ZoomToolWindow() {
            InitializeComponent();
        }

        public Action<System.Drawing.Point> RegistrationZonePositionChangedAction { get { return zoomToolControl.RegistrationZonePositionChangedAction; } 
            set { zoomToolControl.RegistrationZonePositionChangedAction = value; } 
        }

        public void Initialize(IRegistrationZoomToolSettings settings) {
            this.settings = settings;
            zoomToolControl.Assign(settings);
            // The window is square, with both sides set to settings.WindowSize.
            this.Width = settings.WindowSize;
            this.Height = settings.WindowSize;
        }

        public ImageSource Source { get { return zoomToolControl.displayImage.Source; } set { zoomToolControl.SetSource(value); } }

        public void UpdateRegistrationZone(Rect registrationZone) {
            zoomToolControl.ShowRegistrationZone(registrationZone);
        }

        private void Window_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            // Walks every visual child; if none is the new focus owner, the window hides instead
            // of closing, so it can be shown again.
            foreach (UIElement child in WpfUtils.FindVisualChildren<UIElement>(this)) {
                // wenn das mit dem Fokus draussen einer von uns child ist beibehalten
                if (e.NewFocus == child) {
                    return;
                }
            }
            Hide();
        }
    }
}
