using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Enums;
using TubeContracts.Infrastructure;

namespace JalbeNix.CameraStatus
{
    /// <summary>
    /// Camera status of a program (ServiceType.CameraStatus): the worst error level the camera
    /// service has seen since the last reset, and a window listing the camera errors per camera.
    /// </summary>
    public class CameraStatusService : ICameraStatusService, IService
    {
        private Form m_Window;
        private TextBox m_Text;

        public CameraStatusService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.CameraStatus;

        private static IDeviceLoader CameraService => ServiceExtensions.Services[ServiceType.DeviceLoader] as IDeviceLoader;

        public CameraStatusErrorLevel ErrorLevel => CameraService?.ErrorLevel ?? CameraStatusErrorLevel.NoError;

        /// <summary>
        /// Creates the (hidden) status window once; it is created on the calling thread.
        /// </summary>
        public void InitializeWindow()
        {
            if (m_Window != null)
            {
                return;
            }

            m_Text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, WordWrap = false };
            m_Window = new Form { Text = "Camera status", Size = new Size(500, 400), TopMost = true, ShowInTaskbar = false };
            m_Window.Controls.Add(m_Text);
            // Closing only hides the window, so it can be shown again.
            m_Window.FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    m_Window.Hide();
                }
            };
        }

        /// <summary>
        /// Shows the window with the current errors, or hides it when it is shown.
        /// </summary>
        public void ToggleCameraStatusWindow()
        {
            InitializeWindow();
            if (m_Window.Visible)
            {
                m_Window.Hide();
                return;
            }

            m_Text.Text = CameraService?.GetCameraErrorText() ?? string.Empty;
            m_Window.Show();
        }

        /// <summary>
        /// Sets every error count to zero and the error level back to no error.
        /// </summary>
        public void ResetErrors()
        {
            var cameraService = CameraService;
            if (cameraService == null)
            {
                return;
            }

            foreach (var error in cameraService.AllCameraErrors.Values.SelectMany(e => e))
            {
                error.Count = 0;
            }
            cameraService.ErrorLevel = CameraStatusErrorLevel.NoError;
            if (m_Text != null)
            {
                m_Text.Text = cameraService.GetCameraErrorText();
            }
        }
    }
}
