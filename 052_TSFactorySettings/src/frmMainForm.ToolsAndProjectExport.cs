/*
 * Covers three jobs on the main form: it opens single-instance dialogs for editing license IDs and
 * cleaning folders, it starts external programs and edits checked lists, and it copies almost
 * every field on the form into a TubeScan_Project that can be exported as JSON.
 * Set_TubeScanProject replaces the shared m_TubeScan_Project field with a new instance and fills
 * it section by section. Several of those sections go through Set_TubeScanProject_CheckList and
 * skip names already present. The export button must call Set_TubeScanProject before Export, so
 * the file always reflects the form's current values. A few private helpers pair labels with input
 * controls by their screen positions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using CsvHelper;
using Microsoft.Win32;
using System.Management;
using Newtonsoft.Json;


namespace TS_Factory_Settings
{
    public partial class frmMainForm : System.Windows.Forms.Form
    {
        //Form überschreibt den Löschvorgang der Form zum Bereinigen der Komponentenliste.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit Dispose call (disposing
            // true), not during finalization, and only if designer components were created.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The base class is called in every case so the form's own window resources are
            // released even when components is null.
            base.Dispose(disposing);
        }

        private void button18_Click_1(object sender, EventArgs e)
        {
            // Only one license editor is allowed at a time. If one is already open, it is brought
            // to the front and no second dialog is created.
            if (Application.OpenForms.OfType<frmEditLicenseIds>().Any())
            {
                Application.OpenForms.OfType<frmEditLicenseIds>().First().Focus();
                return;
            }
            frmEditLicenseIds frmLiceseIDs_ = new frmEditLicenseIds();
            // The editor starts from the current text box contents, so editing is incremental
            // rather than starting from an empty list.
            frmLiceseIDs_.LoadLicenseIDs(TB_LicenceIDs.Text);
            frmLiceseIDs_.ShowDialog();

            // DialogResult is treated as a nullable bool here: null means no result was set, true
            // means the user confirmed, and false leaves the text box unchanged.
            if (frmLiceseIDs_.DialogResult != null)
            {
                if ((bool)frmLiceseIDs_.DialogResult)
                {
                    // A null list from GetLicenseIDs is taken to mean the user emptied the list.
                    // The text box is then cleared only after a Yes in the confirmation box.
                    if (frmLiceseIDs_.GetLicenseIDs() != null)
                    {
                        // The box is cleared first and then rebuilt one ID per line, so each ID
                        // ends with a newline, including the last one.
                        TB_LicenceIDs.Clear();
                        foreach (string LicenseID in frmLiceseIDs_.GetLicenseIDs())
                        {
                            TB_LicenceIDs.Text += LicenseID + Environment.NewLine;
                        }
                    }
                    else
                    {
                        if (MessageBox.Show("List of LicenseIDs is clear. Continue?",
                             "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            TB_LicenceIDs.Clear();
                        }
                    }
                }
            }
        }

        public void v_CleanupSystem()
        {
            // This uses the same single-instance guard as the license editor: an already open
            // cleanup window is focused instead of opening a second one.
            if (Application.OpenForms.OfType<frmCleanSystem>().Any())
            {
                    Application.OpenForms.OfType<frmCleanSystem>().First().Focus();
                return;
            }

            frmCleanSystem frmCleanSystem_ = new frmCleanSystem
            ();
            List<string> a_Folders_to_clean = new List<string>();
            // Each configured folder is trimmed before it is handed to the dialog, so entries with
            // stray spaces still name the intended folder.
            foreach (string Folder in TS_Strings.FoldersToCleanup)
            {
                a_Folders_to_clean.Add
                (Folder.Trim());
            }

            // v_OnLoad must receive the folder list before ShowDialog, because the dialog is modal
            // and the list cannot be passed in afterwards.
            frmCleanSystem_.v_OnLoad(a_Folders_to_clean);
            frmCleanSystem_.ShowDialog();
            if (frmCleanSystem_.DialogResult != null)
            {
                if ((bool)frmCleanSystem_.DialogResult)
                {
                    // The checkbox is only ever set here, never cleared. A cancelled or
                    // unconfirmed cleanup leaves its previous state as it was.
                    cbFolderCleaned.Checked = true;
                }
            }
        }

        private void button19_Click(object sender, EventArgs e)
        {
            // This button and any other caller share the same cleanup path, including the
            // single-instance check.
            v_CleanupSystem();
        }
        private void button20_Click(object sender, EventArgs e)
        {
            // Launches the main executable at the path held in TS_Strings.TS_EXE.
            Methods_WinHandle.StartExe(TS_Strings.TS_EXE, false);
        }

        private void button21_Click(object sender, EventArgs e)
        {
            // Launches the calibration tool from its fixed install path.
            Methods_WinHandle.StartExe("C:\\RENLATIXProg\\TubeScan\\TubeCalibration.exe", false);
        }

        private void checkRENLATIXConfigToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Runs the configuration comparison. Any results or messages come from
            // Methods_TubeScan.
            Methods_TubeScan.CompareRENLATIXConfig();
        }

        private void button8_Click_1(object sender, EventArgs e)
        {
        }
        private void button22_Click(object sender, EventArgs e)
        {
            // Removes the selected entries from the list of tested licenses. This changes what
            // Set_TubeScanProject later exports under Licenses_Tested.
            Methods_Controls.RemoveSelectedInCheckedListBox(chkListLicensesTested);
        }

        private void button23_Click(object sender, EventArgs e)
        {
            // Removes the selected entries from the list of tested attachments. This changes what
            // is exported under Attachments_Tested.
            Methods_Controls.RemoveSelectedInCheckedListBox(chkListAttachmentsTested);
        }

        private void GB_AttachmentsEl_Enter(object sender, EventArgs e)
        {

        }

        private void tabAttachments_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Finds a label to the left of Field, on the same band of rows. Only direct members of the
        /// given list are checked, and the first match in list order is returned, or null if none
        /// match.
        /// </summary>
        private Label GetLabelForText(Control Field, List<Control> parrentControls)
        {
            foreach(Control Ctrl in parrentControls)
            {
                if(Ctrl is Label)
                {
                    int min_X = 0;
                    int min_Y = Field.Location.Y;
                    int max_Y = Field.Height +  min_Y;
                    // For example, a field at X 200, Y 40 with height 20 accepts a label whose X
                    // is between 0 and 200 and whose Y is between 40 and 60. Only the label's
                    // top-left corner is tested, not its full size.
                    if (Ctrl.Location.X >= min_X && Ctrl.Location.X <= Field.Location.X && Ctrl.Location.Y >= min_Y && Ctrl.Location.Y <= max_Y)
                    {
                        return (Label)Ctrl;
                    }
                }
               
            }
            return null;
        }

        /// <summary>
        /// Searches every control under the parent, including nested ones, for the first TextBox or
        /// ComboBox positioned like the input that belongs to the label. It returns null when none
        /// qualifies.
        /// </summary>
        private Control GetTextForLabel(Label label, Control parrentControl)
        {
            foreach (Control Ctrl in Methods_WinHandle.AllControlsOnControl(parrentControl))
            {
                if (Ctrl is TextBox || Ctrl is ComboBox)
                {
                    // The horizontal bound is the label's width, not its right edge. The vertical
                    // window starts 3 pixels above the label and is as tall as the candidate
                    // control.
                    int min_X = label.Size.Width;
                    int min_Y = label.Location.Y - 3;
                    int max_Y = Ctrl.Height + min_Y;
                    // For example, with a label at Y 50 and width 80, a TextBox of height 23 at X
                    // 100, Y 55 gives a window of 47 to 70, so it matches.
                    if (Ctrl.Location.X >=  min_X && Ctrl.Location.Y >= min_Y && Ctrl.Location.Y <= max_Y)
                    {
                        return Ctrl;
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Looks for the label whose text, after Methods_Additional.ReplaceInName, equals the enum
        /// value's name regardless of letter case. All nested controls under the parent are
        /// searched.
        /// </summary>
        private Label GetLabelFromEnum(Enum E, Control parrentControl)
        {
            string Label_Name = E.ToString();

            Label Label_Out= new Label();
            foreach (Control Ctrl in Methods_WinHandle.AllControlsOnControl(parrentControl))
            {
                if (Ctrl is Label)
                {
                    string Ctrl_Label_Text = Methods_Additional.ReplaceInName(Ctrl.Text);
                    // Containment combined with equal length amounts to a case-insensitive
                    // equality test. For example, "Cpu" matches the value CPU, but "CPU Type" does
                    // not.
                    if(Ctrl_Label_Text.ToLower().Contains(E.ToString().ToLower()) && Ctrl_Label_Text.Length == E.ToString().Length)
                    {
                        return (Label)Ctrl;
                    }
                }

            }
            // When nothing matches, a new empty Label is returned rather than null, so callers can
            // read its properties without a null check.
            return Label_Out   ;
        }

        /// <summary>
        /// Turns every CheckBox under the parent, at any nesting depth, into a checklist item named
        /// by the checkbox text, with its checked state.
        /// </summary>
        public void Set_TubeScanProject_CheckList(C_CheckList OutCheckList,Control Parrent)
        {
            #region CheckList_HardwareInformation
            foreach (Control Ctrl in Methods_WinHandle.AllControlsOnControl(Parrent))
            {
                if (Ctrl is CheckBox)
                {
                    C_CheckList.Item itm = new C_CheckList.Item();
                    itm.Name = Ctrl.Text;
                    itm.Checked = ((CheckBox)Ctrl).Checked;
                    // Items are matched by name against everything already in the list, including
                    // items added earlier in this same call. Of two checkboxes with the same text,
                    // only the first one reached is kept, and calling this again adds no
                    // duplicates.
                    bool isInList = false;
                    foreach (C_CheckList.Item Itm in OutCheckList.Items)
                    {
                        if(Itm.Name == itm.Name)
                        {
                            isInList = true;
                            break;
                        }
                    }
                    if (!isInList)
                    {
                        OutCheckList.Items.Add(itm);
                    }
                }
            }
            #endregion
        }

        private void Set_TubeScanProject()
        {
            // A new project object is created on every call, so each export reflects only the
            // form's current state and nothing from earlier runs.
            m_TubeScan_Project = new TubeScan_Project();
            m_TubeScan_Project.APO = (TB_APO_Nr.Text);
            m_TubeScan_Project.ASO = (TB_ASO_Nr.Text);
            m_TubeScan_Project.Country = (TB_DestinationCountry.Text);
            m_TubeScan_Project.Customer = tbCustomer.Text;
            m_TubeScan_Project.Order_Number = tbProjectNumber.Text;
            m_TubeScan_Project.Serial_Number = tbTS_SN.Text;
            m_TubeScan_Project.TubeScan_Type = cbTS_Type.Text;
            m_TubeScan_Project.Resolution = cbResolution.Text;
            m_TubeScan_Project.Project_Editor = tbEditor.Text;
            m_TubeScan_Project.Project_PDF_Order = lbStatusFileOrderPDF.Text;

            #region CheckList_HardwareInformation
            // Each section's checklist is filled from the checkboxes inside its own group box or
            // tab. Which checkboxes land in which section therefore depends on where they sit in
            // the form layout.
            Set_TubeScanProject_CheckList(m_TubeScan_Project.Hardware_Information.CheckList, groupChecklistHardwareInformation);
            #endregion

            #region PC_HardwareInformation
            m_TubeScan_Project.Hardware_Information.Additional = tbPC_Additional.Text;
            m_TubeScan_Project.Hardware_Information.Windows_Version = tbWindowsVersion.Text;
            m_TubeScan_Project.Hardware_Information.CPU = tbCPU.Text;
            m_TubeScan_Project.Hardware_Information.BIOS_Version = tbBIOSVersion.Text;
            m_TubeScan_Project.Hardware_Information.Service_Tag = tbPCServiceTag.Text;
            m_TubeScan_Project.Hardware_Information.Computer_Description = tbComputerDescription.Text;
            m_TubeScan_Project.Hardware_Information.Computer_Name = tbComputerName.Text;
            m_TubeScan_Project.Hardware_Information.P_Nr = tbPC_PNR.Text;
            // RAM combines the summary text box and every entry of the detailed RAM combo box,
            // separated by a newline.
            m_TubeScan_Project.Hardware_Information.RAM = tbPCRam.Text + Environment.NewLine + Methods_Additional.ComboBoxItemsToString(CB_RAM_FullInformation);
            m_TubeScan_Project.Hardware_Information.HDD = Methods_Additional.ComboBoxItemsToString(cbHDD);
            m_TubeScan_Project.Hardware_Information.Graphics = Methods_Additional.ComboBoxItemsToString(cbPC_GraphicCard);

            // This loop only fills in the attachment entries that the new project already holds.
            // It adds none of its own, and any type without a case is left as it is.
            foreach (Page_Hardware_Information.HardwareAttachment a in m_TubeScan_Project.Hardware_Information.PC_Hardware_Attachments)
            {
                switch (a.Type)
                {
                    case E_Hardware_Type.UPC:
                        // Colons are removed from the group box captions so the stored names carry
                        // no trailing label punctuation.
                        a.Name = GB_UPS.Text.Replace(":", "");
                        a.Serial_Number = TB_UPSSN.Text;
                        a.Model = TB_UPSModel.Text;
                        a.Nr = TB_UPSUNr.Text;
                        break;
                    case E_Hardware_Type.QLINK_NAS:
                        a.Name = GB_QLINKNAS.Text.Replace(":", "");
                        a.Serial_Number = TB_NASSN.Text;
                        a.Model = TB_NASModel.Text;
                        a.Nr = TB_NASNNr.Text;
                        break;
                    case E_Hardware_Type.USB_Dongle:
                        a.Name = GB_USB_Dongle.Text.Replace(":", "");
                        a.Serial_Number = TB_USB_Dongle_SN.Text;
                        // The dongle has no model or number fields. Its activation checkbox is
                        // stored as the string "True" or "False" in Value.
                        a.Value = CHK_USB_Dongle_Activated.Checked.ToString();
                        break;
                    case E_Hardware_Type.Touch_Monitor:
                        a.Name = GB_TouchMonitor.Text.Replace(":", "");
                        a.Serial_Number = tbTouchSN.Text;
                        a.Model = TB_MonitorTouchMonitorModel.Text;
                        a.Nr = tbTouchTNr.Text;
                        break;
                    case E_Hardware_Type.Main_Monitor:
                        a.Name = GB_Monitor1.Text.Replace(":", "");
                        a.Serial_Number = tbMonitor21SN.Text;
                        a.Model = TB_MonitorMonitor1Model.Text;
                        a.Nr = tbMonitor21ANr.Text;
                        break;
                    case E_Hardware_Type.Second_Monitor:
                        a.Name = GB_Monitor2.Text.Replace(":", "");
                        a.Serial_Number = tbMonitor32SN.Text;
                        a.Model = TB_MonitorMonitor2Model.Text;
                        a.Nr = tbMonitor32ANr.Text;
                        break;
                    default:
                        break;
                }
            }

            #endregion

            #region SOFTWARE_INFORMATION

            Set_TubeScanProject_CheckList(m_TubeScan_Project.Software_Information.CheckList, GB_InstalledSoftware);
            m_TubeScan_Project.Software_Information.TubeScan = tbTSVersion.Text;
            m_TubeScan_Project.Software_Information.NVIDIA = TB_NVIDIA.Text;
            m_TubeScan_Project.Software_Information.IDS = tbIDS.Text;
            m_TubeScan_Project.Software_Information.APC = TB_APCVersion.Text;
            m_TubeScan_Project.Software_Information.VC_Redist = TB_VC_RedistVersion.Text;
            m_TubeScan_Project.Software_Information.Net_Framework = tbFrameworkVersion.Text;
            m_TubeScan_Project.Software_Information.TeamViewer_ID = tbTeamViewerID.Text;
            m_TubeScan_Project.Software_Information.Matrox_Library = tbMatroxLibVersion.Text;

            #endregion

            #region COMMENTS

            // Free-form comments are copied unchanged, including any line breaks.
            m_TubeScan_Project.Comments.Comments = tbComments.Text;       

            #endregion


            #region LICENSES
            m_TubeScan_Project.Licenses.LicenseIDs = TB_LicenceIDs.Text;
            // Every row of the license list view must have at least two columns: the license name
            // in column 0 and its validity text in column 1.
            for(int i=0;i<lvLicenses.Items.Count;i++)
            {
                // Rows whose validity reads exactly "Not licensed" are left out, so only licensed
                // entries are exported.
                if (lvLicenses.Items[i].SubItems[1].Text != "Not licensed")
                {
                    C_License new_License = new C_License();
                    new_License.Name = lvLicenses.Items[i].SubItems[0].Text;
                    new_License.Validity = lvLicenses.Items[i].SubItems[1].Text;
                    // License names are unique in the export: if two rows share a name, the first
                    // row's validity wins.
                    bool isInList = false;
                    foreach(C_License Lic in m_TubeScan_Project.Licenses.Installed_Licenses)
                    {
                        if(Lic.Name == new_License.Name)
                        {
                            isInList = true;
                            break;
                        }
                    }
                    if(!isInList)
                    {
                        m_TubeScan_Project.Licenses.Installed_Licenses.Add(new_License);
                    }

                }
            }

            #endregion


            #region ATTACHMENTS

            // Attachments are stored by their string form, and a value that already appears in the
            // list is skipped, so duplicate list box entries are exported once.
            foreach(Object elAttachment in listAttachmentsEl.Items)
            {
                if(!m_TubeScan_Project.Attachments.Electrical_Attachments.Contains(elAttachment.ToString()))
                {
                    m_TubeScan_Project.Attachments.Electrical_Attachments.Add(elAttachment.ToString());
                }
            }
            foreach (Object mechAttachment in listAttachmentsMech.Items)
            {
                if (!m_TubeScan_Project.Attachments.Mechanical_Attachments.Contains(mechAttachment.ToString()))
                {
                    m_TubeScan_Project.Attachments.Mechanical_Attachments.Add(mechAttachment.ToString());
                }
            }

            #endregion

            #region SYSTEM_VISUAL_CONTROL
            Set_TubeScanProject_CheckList(m_TubeScan_Project.System_Visual_Control.CheckList, groupChecklistVisualControl);
            m_TubeScan_Project.System_Visual_Control.Visual_control_by = tbVisualControlBy.Text;
            #endregion


            #region TEST_DATA
            // The test data checklist is taken from the whole tab rather than a group box, so it
            // picks up every checkbox nested anywhere on that tab.
            Set_TubeScanProject_CheckList(m_TubeScan_Project.Test_Data.CheckList, tabTestData);
            m_TubeScan_Project.Test_Data.Comments = tbTS_Errors.Text;
            m_TubeScan_Project.Test_Data.Trigger_Source = cbSourceTrigger.Text;
            // The test run list view is converted to a DataTable, so its columns and rows are
            // serialized as table data.
            m_TubeScan_Project.Test_Data.Test_Data = Methods_Controls.ConvertListView_To_Datatable(lvTestRun);


            #endregion


            #region FINAL_CHECK
            m_TubeScan_Project.Final_Check.TubeScan_controlled_by = tbInspectionControlledBy.Text;

            foreach(object VC_Test in chkListAttachmentsTested.Items)
            {
                C_CheckList.Item new_Itm = new C_CheckList.Item();
                new_Itm.Name = VC_Test.ToString();
                // An entry counts as checked when its string form is found in CheckedItems.
                // Unchecked entries are still exported, with Checked left at its default.
                if(chkListAttachmentsTested.CheckedItems.Contains(VC_Test.ToString()))
                {
                    new_Itm.Checked = true;
                }
                // Duplicate names are skipped here just as in Set_TubeScanProject_CheckList, so
                // each tested attachment appears once.
                bool isInLIst = false;
                foreach(C_CheckList.Item Item in m_TubeScan_Project.Final_Check.Attachments_Tested.Items)
                {
                    if(new_Itm.Name == Item.Name)
                    {
                        isInLIst = true;
                        break;
                    }
                }
                if(!isInLIst)
                {
                    m_TubeScan_Project.Final_Check.Attachments_Tested.Items.Add(new_Itm);
                }
            }
            // This mirrors the attachment loop above for the tested-licenses list box.
            foreach (object VC_Test in chkListLicensesTested.Items)
            {
                C_CheckList.Item new_Itm = new C_CheckList.Item();
                new_Itm.Name = VC_Test.ToString();
                if (chkListLicensesTested.CheckedItems.Contains(VC_Test.ToString()))
                {
                    new_Itm.Checked = true;
                }
                bool isInLIst = false;
                foreach (C_CheckList.Item Item in m_TubeScan_Project.Final_Check.Licenses_Tested.Items)
                {
                    if (new_Itm.Name == Item.Name)
                    {
                        isInLIst = true;
                        break;
                    }
                }
                if (!isInLIst)
                {
                    m_TubeScan_Project.Final_Check.Licenses_Tested.Items.Add(new_Itm);
                }
            }

            Set_TubeScanProject_CheckList(m_TubeScan_Project.Final_Check.CheckList, groupChecklistFinalCheck);

            #endregion

            #region TUBE_SCAN_CALIBRATION

            Set_TubeScanProject_CheckList(m_TubeScan_Project.TubeScan_Calibration.CheckList, groupChecklistTubeScanCalibration);

            #region CAMERA_SETTINGS
            // Cameras are numbered from 1 up to the count in the combo box, inclusive. A count
            // that cannot be converted to an int makes Convert.ToInt32 throw, which ends the build
            // before anything is exported.
            for (int i = 1; i <= Convert.ToInt32(cbCameraCount.Text); i++)
            {

                C_Camera new_Camera = new C_Camera();
                // Each camera's values come from controls whose names are built from its index.
                // For camera 2, these are names such as TB_FirmwareCam2, tbCamera2SN and
                // tbCamModelCam2.
                new_Camera.Firmware = Methods_WinHandle.GetControlByName("TB_FirmwareCam" + i.ToString(), this).Text;

                new_Camera.Serial_Number = Methods_WinHandle.GetControlByName(string.Format("tbCamera{0}SN", i), this).Text;
                new_Camera.Model = Methods_WinHandle.GetControlByName(string.Format("tbCamModelCam{0}", i), this).Text;
                new_Camera.Lense = Methods_WinHandle.GetControlByName(string.Format("cbLensCam{0}", i), this).Text;
                new_Camera.Extension_ring = Methods_WinHandle.GetControlByName(string.Format("cbExtRingCam{0}", i), this).Text;

                // Padding is recorded for all three scan modes. Gain, timer delay and offset below
                // are recorded only for NORMAL and REFLECTIVE_BRIGHTFIELD, and stripe offset only
                // for NORMAL.
                new_Camera.Padding_Left.Add(Base_Data.ETubeScanMode.NORMAL,Methods_WinHandle.GetControlByName("tbPaddingLeftCam" + i.ToString(), this).Text);
                new_Camera.Padding_Left.Add(Base_Data.ETubeScanMode.REFLECTIVE,Methods_WinHandle.GetControlByName("tbPaddingLeftReflectiveCam" + i.ToString(), this).Text);
                new_Camera.Padding_Left.Add(Base_Data.ETubeScanMode.REFLECTIVE_BRIGHTFIELD, Methods_WinHandle.GetControlByName("tbPaddingLeftReflBrightCam" + i.ToString(), this).Text);


                new_Camera.Padding_Right.Add(Base_Data.ETubeScanMode.NORMAL,Methods_WinHandle.GetControlByName("tbPaddingRightCam" + i.ToString(), this).Text);
                new_Camera.Padding_Right.Add(Base_Data.ETubeScanMode.REFLECTIVE,Methods_WinHandle.GetControlByName("tbPaddingRightReflectiveCam" + i.ToString(), this).Text);
                new_Camera.Padding_Right.Add(Base_Data.ETubeScanMode.REFLECTIVE_BRIGHTFIELD, Methods_WinHandle.GetControlByName("tbPaddingRightReflBrightCam" + i.ToString(), this).Text);

                new_Camera.Analog_Gain.Add(Base_Data.ETubeScanMode.NORMAL,Methods_WinHandle.GetControlByName("tbAnalogGainNormalCam" + i.ToString(), this).Text);
                new_Camera.Analog_Gain.Add(Base_Data.ETubeScanMode.REFLECTIVE_BRIGHTFIELD, Methods_WinHandle.GetControlByName("tbAnalogGainRefBrCam" + i.ToString(), this).Text);

                new_Camera.Digital_Gain.Add(Base_Data.ETubeScanMode.NORMAL,Methods_WinHandle.GetControlByName("tbDigitalGainNormalCam" + i.ToString(), this).Text);
                new_Camera.Digital_Gain.Add(Base_Data.ETubeScanMode.REFLECTIVE_BRIGHTFIELD, Methods_WinHandle.GetControlByName("tbDigitalGainRefBrCam" + i.ToString(), this).Text);

                new_Camera.Timer_Delay.Add(Base_Data.ETubeScanMode.NORMAL,Methods_WinHandle.GetControlByName("tbTimerDelayNormalCam" + i.ToString(), this).Text);
                new_Camera.Timer_Delay.Add(Base_Data.ETubeScanMode.REFLECTIVE_BRIGHTFIELD, Methods_WinHandle.GetControlByName("tbTimerDelayRefBrCam" + i.ToString(), this).Text);

                new_Camera.Offset.Add(Base_Data.ETubeScanMode.NORMAL,Methods_WinHandle.GetControlByName(string.Format("tbOffsetCam{0}Normal", i), this).Text);
                new_Camera.Offset.Add(Base_Data.ETubeScanMode.REFLECTIVE_BRIGHTFIELD, Methods_WinHandle.GetControlByName(string.Format("tbOffsetCam{0}RefBr", i), this).Text);

                new_Camera.Stipe_Offset.Add(Base_Data.ETubeScanMode.NORMAL, Methods_WinHandle.GetControlByName(string.Format("tbStripeOffsetCam{0}", i), this).Text);

                // The camera is added only after all of its values have been read, so a lookup
                // that fails midway adds nothing for that camera.
                m_TubeScan_Project.TubeScan_Calibration.Cameras.Add(new_Camera);
            }
            #endregion
            m_TubeScan_Project.TubeScan_Calibration.Sharpness_controlled_by = TB_SharpnessControlledBy.Text;
            m_TubeScan_Project.TubeScan_Calibration.Controller_Version = TB_ControllerVersion.Text;
            m_TubeScan_Project.TubeScan_Calibration.Controller_Firmware = TB_ControllerFirmware.Text;
            // The camera count text is stored as well, alongside the camera entries that the loop
            // above created from it.
            m_TubeScan_Project.TubeScan_Calibration.Camera_count = cbCameraCount.Text;

            m_TubeScan_Project.TubeScan_Calibration.ISO_Ground = CB_ISO_Ground.Text;
            m_TubeScan_Project.TubeScan_Calibration.ISO_V24 = CB_ISO_V24.Text;

            m_TubeScan_Project.TubeScan_Calibration.Has_Mirror = cbHasMirror.Text;
            m_TubeScan_Project.TubeScan_Calibration.UV_Light = cbHasUVLight.Text;
            m_TubeScan_Project.TubeScan_Calibration.Contour_Light = cbHasContourLight.Text;
            m_TubeScan_Project.TubeScan_Calibration.Back_Light = cbHasBackLight1.Text;
            m_TubeScan_Project.TubeScan_Calibration.AOI_X = tbAOINormalX.Text;
            m_TubeScan_Project.TubeScan_Calibration.AOI_Y = tbAOINormalY.Text;
            m_TubeScan_Project.TubeScan_Calibration.Edge_Tolerant = CB_EdgeTolerant.Text;
            m_TubeScan_Project.TubeScan_Calibration.TubeScan_Width = tbTubeScanWidthMM.Text;
            m_TubeScan_Project.TubeScan_Calibration.SubSampling_Horizontal = tbSubSamplingHorizontal.Text;
            m_TubeScan_Project.TubeScan_Calibration.SubSampling_Vertical = tbSubSamplingVertical.Text;
            m_TubeScan_Project.TubeScan_Calibration.Relais_Count = TB_RelaisCount.Text;
            m_TubeScan_Project.TubeScan_Calibration.Field_of_View = tbFOV.Text;
            m_TubeScan_Project.TubeScan_Calibration.Encoder_Resolution = CB_Encoderresolution.Text;
            // The flash duration for the whole project is taken from camera 1's NORMAL
            // flash-duration box only.
            m_TubeScan_Project.TubeScan_Calibration.Flash_Duration= tbFDNormalCam1.Text;
            // The global stripe offset, encoder offset and compensation factor are each keyed by
            // scan mode, with one entry for every one of the three modes.
            m_TubeScan_Project.TubeScan_Calibration.Global_Stripe_Offset.Add(Base_Data.ETubeScanMode.NORMAL, tbGlobalOffsetNormal.Text);
            m_TubeScan_Project.TubeScan_Calibration.Global_Stripe_Offset.Add(Base_Data.ETubeScanMode.REFLECTIVE, tbGlobalOffsetReflective.Text);
            m_TubeScan_Project.TubeScan_Calibration.Global_Stripe_Offset.Add(Base_Data.ETubeScanMode.REFLECTIVE_BRIGHTFIELD, tbGlobalOffsetRefBr.Text);
            m_TubeScan_Project.TubeScan_Calibration.Encoder_Offset.Add(Base_Data.ETubeScanMode.NORMAL, tbEncoderOffsetNormal.Text);
            m_TubeScan_Project.TubeScan_Calibration.Encoder_Offset.Add(Base_Data.ETubeScanMode.REFLECTIVE, tbEncoderOffsetReflective.Text);
            m_TubeScan_Project.TubeScan_Calibration.Encoder_Offset.Add(Base_Data.ETubeScanMode.REFLECTIVE_BRIGHTFIELD, tbEncoderOffsetReflectiveBright.Text);
            m_TubeScan_Project.TubeScan_Calibration.High_Compensation_Factor.Add(Base_Data.ETubeScanMode.NORMAL, tbCompFactorNormal.Text);
            m_TubeScan_Project.TubeScan_Calibration.High_Compensation_Factor.Add(Base_Data.ETubeScanMode.REFLECTIVE, tbCompFactorReflective.Text);
            m_TubeScan_Project.TubeScan_Calibration.High_Compensation_Factor.Add(Base_Data.ETubeScanMode.REFLECTIVE_BRIGHTFIELD, tbCompFactorReflectiveBright.Text);


            #endregion
        }

        private void button24_Click(object sender, EventArgs e)
        {
            // The project must be rebuilt from the form before exporting. Otherwise Export would
            // write whatever m_TubeScan_Project held from an earlier build, or nothing if none had
            // been built.
            Set_TubeScanProject();
            // Writes the project as JSON into the fixed backup folder. The file name and the write
            // details are decided inside TubeScan_Project.Export.
            m_TubeScan_Project.Export("C:\\RENLATIXBackup", TubeScan_Project.ExportType.json);
            
        }
    }
}
