/*
 * Partial form code for a factory-setup window. It fills monitor fields from the connected
 * displays, converts camera padding pixels to millimetres, keeps comment and project-field UI
 * state, and edits, saves and backs up a license. A license is loaded into m_CurrentLicense and
 * shown in lvLicenses as one SingleLicense per Licenses value, kept in each item's Tag. The expiry
 * buttons change those entries, and SaveLicense writes them into m_CurrentLicense and stores it,
 * so LoadLicense or UpdateLicense must run before saving. Project creation copies form values to
 * and from a create-project dialog, fills hardware settings and camera serial slots, then loads
 * the license for the entered serial number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Brilato.Licensing;
using Brilato.Core.SystemSettings;
using mv.impact.acquire;
using TubeContracts.Infrastructure;
using JalbeNix.ServiceRegistry;
using TubeContracts;
using Microsoft.VisualBasic.FileIO;
using TubeContracts.IO;
using Ionic.Zip;
using System.Management;



namespace TS_Factory_Settings
{
    public partial class frmMainForm : Form
    {
        #region private 
        /// <summary>
        /// Sorts the connected monitors into three slots. The first touch monitor fills the touch
        /// fields. The first other monitor fills Monitor1, and every later non-touch monitor
        /// overwrites the Monitor2 fields, so the last one wins. A second touch monitor is treated
        /// as a non-touch one. The article-number boxes are cleared rather than filled.
        /// </summary>
        private void GetMonitorInformation()
        {
            var monitorInformation = TS_Methods.GetAllConnectedMonitors();
            bool touchFound = false;
            int monitorCount = 1;
            foreach (var item in monitorInformation)
            {
                if ((item.IsTouchMonitor) && (!touchFound))
                {
                    TB_MonitorTouchMonitorModel.Text = item.Model;
                    tbTouchSN.Text = item.SerialNumber;
                    tbTouchTNr.Text = "";
                    touchFound = true;
                }
                else
                {
                    // monitorCount is only raised once, so after the first non-touch monitor every
                    // further one takes the else branch.
                    if (monitorCount == 1)
                    {
                        TB_MonitorMonitor1Model.Text = item.Model;
                        tbMonitor21SN.Text = item.SerialNumber;
                        tbMonitor21ANr.Text = "";
                        monitorCount++;
                    }
                    else
                    {
                        TB_MonitorMonitor2Model.Text = item.Model;
                        tbMonitor32SN.Text = item.SerialNumber;
                        tbMonitor32ANr.Text = "";
                    }
                }
            }


        }

        #endregion private

        #region functions

        private void btnGetMonitorInformation_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Get Monitor information?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                GetMonitorInformation();
            }
        }        

        /// <summary>
        /// Lets the user pick extra PC cards from a fixed list of names and writes the choice into
        /// tbPC_Additional, separated by commas.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            List<string> ports = new List<string> { "USB Card", "Ethernet Card i210 (single)", "Ethernet Card i350 (double)", "Ethernet Card (QLINK)" };
            Methods_Controls.SelectItemsFromList(ports, tbPC_Additional, ',', true);
        }
        /// <summary>
        /// Converts the pixel count in a padding box to millimetres by multiplying it by the
        /// resolution in cbResolution. Example: padding "120" and resolution "0.05" give 6.0. Any
        /// parse failure, such as an empty box, is swallowed, and the result is 0.
        /// </summary>
        private double PaddingPixelsToMM(Control PaddingPX)
        {
            double result = 0;
            try
            {
                // The "." is replaced with the configured decimal separator so that double.Parse,
                // which uses the current culture, accepts either way of typing.
                var padding1 = double.Parse(PaddingPX.Text.Replace(".", Base_Data.DecSeparator));
                double resolution = double.Parse(cbResolution.Text.Replace(".", Base_Data.DecSeparator));
                result = padding1 * resolution;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Recomputes all six millimetre boxes at once, left and right for cameras 1 to 3, each
        /// formatted with one decimal place.
        /// </summary>
        private void CalculatePaddings()
        {
            TB_TubeScanPaddingLeftCam1MM.Text = PaddingPixelsToMM(tbPaddingLeftCam1).ToString("0.0");
            TB_TubeScanPaddingLeftCam2MM.Text = PaddingPixelsToMM(tbPaddingLeftCam2).ToString("0.0");
            TB_TubeScanPaddingLeftCam3MM.Text = PaddingPixelsToMM(tbPaddingLeftCam3).ToString("0.0");
            TB_TubeScanPaddingRightCam1MM.Text = PaddingPixelsToMM(tbPaddingRightCam1).ToString("0.0");
            TB_TubeScanPaddingRightCam2MM.Text = PaddingPixelsToMM(tbPaddingRightCam2).ToString("0.0");
            TB_TubeScanPaddingRightCam3MM.Text = PaddingPixelsToMM(tbPaddingRightCam3).ToString("0.0");
        }

        /// <summary>
        /// Shared TextChanged handler. It recalculates only when the sender is one of the pixel
        /// boxes, whose names contain "tbPadding" but not "MM", so writing the millimetre boxes
        /// does not trigger it.
        /// </summary>
        private void TB_TextEditPaddingToMM(object sender, EventArgs e)
        {
            Control? ownerCtrl = sender as Control;
            if (ownerCtrl.Name.Contains("tbPadding") && !ownerCtrl.Name.Contains("MM"))
            {
                CalculatePaddings();
            }

        }

        /// <summary>
        /// Focus is moved to the comments box first so that the undo applies to it and the user
        /// sees the result.
        /// </summary>
        private void lbUndoComments_Click_1(object sender, EventArgs e)
        {
            tbComments.Focus();
            tbComments.Undo();
        }

        private void lbRedoComments_Click(object sender, EventArgs e)
        {
            tbComments.Focus();
            tbComments.Redo();
        }
        /// <summary>
        /// Updates the "length/max" counter and rebuilds the line-number gutter on every edit, one
        /// number per line. Example: three lines of comments produce "1", "2" and "3" on separate
        /// lines.
        /// </summary>
        private void tbComments_TextChanged(object sender, EventArgs e)
        {
            labelStatusComments.Text = tbComments.Text.Length.ToString() + "/" + tbComments.MaxLength.ToString();
            TB_CommentsLine.Text = "";
            for (int i = 0; i < tbComments.Lines.Length; i++)
            {
                TB_CommentsLine.Text += (i + 1).ToString() + Environment.NewLine;
            }

        }



        /// <summary>
        /// The body tab stays disabled while no project number is entered.
        /// </summary>
        private void tbProjectNumber_TextChanged(object sender, EventArgs e)
        {
            tabBody.Enabled = tbProjectNumber.Text.Length > 0;
        }

        #endregion functions

        /// <summary>
        /// The activation checkbox can only be used once the dongle serial has more than three
        /// characters.
        /// </summary>
        private void TB_USB_Dongle_SN_TextChanged(object sender, EventArgs e)
        {
            CHK_USB_Dongle_Activated.Enabled = (TB_USB_Dongle_SN.Text.Length > 3);
        }


        private void groupBox5_Enter(object sender, EventArgs e) { }

        private void ReloadStorageService()
        {
            m_StorageService.Load();
        }
        //#####################################################################
        // - Encoder settings -
        //#####################################################################

        private void btn_ReloadEncoderSettings_Click_1(object sender, EventArgs e)
        {
            // The storage service is reloaded before the camera, tube-scan and FFC data are loaded
            // again.
            if (MessageBox.Show("Reload data from RENLATIXConfig?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                ReloadStorageService();
                LoadDataForCameras();
                ReloadTubeScanSettings();
                LoadFFCData();
                Methods_WinHandle.msgBoxSuccesfully("Settings reloaded");
            }
        }

        private void UpdateTubeScanWidthFromSoftware()
        {
            if (m_FactoryService.Running)
            {
                uint? calibrationNumber = m_FactoryService.ExecuteCommand<uint?>("getcalibnumber");



            }
            else
            {

            }
        }
        #region Licenses

        // The licence being edited, its backup source (zip or folder) when it came from a backup,
        // and whether it was reloaded from there.
        ILicenseCreation m_CurrentLicense;
        string m_LicenseSource;
        /// <summary>
        /// When true, SaveLicense leaves the customer, project and ID metadata as they are and
        /// copies the stored license back to m_LicenseSource.
        /// </summary>
        bool m_ReloadedLicense;

        /// <summary>
        /// Applies the picked date to every selected license entry. The unlimited and disabled
        /// buttons below use DateTime.MaxValue and DateTime.MinValue, the same values UpdateLicense
        /// maps to int.MaxValue and int.MinValue.
        /// </summary>
        void btnChangeExpiryDate_Click(object sender, EventArgs e)
        {
            foreach (var item in SelectedListViewLicenses)
            {
                item.NewExpiryDate = dtpExpiryDate.Value;
            }
        }

        void btnUnlimited_Click(object sender, EventArgs e)
        {
            foreach (var item in SelectedListViewLicenses)
            {
                item.NewExpiryDate = System.DateTime.MaxValue;
            }
        }

        void btnDisabled_Click(object sender, EventArgs e)
        {
            foreach (var item in SelectedListViewLicenses)
            {
                item.NewExpiryDate = DateTime.MinValue;
            }
        }

        /// <summary>
        /// The days box counts days from SingleLicense.BASE_DATE. Example: "30" sets the picker to
        /// BASE_DATE plus 30 days. Text that is not a whole number is replaced with "-".
        /// </summary>
        void tbExpiryDays_TextChanged(object sender, EventArgs e)
        {
            int days;
            if (int.TryParse(tbExpiryDays.Text, out days))
            {
                dtpExpiryDate.Value = SingleLicense.BASE_DATE.AddDays(days);
            }
            else
            {
                tbExpiryDays.Text = "-";
            }
        }

        /// <summary>
        /// Keeps the days box in step with the picker, using the rounded whole-day distance from
        /// BASE_DATE. Together with the handler above, each control updates the other.
        /// </summary>
        void dtpExpiryDate_ValueChanged(object sender, EventArgs e)
        {
            tbExpiryDays.Text = Math.Round(dtpExpiryDate.Value.Date.Subtract(SingleLicense.BASE_DATE).TotalDays).ToString();
        }

        /// <summary>
        /// Opens a file dialog in the program folder. A file name built from the system serial is
        /// suggested only when both the serial and the project number are filled in.
        /// </summary>
        void btnLoadLicenses_Click(object sender, EventArgs e)
        {
            var ofd = new OpenFileDialog();
            ofd.InitialDirectory = @"C:\RENLATIXProg";
            if ((!string.IsNullOrWhiteSpace(tbTS_SN.Text)) && (!string.IsNullOrWhiteSpace(tbProjectNumber.Text)))
            {
                ofd.FileName = tbTS_SN.Text + "_TubeScanLicense.txt";
            }
            ofd.Filter = "License file (*.txt)|*.txt";
            ofd.DefaultExt = "txt";
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                LoadLicense(ofd.FileName);
            }
        }

        void btnSaveLicense_Click(object sender, EventArgs e)
        {
            // Any() short-circuits the check, so no prompt appears when the list holds no license
            // entries.
            if ((AllListViewLicenses.Any()) && (MessageBox.Show("Save License?", this.Text, MessageBoxButtons.YesNo) == DialogResult.Yes))
            {
                SaveLicense(false);
                MessageBox.Show("License was saved!");
            }
        }

        /// <summary>
        /// Lazily yields the SingleLicense stored in each list item's Tag and skips items with a
        /// null Tag. It is re-evaluated on each enumeration, so it always reflects the current
        /// list.
        /// </summary>
        private IEnumerable<SingleLicense> AllListViewLicenses
        {
            get
            {
                foreach (ListViewItem item in lvLicenses.Items)
                {
                    var lic = (SingleLicense?)item.Tag;
                    if (lic != null)
                    {
                        yield return lic;
                    }
                }
            }
        }

        /// <summary>
        /// Same as AllListViewLicenses, but only for the selected rows. The expiry buttons use it.
        /// </summary>
        private IEnumerable<SingleLicense> SelectedListViewLicenses
        {
            get
            {
                foreach (ListViewItem item in lvLicenses.SelectedItems)
                {
                    var lic = (SingleLicense?)item.Tag;
                    if (lic != null)
                    {
                        yield return lic;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the license file with the program's private key and builds one SingleLicense for
        /// each Licenses enum value. It then replaces the list contents and refills the ID box with
        /// one trimmed ID per line. m_CurrentLicense is set here, and SaveLicense writes back into
        /// this same object.
        /// </summary>
        private void LoadLicense(string licenseFile)
        {
            var lic = LicenseFactory.CreateLicense(licenseFile, Program.PrivateKey, null);
            var list = new List<SingleLicense>();
            foreach (Licenses item in Enum.GetValues(typeof(Licenses)))
            {
                SingleLicense single = new SingleLicense(lic, item);

                list.Add(single);
            }
            lvLicenses.Items.Clear();
            lvLicenses.Items.AddRange(
                list.Select(s => s.ListViewItem).ToArray());
            // Sorting on column 2 is set up only the first time, so a sort the user chose later is
            // kept.
            if (lvLicenses.ListViewItemSorter == null)
            {
                UpdateLicenseSorting(2);
            }
            m_CurrentLicense = lic;
            TB_LicenceIDs.Clear();
            foreach (string licensseSN in m_CurrentLicense.LicenseIDs)
            {
                TB_LicenceIDs.Text += licensseSN.ToString().Trim() + Environment.NewLine;
            }
        }

        /// <summary>
        /// Writes each list entry's license and expiry into m_CurrentLicense, tagged "Production"
        /// and with the project number. For a license not reloaded from a backup, it also sets
        /// customer, project, serial, software version and type. Unless told to keep the
        /// camera-based IDs, it rebuilds LicenseIDs from the ID box, split on commas or new lines,
        /// and drops entries of five characters or fewer. The license is then stored.
        /// </summary>
        private void SaveLicense(bool useLicenseIDsFromCameraSerialNumbers)
        {
            foreach (var item in AllListViewLicenses)
            {
                m_CurrentLicense.AddLicense(item.License, item.NewExpiryDate, "Production", tbProjectNumber.Text);
            }
            if (!m_ReloadedLicense)
            {
                m_CurrentLicense.SetCustomer(tbCustomer.Text);
                m_CurrentLicense.SetProject(tbProjectNumber.Text);
                m_CurrentLicense.SetSystemSN(tbTS_SN.Text);
                m_CurrentLicense.SetProductionVersion(Methods_Software.GetTubeScanVersion());
                m_CurrentLicense.SetSystemType(cbTS_Type.Text);
                if (!useLicenseIDsFromCameraSerialNumbers)
                {
                    m_CurrentLicense.LicenseIDs.Clear();
                    foreach (var item in TB_LicenceIDs.Text.Split(new[] { ",", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (item.Length > 5)
                        {
                            m_CurrentLicense.LicenseIDs.Add(item.Trim());
                        }
                    }
                }                
            }

            m_CurrentLicense.Store();
            // Only a license reloaded from a backup source is copied back. A zip source is changed
            // through a copy in the temp folder, while a folder source gets the file directly.
            if (m_ReloadedLicense && !string.IsNullOrWhiteSpace(m_LicenseSource)) //Copy it back to the source we came from..
            {
                using (var progess = new ProgressMessage("Backing up might take a while. Wait until this message closes.",1000))
                {
                    if (m_LicenseSource.ToLowerInvariant().EndsWith(".zip"))
                    {
                        // The archive is opened from the temp folder under the source's file name,
                        // not from m_LicenseSource itself.
                        string tempFilename = Path.Combine(AuxiliaryFunctions.IO.Directories.PathTemp, Path.GetFileName(m_LicenseSource));
                        using (var zip = new ZipFile(tempFilename))
                        {
                            progess.ChangeMessage("Making license backup " + Path.GetFileName(m_CurrentLicense.FileName) + ".bak");
                            // Any older ".bak" entry is removed first so that renaming the current
                            // license entry to ".bak" does not collide with it.
                            var existingEntry = zip.Entries.FirstOrDefault(z => z.FileName.EndsWith(Path.GetFileName(m_CurrentLicense.FileName) + ".bak"));
                            if (existingEntry != null)
                            {
                                zip.RemoveEntry(existingEntry);
                            }
                            var licenseEntry = zip.Entries.FirstOrDefault(z => z.FileName.EndsWith(Path.GetFileName(m_CurrentLicense.FileName)));
                            if (licenseEntry != null)
                            {
                                licenseEntry.FileName = licenseEntry.FileName + ".bak";
                            }
                            progess.ChangeMessage("Adding new license " + Path.GetFileName(m_CurrentLicense.FileName));
                            // The new license goes under "<archive name>\RENLATIXProg" inside the
                            // archive.
                            zip.AddFile(m_CurrentLicense.FileName, Path.Combine(Path.GetFileNameWithoutExtension(m_LicenseSource), @"RENLATIXProg"));
                            progess.ChangeMessage("Zipping " + tempFilename);
                            // Saving writes the changed archive to the temp path. The source is
                            // only replaced after this succeeds.
                            zip.Save();
                        }
                        // File.Move throws when the target exists, so a previous ".bak" is deleted
                        // before the source is rotated to ".bak".
                        if (File.Exists(m_LicenseSource + ".bak"))
                        {
                            File.Delete(m_LicenseSource + ".bak");
                        }
                        progess.ChangeMessage("Keeping backup " + m_LicenseSource + ".bak");
                        File.Move(m_LicenseSource, m_LicenseSource + ".bak");
                        progess.ChangeMessage("Copying " + Path.GetFileName(tempFilename) + " from " + Path.GetDirectoryName(tempFilename) + " to " + Path.GetDirectoryName(m_LicenseSource));
                        // With UIOption.AllDialogs the copy shows the Windows progress dialog and
                        // any error dialogs.
                        FileSystem.CopyFile(tempFilename, m_LicenseSource, UIOption.AllDialogs);
                        progess.ChangeMessage("Successfully done.");

                    }
                    else if (Directory.Exists(m_LicenseSource))
                    {
                        // Folder source: the license sits in its RENLATIXProg subfolder. An
                        // existing copy is rotated to ".bak" the same way before being
                        // overwritten.
                        string licenseBackupFilename = Path.Combine(m_LicenseSource, "RENLATIXProg", Path.GetFileName(m_CurrentLicense.FileName));
                        if (File.Exists(licenseBackupFilename))
                        {
                            if (File.Exists(licenseBackupFilename + ".bak"))
                            {
                                File.Delete(licenseBackupFilename + ".bak");
                            }
                            File.Move(licenseBackupFilename, licenseBackupFilename + ".bak");
                        }
                        progess.ChangeMessage("Copy  " + m_CurrentLicense.FileName + " to " + licenseBackupFilename);
                        // Overwrite is allowed. The previous copy was already moved to ".bak"
                        // above.
                        File.Copy(m_CurrentLicense.FileName, licenseBackupFilename, true);
                        progess.ChangeMessage("Successfully done.");
                    }
                    else
                    {
                        progess.ChangeMessage("Found nothing todo.");
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new license for the current serial from the old license service. It adds every
        /// camera serial number as a license ID and fills the list with one entry per Licenses
        /// value. ServicePanel defaults to unlimited. Each date in newLicenses overrides the
        /// default and is removed from the dictionary, so the caller's dictionary is changed. Keys
        /// left over afterwards are appended as extra entries. It finishes with SaveLicense(true),
        /// which keeps the camera-based IDs.
        /// </summary>
        private void UpdateLicense(Dictionary<Licenses, DateTime> newLicenses, ILicenseService oldLic)
        {
            //Load a new license 
            m_CurrentLicense = LicenseFactory.CreateLicense(@"C:\RENLATIXProg\" + tbTS_SN.Text + "_TubeScanLicense.txt", Program.PrivateKey, oldLic);
            foreach (var camSN in m_SerialNumberService.CameraSerialNumbers)
            {
                m_CurrentLicense.LicenseIDs.Add(camSN);
            }
            var result = new List<SingleLicense>();
            foreach (Licenses item in Enum.GetValues(typeof(Licenses)))
            {
                SingleLicense single = new SingleLicense(m_CurrentLicense, item);
                if (item == Licenses.ServicePanel)
                {
                    single.NewExpiry = int.MaxValue;
                }
                if (newLicenses.ContainsKey(item))
                {
                    var targetDate = newLicenses[item];
                    // Dates at or below DateTime.MinValue map to int.MinValue and dates at or
                    // above DateTime.MaxValue map to int.MaxValue. Other dates become whole days
                    // from today. Example: a date 10 days ahead gives 10 + 0.5, which the int cast
                    // turns into 10.
                    if (targetDate <= DateTime.MinValue.Date)
                    {
                        single.NewExpiry = int.MinValue;
                    }
                    else if (targetDate >= DateTime.MaxValue.Date)
                    {
                        single.NewExpiry = int.MaxValue;
                    }
                    else
                    {
                        single.NewExpiry = (int)(targetDate.Date.Subtract(System.DateTime.Now.Date).TotalDays + 0.5);
                    }
                    newLicenses.Remove(item);
                }
                result.Add(single);
            }
            // Handles the same mapping for keys that were not matched while walking the enum
            // values.
            foreach (var item in newLicenses)
            {
                var newItem = new SingleLicense(m_CurrentLicense, item.Key);
                if (item.Value <= DateTime.MinValue.Date)
                {
                    newItem.NewExpiry = int.MinValue;
                }
                else if (item.Value >= DateTime.MaxValue.Date)
                {
                    newItem.NewExpiry = int.MaxValue;
                }
                else
                {
                    newItem.NewExpiry = (int)(item.Value.Date.Subtract(System.DateTime.Now.Date).TotalDays + 0.5);
                }
                result.Add(newItem);
            }
            lvLicenses.Items.Clear();
            lvLicenses.Items.AddRange(
                result.Select(s => s.ListViewItem).ToArray());
            if (lvLicenses.ListViewItemSorter == null)
            {
                UpdateLicenseSorting(2);
            }
            SaveLicense(true);
        }

        // There is a	lvLicenses_ColumnClick event
        private void lvLicenses_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            UpdateLicenseSorting(e.Column);

        }

        /// <summary>
        /// m_LicenseSort holds 0 or 1 for each column. The current value sets the direction of this
        /// sort, and it is then flipped so that the next click on the same column reverses the
        /// order.
        /// </summary>
        private void UpdateLicenseSorting(int col)
        {
            // Set the ListViewItemSorter property to a new ListViewItemComparer object.
            lvLicenses.ListViewItemSorter = new LicenseComparer(col, m_LicenseSort[col]);
            // Change the sort order for the next time.
            m_LicenseSort[col] = (m_LicenseSort[col] + 1) % 2;


        }


        #endregion Licenses

        private void button11_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Clear data?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                lvTestRun.Clear();
            }
        }

        private void button12_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Returns the sensor width in pixels for camera slot camNr. Without the factory service,
        /// it asks the serial number service for the sensor dimensions of the stored serial, and
        /// any exception leaves 0. With the service running, it sends the "getpadding" command. If
        /// the result is still 0, it falls back to the first connected camera found, whatever camNr
        /// is, and a failure there also leaves 0.
        /// </summary>
        private int GetCameraPixelWidth(int camNr)
        {
            var padding = 0;
            if (!m_FactoryService.Running)
            {
                try
                {
                    padding = m_SerialNumberService.GetSensorDimensions(m_HardwareSettings.CameraSerialNumbers[camNr]).Width;
                }
                catch { }
            }
            else
            {
                var command = m_FactoryService.ExecuteCommand<CameraPadding>($"getpadding {camNr} NORMAL");
                padding = command.SensorWidth;
            }
            if (padding == 0)
            {
                //TubeScanCamera
                try
                {
                    // First() throws when no camera is connected, and the catch below turns that
                    // into a result of 0.
                    var tsCam = new Base_Camera.TubeScanCamera(Base_Camera.GetCameraModelFromSerialNumber(TS_Cameras.GetSN_AllMatrixVisionCamerasConnected().First()));
                    if (tsCam != null)
                    {
                        padding = tsCam.PixelWidth;
                    }
                }
                catch { }
            }
            return padding;
        }
        /// <summary>
        /// Done after FrmMainForm was opened and we created a new project.
        /// </summary>
        private void v_AfterCreatingProject()
        {
            Methods_Software.SyncDateTime(false);
            // The PC is renamed to PCName, or to the current computer name when PCName is empty.
            // The license for the entered serial is loaded, and storage is saved last.
            if (string.IsNullOrEmpty(PCName))
            {
                RenamePC(_Methods.GetComputerName());
            }
            else
            {
                RenamePC(PCName);
            }
            UpdateComputerInformation(PCName);
            LoadSoftwareInformation();           
            LoadLicense($@"C:\RENLATIXProg\{tbTS_SN.Text}_TubeScanLicense.txt");
            ReloadTubeScanSettings();
            m_StorageService.Save();
        }

        /// <summary>
        /// Copies the form's project values into the create-project dialog. The country suffix is
        /// stripped from the customer text with or without a space. Example: "Name, Land" with
        /// country "Land" becomes "Name". Convert.ToBoolean throws if a flag combo does not hold
        /// "True" or "False".
        /// </summary>
        void FillFormCreateProject(frmCreateProject dlg)
        {
            dlg.SerialNumber = tbTS_SN.Text.Trim();
            dlg.Project = tbProjectNumber.Text.Trim();
            dlg.ASO = TB_ASO_Nr.Text;
            dlg.APO = TB_APO_Nr.Text;
            dlg.Country = TB_DestinationCountry.Text;
            dlg.Customer = tbCustomer.Text.Trim().Replace(", " + dlg.Country, "");
            dlg.Customer = dlg.Customer.Replace("," + dlg.Country, "");
            dlg.HasBackLight1 = Convert.ToBoolean(cbHasBackLight1.Text);
            dlg.HasMirror = Convert.ToBoolean(cbHasMirror.Text);
            dlg.HasContourLight = Convert.ToBoolean(cbHasContourLight.Text);
            dlg.HasUVLight = Convert.ToBoolean(cbHasUVLight.Text);
            dlg.RelaisCount = TB_RelaisCount.Text;
            dlg.ControllerVersion = TB_ControllerVersion.Text;
            dlg.ISO_V24 = Convert.ToBoolean(CB_ISO_V24.Text);
            dlg.ISO_Ground = Convert.ToBoolean(CB_ISO_Ground.Text);
            // The encoder resolution is chosen from the type text, "DSXL" first and then "EV". It
            // is also written back into the form's combo, not just into the dialog.
            if (cbTS_Type.Text.Contains("DSXL"))
            {
                CB_Encoderresolution.Text = "0.8";
            }
            else if (cbTS_Type.Text.Contains("EV"))
            {
                CB_Encoderresolution.Text = "0.1111";
            }
            else
            {
                CB_Encoderresolution.Text = "0.05555";
            }
            dlg.EncoderResolution = CB_Encoderresolution.Text;
        }

        /// <summary>
        /// Copies the dialog's results into the form, then builds the hardware settings from the
        /// form controls, so the values pass through their text form. The tube-scan width is only
        /// taken when it is positive.
        /// </summary>
        private void GetDataFromFormCreateProject(frmCreateProject dlg)
        {
            tbTS_SN.Text = dlg.SerialNumber;
            tbCustomer.Text = dlg.Customer;
            tbProjectNumber.Text = dlg.Project;
            m_HardwareSettings.StripeCameraResolutionMM = Methods_Additional.ParseDouble(dlg.Resolution);
            cbResolution.Text = dlg.Resolution;
            cbTS_Type.Text = dlg.TSType;
            cbHasMirror.Text = dlg.HasMirror.ToString();
            cbHasBackLight1.Text = dlg.HasBackLight1.ToString();
            cbHasContourLight.Text = dlg.HasContourLight.ToString();
            cbHasUVLight.Text = dlg.HasUVLight.ToString();
            CB_Encoderresolution.Text = dlg.EncoderResolution;
            TB_ASO_Nr.Text = dlg.ASO;
            TB_APO_Nr.Text = dlg.APO;
            TB_DestinationCountry.Text = dlg.Country;
            lbStatusFileOrderPDF.Text = Path.GetFileName(dlg.FilePDF);
            TB_RelaisCount.Text = dlg.RelaisCount;
            TB_ControllerVersion.Text = dlg.ControllerVersion;
            CB_ISO_Ground.Text = dlg.ISO_Ground.ToString();
            CB_ISO_V24.Text = dlg.ISO_V24.ToString();

            if (Convert.ToInt32(dlg.TubeScanWidth) > 0)
            {
                m_DistortionOffsetSettings.TubeScanWidthMM =  Convert.ToInt32(dlg.TubeScanWidth);
            }

            m_HardwareSettings.HasMirror = Convert.ToBoolean(cbHasMirror.Text);
            m_HardwareSettings.HasMainBackLight = Convert.ToBoolean(cbHasBackLight1.Text);
            m_HardwareSettings.HasMainBackLight2 = Convert.ToBoolean(cbHasContourLight.Text);
            m_HardwareSettings.HasMainUVLight = Convert.ToBoolean(cbHasUVLight.Text);
            m_HardwareSettings.EncoderResolution_mm = Methods_Additional.ParseDouble(CB_Encoderresolution.Text);
            m_HardwareSettings.RelaysCount = Convert.ToInt32(TB_RelaisCount.Text);
            m_HardwareSettings.MasterIndex = Convert.ToInt32(dlg.MasterCamera);
            m_HardwareSettings.ControllerVersion = TB_ControllerVersion.Text;
            m_HardwareSettings.IsoGnd = Convert.ToBoolean(CB_ISO_Ground.Text);
            m_HardwareSettings.IsoV24 = Convert.ToBoolean(CB_ISO_V24.Text);

            // Keeps sixteen serial slots. The dialog's lines are sorted in descending order and
            // each is inserted at the front while the last slot is dropped, so the serials end up
            // in ascending order at the start. Example: "B", "A", "C" give "A", "B", "C" followed
            // by thirteen untouched slots. With more than sixteen lines, the highest-sorting ones
            // fall off the end.
            var camList = new List<string>((Enumerable.Repeat("0000000000", 16)));
            var sortedArray = from entry in dlg.CameraList.Split(new[] { Environment.NewLine }, StringSplitOptions.None)
                       orderby entry descending
                       select entry;
            foreach (var item in sortedArray)
            {
                camList.RemoveAt(camList.Count - 1);
                camList.Insert(0, item);
            }
            m_HardwareSettings.CameraSerialNumbers = camList.ToArray();
            // The serial number service answers the numbers just stored, unused slots left out.
            m_HardwareSettings.ExpectedCameraCount = m_SerialNumberService.CameraSerialNumbers.Length;
            // Runs only when the BIOS tool starts. The list stops at the first setting containing
            // "Aspm=Disabled", so later settings are not added to the combo, and finding it ticks
            // the configuration checkbox.
            if (_Methods.Start_DELL_BIOS_TOOL())
            {
                GetBiosSettings();
                cbDellConfigurationCreated.Checked = false;
                var biosSettings = _Methods.GetBiosSettings();
                foreach (var item in biosSettings)
                {
                    CB_BIOS_Settings.Items.Add(item);
                    if (item.Contains("Aspm=Disabled"))
                    {
                        cbDellConfigurationCreated.Checked = true;
                        break;
                    }
                }
            }
            // The license is loaded last, from the path built from the serial number just taken
            // from the dialog.
            LoadLicense(@"C:\RENLATIXProg\" + tbTS_SN.Text + "_TubeScanLicense.txt");
        }



    }
}
