/*
 * Part of the main factory-settings form: it gathers machine and scanner data into form fields,
 * saves and restores them as an XML project file, and guides the user tab by tab. SaveDataToXML
 * walks every named control and writes one element per control, so a project can later be read
 * back into the controls of the same names. The Computer, BIOS and HelperMethods regions fill
 * fields from helper classes, from settings objects and, while m_FactoryService is running, from
 * its commands. Loading a project clears the fields, reads the XML, then re-applies the camera
 * count. b_LoadTubeScanSettings resets the camera fields, loads the license, fills empty identity
 * fields, then runs the loaders in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;

using System.IO.Compression;
using Brilato.Licensing;

namespace TS_Factory_Settings
{
    public partial class frmMainForm : Form
    {
        #region SaveToXML

        /// <summary>
        /// Serialises the form state to an XML file: a header comment built from selected labels
        /// and their fields, then one root element holding one child per supported named control,
        /// in the order the control list returns them.
        /// </summary>
        private void SaveDataToXML(string FileLoc)
        {
            // The folder is created first so the writer can open a file in a folder that does not
            // exist yet; CreateDirectory does nothing if it already exists.
            string directory = Path.GetDirectoryName(FileLoc);
            Directory.CreateDirectory(directory);

            if (FileLoc == "") return;

            // The list of controls is taken once, so each control found here becomes at most one
            // element in the file (see the CheckedListBox exclusion below).
            List<Control> controls = Methods_WinHandle.AllControlsOnAForm(this);


            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = System.Text.Encoding.UTF8;
            settings.Indent = true;
            // UTF-8 with indentation keeps the file readable by hand; the root and every child
            // element are written between WriteStartDocument and WriteEndDocument below.
            XmlWriter writer = XmlWriter.Create(FileLoc, settings);

            writer.WriteStartDocument();

            // The header pairs each label's caption with the matching field's value, such as the
            // project number, customer and serial number, followed by the current date in the long
            // date format. It is written as one XML comment, so readers of the data ignore it.
            string sep = "\n################################################################################################";
            string comment = sep;
            comment += "\n#" + label1.Text + tbProjectNumber.Text;
            comment += "\n#" + label2.Text + tbCustomer.Text;
            comment += "\n#" + label21.Text + tbTS_SN.Text;
            comment += "\n#" + label4.Text + cbResolution.Text;
            comment += "\n#" + label101.Text + tbEditor.Text;
            comment += "\n#" + label80.Text + this.TB_SharpnessControlledBy.Text;
            comment += "\n#" + label79.Text + tbVisualControlBy.Text;
            comment += "\n#" + label96.Text + tbInspectionControlledBy.Text;
            comment += "\n#Date:" + DateTime.Now.ToLongDateString();
            comment += sep + "\n";

            writer.WriteComment(comment);          

            // The root element name includes the scanner serial number, so the file shows which
            // system it belongs to.
            writer.WriteStartElement("TubeScan_" + tbTS_SN.Text);

            for (int i = 0; i < controls.Count; i++)
            {
                Control currControl = controls.ElementAt(i);
                // Controls without a Name are skipped because the name becomes the element name
                // and is the key for loading the value back.
                if (currControl.Name != "")
                {
                    //Get Comment
                    string commText = toolTip1.GetToolTip(currControl);

                    if (currControl is TextBox)
                    {
                        writer.WriteStartElement(currControl.Name);
                        writer.WriteAttributeString("comment", commText);
                        writer.WriteString(((TextBox)currControl).Text);
                        writer.WriteEndElement();
                    }

                    if (currControl is RichTextBox)
                    {
                        writer.WriteStartElement(currControl.Name);
                        writer.WriteAttributeString("comment", commText);
                        writer.WriteString(((RichTextBox)currControl).Text);
                        writer.WriteEndElement();
                    }

                    if (currControl is CheckBox)
                    {
                        writer.WriteStartElement(currControl.Name);
                        writer.WriteAttributeString("comment", commText);
                        // CheckBox state goes into a "checked" attribute as "True" or "False", and
                        // the element text keeps the caption.
                        writer.WriteAttributeString("checked", ((CheckBox)currControl).Checked.ToString());
                        writer.WriteString(((CheckBox)currControl).Text);
                        writer.WriteEndElement();
                    }

                    // A ListView is written row by row: each row becomes an "item" element with
                    // attributes Subitem0, Subitem1 and so on, one per column. For example, a row
                    // with three cells gives Subitem0, Subitem1 and Subitem2.
                    var lwxLoc = currControl as ListView; //Liste mit Position
                    if (lwxLoc != null)
                    {
                        writer.WriteStartElement(currControl.Name);
                        writer.WriteAttributeString("comment", string.Empty);

                        foreach (var item in lwxLoc.Items)
                        {
                            writer.WriteStartElement("item");
                            writer.WriteAttributeString("comment", string.Empty);
                            var lvwi = item as ListViewItem;
                            for (int ic = 0; ic < lvwi.SubItems.Count; ic++)
                            {
                                writer.WriteAttributeString(
                                 string.Format("Subitem{0}", ic),
                                 (lvwi).SubItems[ic].Text
                                 );
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    if (currControl is ComboBox)
                    {
                        writer.WriteStartElement(currControl.Name);
                        writer.WriteAttributeString("comment", commText);
                        //if currcontrol is graphic card add other graphic cards
                        if (currControl.Name == this.cbPC_GraphicCard.Name || currControl.Name == cbHDD.Name || currControl.Name == CB_BIOS_Settings.Name)
                        {

                            string item = "";
                            string selectedText = ((ComboBox)currControl).Text;
                            // With more than one item the selected text comes first, then each
                            // other item, all ending in a newline. For example, items A, B, C with
                            // B selected give "B\nA\nC\n". With one item or none, only the current
                            // text is written, with no newline.
                            if (((ComboBox)currControl).Items.Count > 1)
                            {
                                item += selectedText + "\n";
                                for (int j = 0; j < ((ComboBox)currControl).Items.Count; j++)
                                {
                                    if (((ComboBox)currControl).Items[j].ToString() != selectedText)
                                    {
                                        item += ((ComboBox)currControl).Items[j].ToString() + "\n";
                                    }
                                }
                            }
                            else
                            {
                                item += selectedText;
                            }
                            writer.WriteString(item);
                        }
                        else
                        {
                            writer.WriteString(((ComboBox)currControl).Text);
                        }
                        writer.WriteEndElement();
                    }
                    else if (currControl is DateTimePicker)
                    {
                        writer.WriteStartElement(currControl.Name);
                        writer.WriteAttributeString("comment", commText);
                        // The picker value is written with DateTime.ToString(), so its format
                        // follows the current culture.
                        writer.WriteString(((DateTimePicker)currControl).Value.ToString());
                        writer.WriteEndElement();
                    }

                    // CheckedListBox derives from ListBox, so it is excluded here; otherwise it
                    // would be written twice, once without its checked states.
                    if (currControl is ListBox && !(currControl is CheckedListBox))
                    {
                        writer.WriteStartElement(currControl.Name);
                        writer.WriteAttributeString("comment", string.Empty);

                        foreach (var item in ((ListBox)currControl).Items)
                        {
                            writer.WriteStartElement("item");
                            writer.WriteAttributeString("comment", string.Empty);
                            writer.WriteString(item.ToString());
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }

                    if (currControl is CheckedListBox)
                    {
                        writer.WriteStartElement(currControl.Name);
                        writer.WriteAttributeString("comment", string.Empty);
                        foreach (var item in ((CheckedListBox)currControl).Items)
                        {
                            writer.WriteStartElement("item");

                            bool isChecked = false;
                            // An item is marked checked when its text appears among CheckedItems;
                            // each item becomes an "item" element with a "checked" attribute.
                            if (((CheckedListBox)currControl).CheckedItems.Contains(item.ToString())) isChecked = true;

                            writer.WriteAttributeString("checked", isChecked.ToString());
                            writer.WriteString(item.ToString());
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                }
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
        }
        #endregion

        #region Computer
        /// <summary>
        /// Fills the remote-support ID field from one of two log files, trying the
        /// TeamViewer15LogFile path before the older one. If neither file exists, the user is
        /// offered to start the program that writes the log.
        /// </summary>
        private void GetTeamViewerID()
        {
            if (!File.Exists(TS_Strings.TeamViewerLogFile) && !File.Exists(TS_Strings.TeamViewer15LogFile))
            {
                if (MessageBox.Show("TeamViewer log file was not found! Start TeamViewer?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    Process.Start(TS_Strings.TeamViewerEXE);
                }
            }
            else
            {
                // Any failure while reading the log leaves "-" in the field instead of an error,
                // so a missing or unreadable ID never stops the form.
                try
                {
                    if (File.Exists(TS_Strings.TeamViewer15LogFile))
                    {
                        tbTeamViewerID.Text = Methods_Software.GetNewTeamViewerID(TS_Strings.TeamViewer15LogFile);
                    }
                    else if (File.Exists(TS_Strings.TeamViewerLogFile))
                    {
                        tbTeamViewerID.Text = Methods_Software.GetTeamViewerId(TS_Strings.TeamViewerLogFile);
                    }
                    else
                    {
                        tbTeamViewerID.Text = "-";
                    }
                }
                catch
                {
                    tbTeamViewerID.Text = "-";
                }
            }

        }

        /// <summary>
        /// Button handler that only refreshes the ID field.
        /// </summary>
        private void button8_Click(object sender, EventArgs e)
        {
            GetTeamViewerID();
        }

        #endregion

        #region Camera
        /// <summary>
        /// Adapts the camera tab to the camera count chosen in cbCameraCount: it shows or hides up
        /// to three camera groups and moves the calibration checklist to the right of the visible
        /// groups. An empty count leaves the layout unchanged.
        /// </summary>
        private void SetCameraCount()
        {
            if (string.IsNullOrWhiteSpace(cbCameraCount.Text)) return;

            int nCameraCount = Convert.ToInt16(cbCameraCount.Text);

            // Counts outside 1 to 4 match no case, so visibility stays as it was; 4 shows the same
            // three groups as 3.
            switch (nCameraCount)
            {
                case 1:
                    this.groupCamera2.Visible = false;
                    this.groupCamera3.Visible = false;
                    break;
                case 2:
                    this.groupCamera1.Visible = true;
                    this.groupCamera2.Visible = true;

                    this.groupCamera3.Visible = false;

                    break;
                case 3:
                    this.groupCamera1.Visible = true;
                    this.groupCamera2.Visible = true;
                    this.groupCamera3.Visible = true;

                    break;
                case 4:
                    this.groupCamera1.Visible = true;
                    this.groupCamera2.Visible = true;
                    this.groupCamera3.Visible = true;


                    break;
            }
            // Enabled and TabStop follow visibility, so the Tab key never lands in a hidden camera
            // group.
            this.groupCamera2.Enabled = groupCamera2.Visible;
            groupCamera2.TabStop = groupCamera2.Enabled;

            this.groupCamera3.Enabled = groupCamera3.Visible;
            groupCamera3.TabStop = groupCamera3.Enabled;

            Point loc = groupChecklistTubeScanCalibration.Location;
            // The checklist moves right by one group width plus a 17-pixel gap per camera. For
            // example, 3 cameras with groups 300 px wide give X = 3 × 317 = 951.
            loc.X = nCameraCount * (groupCamera1.Size.Width + 17);
            groupChecklistTubeScanCalibration.Location = loc;

        }

        /// <summary>
        /// Combo box handler; the same layout step also runs on every tab change and after a
        /// project load.
        /// </summary>
        private void cbNumberOfCameras_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetCameraCount();
        }

        #endregion

        #region BiosSettings

        /// <summary>
        /// Refills the BIOS combo box from _Methods.GetBiosSettings() and selects the entry
        /// containing "Aspm"; if several match, the last one stays selected.
        /// </summary>
        private void GetBiosSettings()
        {
            CB_BIOS_Settings.Items.Clear();

            // i tracks the index of the entry just added; this works because Items was cleared
            // first, so positions start at 0.
            int i = 0;
            foreach (string setting in _Methods.GetBiosSettings())
            {
                CB_BIOS_Settings.Items.Add(setting);
                if (setting.Contains("Aspm"))
                {
                    CB_BIOS_Settings.SelectedIndex = i;
                    // An ASPM entry that also contains "Auto" triggers a warning telling the user
                    // to set it to Disabled.
                    if (setting.Contains("Auto"))
                    {
                        Methods_WinHandle.msgBoxExclamation("ASPM is configured to Auto! Change this parameter to Disabled!");
                    }
                }
                i++;
            }
        }
        /// <summary>
        /// Runs the BIOS configuration tool only when its output file does not exist yet.
        /// Afterwards the checkbox mirrors whether the file exists, whatever path was taken.
        /// </summary>
        private void btnStartDellBiosTool_Click(object sender, EventArgs e)
        {

            if (_Methods.DellBiosFileExists())
            {
                Methods_WinHandle.msgBoxSuccesfully("Dell Bios Configuration was already created!");
            }
            else
            {
                _Methods.Start_DELL_BIOS_TOOL();
                if (_Methods.DellBiosFileExists()) Methods_WinHandle.msgBoxSuccesfully("Dell Bios Configuration was created!");
            }
            cbDellConfigurationCreated.Checked = _Methods.DellBiosFileExists();
        }

        #endregion

        #region ComputerSettings

        /// <summary>
        /// The checkbox takes the result of the date/time change, so a failed change clears it.
        /// </summary>
        private void btnChangeDateTime_Click(object sender, EventArgs e)
        {
            cbDateTimeChanged.Checked = Methods_Software.ChangeDateTime();

        }

        /// <summary>
        /// Renames the computer, then sets the checkbox only when the computer name now equals the
        /// computer description.
        /// </summary>
        private void RenamePC(string PCName)
        {
            Methods_Software.RenamePC(PCName);

            if (_Methods.GetComputerName() == _Methods.GetComputerDescription())
            {
                cbPCRenamed.Checked = true;
            }
            else
            {
                cbPCRenamed.Checked = false;
            }

        }

        /// <summary>
        /// Copies the wanted name to the clipboard and opens the system dialog for the computer
        /// name, so the user can paste it there by hand.
        /// </summary>
        private void btnRenamePC_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(tbComputerName.Text);
            Process.Start(@"C:\WIndows\System32\SystemPropertiesComputerName.exe");
        }

        /// <summary>
        /// Sets the checkbox only when the check succeeds; a failed check leaves the earlier state
        /// as it was.
        /// </summary>
        private void btnSystemInformation_Click(object sender, EventArgs e)
        {
            if (_Methods.GetSystemInformation())
            {
                cbSystemInformationControlled.Checked = true;
            }
        }
        #endregion

        #region TubeScan
        /// <summary>
        /// Looks for the license file named after the scanner serial number, reports its customer,
        /// project and serial number, and mirrors the result in cbFoundLicenseFile.
        /// </summary>
        private void btnCheckLicense_Click(object sender, EventArgs e)
        {
            LoadLicense(@"C:\RENLATIXProg\" + tbTS_SN.Text + "_TubeScanLicense.txt");

            string licFile = (m_CurrentLicense as ILicense).FileName;
            // An empty FileName on the loaded license is treated as "no license found".
            if (licFile == "")
            {
                Methods_WinHandle.msgBoxExclamation("No License file found!");
                cbFoundLicenseFile.Checked = false;
                return;
            }
            string licData = "Customer: " + (m_CurrentLicense as ILicense).Customer +
                "\nProject: " + (m_CurrentLicense as ILicense).Project +
                "\nSN: " + (m_CurrentLicense as ILicense).SystemSN;
            Methods_WinHandle.msgBoxSuccesfully("License found: \n" + licFile + "\n" + licData);
            cbFoundLicenseFile.Checked = true;
        }

        /// <summary>
        /// After confirmation, writes the settings through SaveTubeScanSettings; any exception is
        /// shown only as a failure message.
        /// </summary>
        private void btnSaveToRENLATIXConfig_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Save data to RENLATIXConfig?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                try
                {
                    SaveTubeScanSettings();
                    Methods_WinHandle.msgBoxSuccesfully("Data was saved to RENLATIXConfig!");
                }
                catch
                {
                    Methods_WinHandle.msgBoxExclamation("Data was not saved to RENLATIXConfig!");
                }
            }
        }
        #endregion

        #region Save&Load
        //Save&Load

        private void btnSaveDataToFile_Click(object sender, EventArgs e)
        {
            SaveProject();
        }

        /// <summary>
        /// Asks for a target file and writes the project there. It returns true only when a file
        /// was chosen and written; a cancelled dialog, a serial shorter than 2 characters, or an
        /// exception return false.
        /// </summary>
        private bool SaveProject()
        {
            try
            {
                var saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
                // Both the start folder and the proposed file name come from DefaultProjectFile.
                saveFileDialog1.InitialDirectory = Path.GetDirectoryName(DefaultProjectFile);
                if (tbTS_SN.Text.Length < 2)
                {
                    Methods_WinHandle.msgBoxExclamation("Wrong Serial Number! Project was not saved to file");
                    return false;
                }
                saveFileDialog1.FileName = Path.GetFileName(DefaultProjectFile);
                saveFileDialog1.Filter = "TubeScan Project (*.xml)|*.xml";
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    SaveDataToXML(saveFileDialog1.FileName);
                    Methods_WinHandle.msgBoxSuccesfully("Data was saved to file!");
                    return true;
                }
            }
            catch
            {
                Methods_WinHandle.msgBoxExclamation("Cannot save this project to file!");
            }
            return false;
        }

        /// <summary>
        /// Lets the user pick a project XML, confirms it, and loads it. b_LoadBackup is set while
        /// loading so other code can tell a project load is in progress.
        /// </summary>
        private void btnLoadProject_Click(object sender, EventArgs e)
        {
            b_LoadBackup = true;
            try
            {
                OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(DefaultProjectFile);

                //filter to project sn and/or projectnumber
                if (!string.IsNullOrWhiteSpace(tbTS_SN.Text) && !string.IsNullOrWhiteSpace(tbProjectNumber.Text)) fileDialog.FileName = System.IO.Path.GetFileName(DefaultProjectFile);

                fileDialog.Filter = "TubeScan Project xml (*.xml)|*.xml";
                fileDialog.CheckFileExists = true;
                fileDialog.CheckPathExists = true;
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    if (MessageBox.Show("Load project from this file?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        string fileName = fileDialog.FileName;
                        try
                        {
                            LoadProject(fileName);
                            Methods_WinHandle.msgBoxSuccesfully("Project was loaded from file!");
                        }
                        catch
                        {
                            Methods_WinHandle.msgBoxExclamation("Project was not loaded from file!");
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch
            {
                Methods_WinHandle.msgBoxExclamation("Cannot load project from file!");
            }
            // After a load attempt the remote-support ID and the field check are refreshed by
            // simulating their buttons, so loaded values are checked right away.
            btnGetTeamViewerId.PerformClick();
            btnCheckAllFields.PerformClick();
            b_LoadBackup = false;
        }

        /// <summary>
        /// Order matters: fields are cleared first so values from an earlier project cannot remain,
        /// then the XML is read, then the camera layout is rebuilt from the loaded count.
        /// </summary>
        private void LoadProject(string fileName)
        {
            ClearAllFields();

            LoadDataFromXML(fileName);

            // The index is the count minus one, which relies on the combo box listing the counts
            // as 1, 2, 3, … in order. For example, "2" selects index 1.
            cbCameraCount.SelectedIndex = (Convert.ToInt32(cbCameraCount.Text) - 1);
            SetCameraCount();
        }

        #endregion

        #region HelperMethods
        private void btGetComputerInformation_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Get information about this computer?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                UpdateComputerInformation();
            }
        }
        /// <summary>
        /// Reads RAM, name, description, service tag, model, Windows version, CPU, BIOS, RAM
        /// modules, graphic cards and disks into the computer tab. A given computerName replaces
        /// the queried description.
        /// </summary>
        private void UpdateComputerInformation(string computerName = null)
        {
            // Any exception ends the refresh silently, so fields after the failing step keep their
            // previous values.
            try
            {
                #region computer

                this.tbPCRam.Text = Methods_Hardware.PC_RAM.GetAdvancedRAMInformation();

                this.tbComputerName.Text = _Methods.GetComputerName();
                this.tbComputerDescription.Text = computerName ?? _Methods.GetComputerDescription();

                this.tbPCServiceTag.Text = _Methods.GetServiceTag();

                this.tbPCModel.Text = _Methods.GetComputerModel();
                tbWindowsVersion.Text = Methods_Software.GetWindowsVersion();

                this.tbCPU.Text = _Methods.GetCPU();

                this.tbBIOSVersion.Text = _Methods.GetBIOSVersion();
                cbPC_GraphicCard.Items.Clear();

                foreach (var ram in Methods_Hardware.PC_RAM.GetRamList())
                {
                    CB_RAM_FullInformation.Items.Add(ram);
                }
                CB_RAM_FullInformation.SelectedIndex = 0;

                foreach (var card in _Methods.GetVideoCardNames())
                {
                    cbPC_GraphicCard.Items.Add(card);
                }
                // With more than one card, the second is chosen unless the first card's name
                // contains "GT". For example, cards X and Y where X lacks "GT" select Y.
                if (cbPC_GraphicCard.Items.Count > 1 && !cbPC_GraphicCard.Items[0].ToString().Contains("GT"))
                {
                    cbPC_GraphicCard.SelectedIndex = 1;
                }
                else
                {
                    cbPC_GraphicCard.SelectedIndex = 0;
                }

                cbHDD.Items.Clear();
                foreach (var item in Methods_Hardware.GetInstalledHDD())
                {
                    cbHDD.Items.Add(item);
                }
                cbHDD.SelectedIndex = 0;

                #endregion
            }
            catch
            {
            }

        }

        /// <summary>
        /// Returns the whole days from today to the expiry date, as a string; an expiry date in the
        /// past gives a negative number, and three days ahead gives "3". Only the date parts are
        /// compared, so the time of day does not matter.
        /// </summary>
        private string GetLicenseDaysLeft(string LicenseComment)
        {
            DateTime act = DateTime.Now;
            return ((Convert.ToDateTime(GetLicenseExpiryDate(LicenseComment)).Date - act.Date).Days).ToString().Trim();
        }

        /// <summary>
        /// Splits the license comment at ';', takes the segment containing the expiry-date key,
        /// removes the key and trims the rest. If several segments match, the last one wins; with
        /// no match it returns "".
        /// </summary>
        private string GetLicenseExpiryDate(string LicenseComment)
        {
            string ReturnVal = "";
            string[] stringList = LicenseComment.Split(';');
            for (int i = 0; i < stringList.Length; i++)
            {
                if (stringList[i].Contains(Base_Data.KeyLicenseExpiryDate.ToString()))
                {
                    ReturnVal = stringList[i].Trim();
                    ReturnVal = ReturnVal.Replace(Base_Data.KeyLicenseExpiryDate, "");
                }
            }
            return ReturnVal.Trim(); ;
        }

        /// <summary>
        /// Adds TB_TextEditPaddingToMM to the TextChanged event of every TextBox on the form. Each
        /// call adds another subscription, so it must run only once.
        /// </summary>
        private void SetEvents()
        {

            foreach (Control currControl in Methods_WinHandle.AllControlsOnAForm(this))
            {
                if (currControl is TextBox)
                    ((TextBox)currControl).TextChanged += new System.EventHandler(this.TB_TextEditPaddingToMM);
            }
        }

        private void TextBox_GetSet(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// When moving forward, it checks the checklist of the tab just before the new one. If
        /// fields are missing, it highlights them and lets the user go back.
        /// </summary>
        private void tabBody_SelectedIndexChanged(object sender, EventArgs e)
        {
            int PreviousTab = 0;
            // The tab to check is taken as the one just left of the selected tab, and as tab 0
            // when the first tab is selected. Because of this the forward test below never holds
            // for tab 0.
            PreviousTab = tabBody.SelectedIndex;
            if (tabBody.SelectedIndex != 0)
            {
                PreviousTab = tabBody.SelectedIndex - 1;
            }

            // NotCompleted is emptied before each check, so only controls found missing in this
            // check are highlighted.
            if (NotCompleted != null)
                NotCompleted.Clear();
            // Tab index 4 is exempt from the completeness check.
            if (PreviousTab < tabBody.SelectedIndex && PreviousTab != 4 && !ChecklistOnTabCompleted(tabBody.TabPages[PreviousTab].Name))
            {
                foreach (Control control in this.NotCompleted)
                {
                    control.BackColor = Color.LightPink;

                }
                if (MessageBox.Show("You have not filled all the fields in the tab " + tabBody.TabPages[PreviousTab].Text + "! Do you want to continue anyway?", "", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    // Going back changes SelectedTab, which raises this event again for the
                    // earlier tab.
                    tabBody.SelectedTab = (tabBody.TabPages[PreviousTab]);
                }
            }

            #region Focus
            // Each tab puts focus on its first input control, so typing can start right away.
            switch (tabBody.SelectedIndex)
            {
                case 0:
                    this.btnGetComputerInformation.Focus();
                    break;
                case 1:
                    this.tbTSVersion.Focus();
                    break;
                case 2:
                    this.tbCamera1SN.Focus();
                    break;
                case 3:
                    this.cbPCLabeled.Focus();
                    break;
                case 4:
                    this.tbTS_Errors.Focus();
                    break;
            }
            #endregion

            #region Checklist-Cameras

            // The camera layout is re-applied on every tab change.
            SetCameraCount();

            #endregion
        }

        /// <summary>
        /// Collects the serial numbers from tbCamera1SN up to tbCameraNSN, where N is the chosen
        /// camera count. A count that does not parse gives 0 and an empty list; values of 5
        /// characters or fewer are skipped.
        /// </summary>
        private List<string> AllSerialNumbers()
        {
            List<string> allSerials = new List<string>();
            int CameraCount;
            int.TryParse(this.cbCameraCount.Text, out CameraCount);
            for (int i = 1; i <= CameraCount; i++)
            {
                Control currCam = Methods_WinHandle.GetControlByName("tbCamera" + i.ToString() + "SN", this);
                if (currCam != null && currCam.Text.Length > 5) allSerials.Add(currCam.Text);
            }
            return allSerials;
        }

        /// <summary>
        /// Opens the PDF image viewer for the camera serial numbers. Only one viewer is open at a
        /// time: an existing one is brought forward instead of opening a new one.
        /// </summary>
        private void btnOpenPDFImage_Click(object sender, EventArgs e)
        {
            List<string> allSerials = AllSerialNumbers();
            if (allSerials != null)
            {
                if (Application.OpenForms["frmShowImage"] == null)
                {
                    if (Methods_TubeScan.GetPDF_Images(allSerials).Count > 0)
                    {
                        var frmImage = new frmShowImage();
                        frmImage.GetData(Methods_TubeScan.GetPDF_Images(allSerials));
                        frmImage.Show(this);
                    }
                    else
                    {
                        Methods_WinHandle.msgBoxExclamation("No PDF Images found!");
                    }

                }
                else
                {
                    Application.OpenForms["frmShowImage"].Select();
                }
            }
            else
            {
                Methods_WinHandle.msgBoxExclamation("No Camera SN in this project!");
            }
        }

        /// <summary>
        /// For each scan mode name, reads that mode's settings and fills the compensation, encoder
        /// offset, global offset, stripe offset and left/right padding fields.
        /// </summary>
        private void GetScanModeSettings()
        {

            foreach (var modeType in Enum.GetNames(typeof(Base_Data.ETubeScanMode)))
            {

                // The enum name is used as the dictionary key; a mode with no entry makes the
                // indexer throw, which ReloadTubeScanSettings reports.
                Brilato.Core.InspectionConfig.nqScanModeInspectionSetting settings = ((Dictionary<string, Brilato.Core.InspectionConfig.nqScanModeInspectionSetting>)ScanModeInspectionSettings)[modeType];

                // These hold the name prefix of the padding text boxes for the current mode; the
                // camera number is appended later, giving names such as tbPaddingLeftCam1.
                string LeftControl = "";
                string RightControl = "";
                //Set Values of scan mode specific settings for human readability & check in DB
                if (modeType.ToString() == Base_Data.ETubeScanMode.NORMAL.ToString())
                {
                    this.tbCompFactorNormal.Text = settings.HeightCompensationFactor.ToString();
                    this.tbEncoderOffsetNormal.Text = settings.StripeCamera_EncoderStripeOffset_pulses.ToString();
                    this.tbGlobalOffsetNormal.Text = settings.GlobalStripeOffset.ToString();
                    LeftControl = "tbPaddingLeftCam";
                    RightControl = "tbPaddingRightCam";
                }
                else if (modeType.ToString() == Base_Data.ETubeScanMode.REFLECTIVE.ToString())
                {
                    this.tbCompFactorReflective.Text = settings.HeightCompensationFactor.ToString();
                    this.tbEncoderOffsetReflective.Text = settings.StripeCamera_EncoderStripeOffset_pulses.ToString();
                    this.tbGlobalOffsetReflective.Text = settings.GlobalStripeOffset.ToString();
                    LeftControl = "tbPaddingLeftReflectiveCam";
                    RightControl = "tbPaddingRightReflectiveCam";
                }
                else if (modeType.ToString() == Base_Data.ETubeScanMode.REFLECTIVE_BRIGHTFIELD.ToString())
                {
                    this.tbCompFactorReflectiveBright.Text = settings.HeightCompensationFactor.ToString();
                    this.tbEncoderOffsetReflectiveBright.Text = settings.StripeCamera_EncoderStripeOffset_pulses.ToString();
                    this.tbGlobalOffsetRefBr.Text = settings.GlobalStripeOffset.ToString();
                    LeftControl = "tbPaddingLeftReflBrightCam";
                    RightControl = "tbPaddingRightReflBrightCam";
                }

                // The field names are 1-based (Cam1, Cam2, …), while camera indexes into the
                // settings are 0-based.
                for (int camIndex = 0; camIndex < m_HardwareSettings.ExpectedCameraCount; camIndex++)
                {
                    Methods_WinHandle.GetControlByName(string.Format("tbStripeOffsetCam{0}", camIndex + 1), this).Text = settings.GetStripeOffset(camIndex).ToString();

                    // Without the factory service, padding comes from the stored settings. The
                    // right padding is derived as sensor width minus left padding minus used
                    // stripe pixels.
                    if (!m_FactoryService.Running)
                    {
                        Methods_WinHandle.GetControlByName(string.Format("{0}{1}", LeftControl, camIndex + 1), this).Text = settings.LeftPaddings[camIndex].ToString();
                        int dimWidth = 0;

                        try
                        {
                            // The sensor width comes from the serial number service; if that
                            // fails, it falls back to the pixel width of the camera model derived
                            // from the serial number.
                            dimWidth = m_SerialNumberService.GetSensorDimensions(m_HardwareSettings.CameraSerialNumbers[camIndex]).Width;
                        }
                        catch
                        {
                            dimWidth = new Base_Camera.TubeScanCamera(Base_Camera.GetCameraModelFromSerialNumber(m_HardwareSettings.CameraSerialNumbers[camIndex].ToString())).PixelWidth;
                        }
                        if (dimWidth != 0)
                        {
                            // For example, a 2048-pixel sensor with left padding 100 and 1800 used
                            // pixels gives a right padding of 148.
                            int RightPadding = dimWidth - settings.LeftPaddings[camIndex] - settings.StripeWidthNumberOfUsedPixels[camIndex];

                            Methods_WinHandle.GetControlByName(string.Format("{0}{1}", RightControl, camIndex + 1), this).Text = RightPadding.ToString();
                        }
                    }
                    else
                    {
                        // With the service running, both paddings are queried live with a command
                        // such as "getpadding 0 NORMAL".
                        CameraPadding padding = m_FactoryService.ExecuteCommand<CameraPadding>($"getpadding {camIndex} {modeType}");
                        Methods_WinHandle.GetControlByName(string.Format("{0}{1}", RightControl, camIndex + 1), this).Text = padding.Right.ToString();

                        Methods_WinHandle.GetControlByName(string.Format("{0}{1}", LeftControl, camIndex + 1), this).Text = padding.Left.ToString();
                    }

                }
            }
        }

        /// <summary>
        /// Copies hardware settings into the hardware fields and, if the factory service is
        /// running, also reads the controller firmware.
        /// </summary>
        private void GetHardwareSettings()
        {
            // Commas are replaced with dots so the value always uses a dot as decimal separator,
            // whatever the culture; for example, "0,05" becomes "0.05".
            this.CB_Encoderresolution.Text = m_HardwareSettings.EncoderResolution_mm.ToString().Replace(",", ".");
            this.cbHasBackLight1.Text = m_HardwareSettings.HasMainBackLight.ToString();
            this.cbHasUVLight.Text = m_HardwareSettings.HasMainUVLight.ToString();
            this.cbHasMirror.Text = m_HardwareSettings.HasMirror.ToString();
            this.cbHasContourLight.Text = m_HardwareSettings.HasMainBackLight2.ToString();

            this.CB_ISO_Ground.Text = m_HardwareSettings.IsoGnd.ToString();
            this.CB_ISO_V24.Text = m_HardwareSettings.IsoV24.ToString();
            this.TB_RelaisCount.Text = m_HardwareSettings.RelaysCount.ToString();
            this.TB_ControllerVersion.Text = m_HardwareSettings.ControllerVersion.ToString();


            if (m_FactoryService.Running)
            {
                JalbeNix.Controller.Contracts.ControllerInfos x = m_FactoryService.ExecuteCommand<JalbeNix.Controller.Contracts.ControllerInfos>("controller version");

                // The firmware field shows the reply's Tag on success and the error text
                // otherwise; null becomes "".
                if (string.IsNullOrWhiteSpace(x.Error))
                {
                    this.TB_ControllerFirmware.Text = x.Tag ?? "";
                }
                else
                {
                    this.TB_ControllerFirmware.Text = x.Error ?? "";
                }
            }
        }


        private void GetStripeCameraSettings()
        {
            this.tbAOINormalX.Text = this.m_StripeCameraSettings.AoiStartOffset.ToString();
            this.tbAOINormalY.Text = this.m_StripeCameraSettings.AoiExpansionSize.ToString();


        }
        /// <summary>
        /// The flash duration field shows Ticks × 1000 / 10000, which is Ticks / 10, i.e.
        /// microseconds with integer truncation; for example, 2 ms = 20000 ticks gives 2000.
        /// </summary>
        private void GetOtherSettings()
        {
            tbTubeScanWidthMM.Text = m_DistortionOffsetSettings.TubeScanWidthMM.ToString();
            this.tbSubSamplingVertical.Text = m_InspectionSettings.SubsamplingVertical.ToString();
            this.tbSubSamplingHorizontal.Text = m_InspectionSettings.SubsamplingHorizontal.ToString();
            this.CB_EdgeTolerant.Text = m_InspectionSettings.EdgeTolerantMode.ToString();
            try
            {
                Methods_WinHandle.GetControlByName("tbFDNormalCam1", this).Text = ((((Brilato.Core.InspectionConfig.nqIlluminationSetting)m_StrobeIlluminationSettings).FrontLightFlashDuration.Ticks * 1000) / 10000).ToString();
            }
            catch
            {
                Methods_WinHandle.GetControlByName("tbFDNormalCam1", this).Text = ((readonly_StrobeIlluminationSettings.FrontLightFlashDuration.Ticks * 1000) / 10000).ToString();
            }
        }

        /// <summary>
        /// Runs the four settings loaders in order, each inside its own try block, so one failing
        /// section is reported by a message and the others still load.
        /// </summary>
        private void ReloadTubeScanSettings()
        {
            try
            {
                GetHardwareSettings();
            }
            catch
            {
                Methods_WinHandle.msgBoxExclamation("A problem occurred on GetHardwareSettings");
            }

            try
            {
                GetOtherSettings();
            }
            catch 
            {
                Methods_WinHandle.msgBoxExclamation("A problem occurred on GetOtherSettings");
            }

            try
            {
                GetStripeCameraSettings();
            }
            catch
            {
                Methods_WinHandle.msgBoxExclamation("A problem occurred on GetStripeCameraSettings");
            }

            try
            {
                GetScanModeSettings();
            }
            catch
            {
                Methods_WinHandle.msgBoxExclamation("A problem occurred on GetScanModeSettings");
            }
            

        }

        /// <summary>
        /// Resets the camera group fields, loads the license, fills any empty identity fields from
        /// it, then loads camera, FFC, settings and software data. It returns true on success; an
        /// exception is logged and false is returned.
        /// </summary>
        private bool b_LoadTubeScanSettings()
        {
            try
            {
                // Camera combo boxes are blanked and text boxes set to "-", except lens and ext
                // ring combo boxes and offset and FDRefBrl text boxes, which keep their values.
                for (int cc = 1; cc <= Base_Data.MaxCameraCount; cc++)
                {
                    foreach (var item in Methods_WinHandle.GetControlByName("groupCamera" + cc.ToString(), this).Controls)
                    {
                        if (item is ComboBox && !(item as ComboBox).Name.Contains("cbLensCam") && !(item as ComboBox).Name.Contains("cbExtRingCam"))
                        {
                            ((ComboBox)item).Text = "";
                        }
                        else if (item is TextBox && !((TextBox)item).Name.Contains("tbOffsetCam") && !((TextBox)item).Name.Contains("tbFDRefBrlCam"))
                        {
                            ((TextBox)item).Text = "-";
                        }
                    }
                }
                try
                {
                    LoadLicense(@"C:\RENLATIXProg\" + tbTS_SN.Text + "_TubeScanLicense.txt");
                }
                catch
                {
                    Methods_WinHandle.msgBoxExclamation("Error on loading License! Check SN of System");
                }
                if (m_CurrentLicense != null)
                {
                    // Each identity field is filled only when empty, so values the user has
                    // entered or loaded stay in place.
                    if (string.IsNullOrWhiteSpace(tbTS_SN.Text))
                    {
                        this.tbTS_SN.Text = (m_CurrentLicense as ILicense)?.SystemSN ?? string.Empty;
                    }
                    if (string.IsNullOrWhiteSpace(tbProjectNumber.Text))
                    {
                        this.tbProjectNumber.Text = (m_CurrentLicense as ILicense)?.Project ?? string.Empty;
                    }
                    if (string.IsNullOrWhiteSpace(tbCustomer.Text))
                    {
                        this.tbCustomer.Text = (m_CurrentLicense as ILicense)?.Customer ?? string.Empty;
                    }
                    if (string.IsNullOrWhiteSpace(this.cbResolution.Text))
                    {
                        // The resolution is formatted with four decimals and a dot; for example,
                        // 0.05 gives "0.0500".
                        this.cbResolution.Text = m_HardwareSettings.StripeCameraResolutionMM.ToString("0.0000").Replace(",", ".");
                    }
                }

                LoadDataForCameras();
                LoadFFCData();
                ReloadTubeScanSettings();
                LoadSoftwareInformation();
                // The field check runs last, after every loader has filled its fields.
                btnCheckAllFields.PerformClick();
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error loading settings");
            }
            return false;

        }

        #endregion
    }
}
