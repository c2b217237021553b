using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace TS_Factory_Settings
{
    public partial class frmLicenseExpiryInformation : System.Windows.Forms.Form
    {

        public frmLicenseExpiryInformation()
        {
            InitializeComponent();

        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.Close();
        }


        public void SetDate(string date)
        {
            try
            {
                dtpExpiryDate.Value = Convert.ToDateTime(date);
            }
            catch
            {

            }

        }

        public string GetDate()
        {
            if (!dtpExpiryDate.Enabled)
                return ("");
            else
                return (dtpExpiryDate.Value.ToShortDateString());
        }

        public void button1_Click(object sender, EventArgs e)
        {
        }

        public void SetCHK(bool status)
        {

            checkBox1.Checked = status;
        }

        private void checkBox1_CheckedChanged_1(object sender, EventArgs e)
        {
            dtpExpiryDate.Enabled = checkBox1.Checked;
        }

        private void button2_Click_1(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
