/*
 * Base dialog form with an OK button and an optional Cancel button at the bottom right; each sets
 * DialogResult and then closes the form, or only hides it when an override of CanClose returns
 * false. The constructor fixes a tool-window frame without control box, centered on its parent.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace TubeControls
{
    public partial class nqForm : Form
    {
        #region Constructur(s)
        public nqForm(): base ()
        {
            InitializeComponent();

            AutoScaleMode = AutoScaleMode.Font;
            ControlBox = false;
            MinimizeBox = false;
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;            
        }
        #endregion

        public void ShowCancelButton()
        {
            btnCancelClose.Visible = true; 
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Buttons are placed once the form is shown, so the final client size is used: OK sits
            // 10 pixels from the right and bottom, Cancel 76 pixels further left. Example: 284 by
            // 262 puts OK at (203, 181) and Cancel at (127, 181).
            btnOkClose.Location = new System.Drawing.Point(this.ClientSize.Width - btnOkClose.Width - 10, this.ClientSize.Height - btnOkClose.Height - 10);
            btnCancelClose.Location = new System.Drawing.Point(this.ClientSize.Width - 76 - btnOkClose.Width - 10, this.ClientSize.Height - btnOkClose.Height - 10);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;

            if (CanClose())
            {
                Close();
            }
            else
            {
                Hide();
            }
        }

        private void btnCancelClose_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;

            if (CanClose())
            {
                Close();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// An override returning false keeps the form alive; it is then hidden and can be shown
        /// again.
        /// </summary>
        protected virtual bool CanClose()
        {
            return true;
        }

    }
}
