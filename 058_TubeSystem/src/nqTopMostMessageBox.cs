/*
 * Shows WinForms messages above other windows, with titles prefixed by the TubeScan version. Show
 * blocks on a MessageBox owned by a small topmost form that is disposed afterwards. ShowAsync
 * returns an open, topmost, non-modal form holding the message, which the caller must close.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TubeSystem
{
    public static class nqTopMostMessageBox
    {
        /// <summary>
        /// Removing WS_SYSMENU from the window style drops the system menu and close button, so the
        /// user cannot close the window from its title bar.
        /// </summary>
        private class LoseForm : Form
        {
            private const int WS_SYSMENU = 0x00080000;
            protected override CreateParams CreateParams {
                get {
                    var cp = base.CreateParams;
                    cp.Style = cp.Style & ~WS_SYSMENU;
                    return cp;
                }
            }
        }
        public static DialogResult Show(string message)
        {
            return Show(message, string.Empty, MessageBoxButtons.OK);
        }
        public static DialogResult Show(string message, string title)
        {
            return Show(message, title, MessageBoxButtons.OK);
        }
        public static DialogResult Show(string message, MessageBoxButtons buttons)
        {
            // Passes a null title, which Show treats like an empty one: the caption is just the
            // version.
            return Show(message, null, buttons);
        }
        public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
        {
            var form = new Form {Size = new Size(1, 1)};
            string titleText = string.IsNullOrWhiteSpace(title) ? string.Format("TubeScan {0}", AuxiliaryFunctions.nqTubeScanVersion.TubeScanVersion) : string.Format("TubeScan {0} - {1}", AuxiliaryFunctions.nqTubeScanVersion.TubeScanVersion, title);
            form.StartPosition = FormStartPosition.Manual;
            Rectangle screenBounds = SystemInformation.VirtualScreen;
            form.Location = new Point(screenBounds.Bottom + 10, screenBounds.Right + 10);
            form.Show();
            form.Focus();
            form.BringToFront();
            // The owner form becomes topmost before the box opens, so the box it owns appears
            // above other windows.
            form.TopMost = true;
            DialogResult eReturnValue = MessageBox.Show(form, message, titleText, buttons);
            // Reached only after the user closes the box, since MessageBox.Show blocks until then.
            form.Dispose();
            return eReturnValue;
        }

        public static Form ShowAsync(string message, string title)
        {
            var form = new LoseForm { Size = new Size(500, 150) };
            string titleText = string.IsNullOrWhiteSpace(title) ? string.Format("TubeScan {0}", AuxiliaryFunctions.nqTubeScanVersion.TubeScanVersion) : string.Format("TubeScan {0} - {1}", AuxiliaryFunctions.nqTubeScanVersion.TubeScanVersion, title);
            Rectangle screenBounds = SystemInformation.VirtualScreen;
            form.StartPosition = FormStartPosition.CenterScreen;
            var label = new Label();
            label.Name = "lbl";
            label.Dock = DockStyle.Fill;
            label.Text = message;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Font = new Font(label.Font.FontFamily, 14);
            label.ForeColor = Color.Black;
            form.Controls.Add(label);
            form.Text = titleText;
            form.Show();
            form.Focus();
            form.BringToFront();
            form.TopMost = true;
            // Processes pending messages so the label is painted before control returns to a
            // caller that may not pump messages.
            Application.DoEvents();
            return form;
        }
    }
}
