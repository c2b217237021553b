using System.Drawing;
using System.Windows.Forms;

namespace TubeForms
{
    /// <summary>
    /// A "please wait" window that the user can't close; it closes once <see cref="CanClose"/> is set.
    /// </summary>
    public class FormWait : Form
    {
        public FormWait()
        {
            Text = "Please wait";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(240, 60);
            Controls.Add(new Label { Text = "Please wait...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }

        public bool CanClose { get; set; }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = !CanClose;
            base.OnFormClosing(e);
        }
    }
}
