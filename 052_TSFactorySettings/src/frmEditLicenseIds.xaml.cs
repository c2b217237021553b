/*
 * WPF dialog for editing license IDs as free text. A caller fills the box with LoadLicenseIDs, the
 * user types or appends connected camera serials, and after OK the caller reads a cleaned,
 * de-duplicated list from GetLicenseIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TS_Factory_Settings
{
    /// <summary>
    /// Interaction logic for frmEditLicenseIds.xaml
    /// </summary>
    public partial class frmEditLicenseIds : Window
    {
        public frmEditLicenseIds()
        {
            InitializeComponent();
        }

        public void LoadLicenseIDs(string input)
        {
            this.tbLicenseIDs.Text = input;
        }

        public List<string> GetLicenseIDs()
        {
            // Split the text by comma or new line and remove duplicates
            string[] camerasByComma = this.tbLicenseIDs.Text.Split(new string[] { ",", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            List<string> camerasList = new List<string>();

            foreach (var item in camerasByComma)
            {
                // Length is tested before trimming and uniqueness after it. For example, " ab12"
                // (5 chars) is dropped, while " abc12" (6) is kept as "abc12".
                if (item.Length > 5 && !camerasList.Contains(item.Trim()))
                    camerasList.Add(item.Trim());
            }

            return camerasList;
        }

        private void btnAddConnectedCameras_Click(object sender, RoutedEventArgs e)
        {
            var connectedCameras = TS_Cameras.GetSN_AllMatrixVisionCamerasConnected();

            foreach (var item in connectedCameras)
            {
                // This is a substring test on the whole text, so a serial found inside a longer
                // entry is skipped. Each added serial ends with a newline so that GetLicenseIDs
                // splits it out.
                if (!this.tbLicenseIDs.Text.Contains(item))
                    this.tbLicenseIDs.Text += item.Trim() + Environment.NewLine;

            }

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // For a window shown with ShowDialog, setting DialogResult makes ShowDialog return
            // true.
            DialogResult = true;
            this.Close();
        }
    }
}
