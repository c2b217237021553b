/*
 * Shows a fixed-size dialog with a user box and a masked password box. The OK and Cancel buttons
 * set DialogResult, so ShowDialog returns OK or Cancel, and the caller then reads User and
 * Password.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SharePointUpload
{
    /// <summary>
    /// Asks for the SharePoint user and password when the first sign-in fails.
    /// </summary>
    internal class CredentialsDialog : Form
    {
        private readonly TextBox userBox = new TextBox { Location = new Point(90, 12), Width = 180 };
        /// <summary>
        /// UseSystemPasswordChar hides the typed characters behind the system password character.
        /// </summary>
        private readonly TextBox passwordBox = new TextBox { Location = new Point(90, 40), Width = 180, UseSystemPasswordChar = true };

        public CredentialsDialog()
        {
            Text = "SharePoint";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(284, 106);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(114, 72) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(195, 72) };
            // Enter presses OK and Escape presses Cancel, and each closes the form with its
            // DialogResult.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "User", Location = new Point(12, 15), AutoSize = true }, userBox,
                new Label { Text = "Password", Location = new Point(12, 43), AutoSize = true }, passwordBox,
                ok, cancel,
            });
        }

        /// <summary>
        /// Gives the box text at the moment of the call, or an empty string when nothing was typed.
        /// </summary>
        public string User => userBox.Text;

        public string Password => passwordBox.Text;
    }
}
