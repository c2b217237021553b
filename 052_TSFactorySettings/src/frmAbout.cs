/*
 * Small fixed-size dialog that shows the tool name and the executing assembly's version, and
 * closes on Ok or Enter.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TS_Factory_Settings
{
    /// <summary>
    /// Name and version of the factory tool.
    /// </summary>
    internal class frmAbout : Form
    {
        public frmAbout()
        {
            Name = "frmAbout";
            Text = "About";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(280, 90);
            // The "\n" splits the label into two lines, and the version is read at runtime from
            // the executing assembly, so it follows the build's assembly version.
            Controls.Add(new Label
            {
                AutoSize = true,
                Location = new Point(12, 12),
                Text = "TS Factory Settings" + "\nVersion " + Assembly.GetExecutingAssembly().GetName().Version
            });
            var btnOk = new Button { Text = "Ok", Location = new Point(193, 58), Size = new Size(75, 23) };
            btnOk.Click += (s, e) => Close();
            Controls.Add(btnOk);
            // Enter also triggers btnOk, which closes the dialog.
            AcceptButton = btnOk;
        }
    }
}
