/*
 * Sets up a factory station: it runs a duration test of an external scanner program, writes
 * hardware and stripe camera values entered on the form into shared settings objects, restores
 * form contents from an XML project file, and packs the configuration and program directories into
 * a zip backup. The form takes its settings and services from the service registry when its fields
 * are initialized, and the methods below share them; SaveTubeScanSettings changes them in memory
 * and then saves through the storage service. The test-run button switches between starting and
 * finishing by checking its own caption. frmMainForm_Load has to run before the form is used,
 * because it fills the combo items, hooks the change handlers, clears the inputs and then applies
 * the defaults.
 */
using AuxiliaryFunctions.IO;
using Ionic.Zip;
using Newtonsoft.Json;
using Brilato.Core.InspectionConfig;
using Brilato.Core.SystemSettings;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TubeContracts;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using TubeContracts.Hardware;
using TubeContracts.Inspection;
using TubeContracts.Configuration;
using TubeContracts.Enums.Extensions;

using System.Threading;
using System.Collections;
using System.Xml.Serialization;

using Brilato;
using System.Management;

namespace TS_Factory_Settings
{
    public partial class frmMainForm : Form
    {
        /// <summary>
        /// Builds the designer controls first, so that lvTestRun exists when it is passed to the
        /// live data handler.
        /// </summary>
        public frmMainForm()
        {
            InitializeComponent();
            m_FactoryDataHandler = new TubeScanLiveDataHandler(lvTestRun);
            // Directory.CreateDirectory does nothing when the directory already exists, so opening
            // the form again does no harm; later copies into this directory rely on it existing.
            Directory.CreateDirectory(FactoryBackupDir);
        }

        #region [Private variables]
        private TubeScanLiveDataHandler m_FactoryDataHandler;
        List<Control> NotCompleted = new List<Control>();
        private TS_Cameras CameraInfos = new TS_Cameras();
        private TS_Methods _Methods = new TS_Methods();
        /// <summary>
        /// SetBackColor uses these two colors: light yellow when a loaded control got a non-empty
        /// tooltip comment, transparent otherwise.
        /// </summary>
        private Color ColorHasComment = Color.LightYellow;
        private Color ColorHasNoComment = Color.Transparent;
        private Cursor CursorChange = Cursors.Hand;
        private Cursor CursorNormal = Cursors.Default;

        public TubeScan_Project m_TubeScan_Project = new TubeScan_Project();

        private int[] m_LicenseSort = new int[3];
        /// <summary>
        /// Every registry lookup uses "as", so an entry of another type gives null here, and the
        /// first member access on it throws NullReferenceException.
        /// </summary>
        TubeContracts.IO.IStorageService m_StorageService = JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.Storage] as TubeContracts.IO.IStorageService;
        JalbeNix.ServiceRegistry.ISerialNumberService m_SerialNumberService = JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.SerialNumber] as JalbeNix.ServiceRegistry.ISerialNumberService;
        IFactoryService m_FactoryService = JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.Factory] as TubeContracts.Infrastructure.IFactoryService;
        TubeContracts.Configuration.IStripeCameraSettings m_StripeCameraSettings = JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.StripeCamera] as TubeContracts.Configuration.IStripeCameraSettings;
        TubeContracts.Configuration.IInspectionSettings m_InspectionSettings = JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.Inspection] as TubeContracts.Configuration.IInspectionSettings;
        /// <summary>
        /// The same hardware registry entry is read twice: once as the concrete HardwareSettings,
        /// which SaveTubeScanSettings writes to, and once through the read-only interface.
        /// </summary>
        HardwareSettings m_HardwareSettings = JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.Hardware] as HardwareSettings;
        private readonly TubeContracts.Hardware.IHardwareSettings readonly_HardwareSettings = JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.Hardware] as TubeContracts.Hardware.IHardwareSettings;

        DistortionOffsetSettings m_DistortionOffsetSettings = JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.DistortionOffset] as DistortionOffsetSettings;
        StrobeIlluminationSettings m_StrobeIlluminationSettings = JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.StrobeIllumination] as StrobeIlluminationSettings;
        IStatusMessageService m_StatusMessageService = JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
        private readonly TubeContracts.Hardware.IIlluminationSettings readonly_StrobeIlluminationSettings = JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.StrobeIllumination] as TubeContracts.Hardware.IIlluminationSettings;

        #endregion

        #region [Testrun Handlling]


        /// <summary>
        /// Both phases of the test run share this handler, and the caption of btnGetInformation
        /// holds the state between clicks; the captions set at the end of each branch have to stay
        /// in step with the "Start" check.
        /// </summary>
        private void btnGetTemp_Click(object sender, EventArgs e)
        {
            if (btnGetInformation.Text == "Start")
            {


                // Answering No leaves everything as it is: nothing is started and the caption
                // stays "Start".
                if (MessageBox.Show("Start duration test? TubeScan will be restarted and the existing test results will be overwritten! ", "", MessageBoxButtons.YesNo) == DialogResult.No)
                    return;


                // Blocks the UI thread until the network is reported as connected; each failed
                // check shows a modal message and then waits one second, with no retry limit.
                bool Connected = false;
                while (!Connected)
                {
                    if (Methods_Software.NetworkIsConnected())
                    {
                        System.Threading.Thread.Sleep(1000);
                        Connected = true;
                    }
                    else
                    {
                        Methods_WinHandle.msgBoxExclamation("Check connection to network");
                        System.Threading.Thread.Sleep(1000);
                    }
                }





                // The previous cursor is saved so the finally block puts it back even when
                // launching or waiting throws.
                Cursor _Cache = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    // A program that is already running is told to restart over the factory
                    // command channel; otherwise its executable is started from the program
                    // directory.
                    if (m_FactoryService.Running)
                        m_FactoryService.ExecuteCommand("restart");
                    else
                    {
                        // TubeScan opens its command server only with the /CommandPort:N this tool was given.
                        var commandPort = AuxiliaryFunctions.CommandLineParser.Arguments.Instance[AuxiliaryFunctions.CommandLineParser.TubeScanArguments.CommandPort];
                        // Passes the command port on only when this tool received one; for example
                        // /CommandPort:5000 given to this tool becomes the single argument
                        // "/CommandPort:5000", and without it the program starts with no
                        // arguments.
                        AuxiliaryFunctions.Processes.Run(Path.Combine(AuxiliaryFunctions.IO.Directories.PathProg, "TubeScan", "TubeScan.exe"), commandPort.IsSet ? new[] { "/CommandPort:" + commandPort.Values[0] } : Array.Empty<string>(), false);
                    }

                    // A fixed start-up wait comes before polling Running; after that, each check
                    // that still finds the program not running shows a message and sleeps one more
                    // second.
                    System.Threading.Thread.Sleep(20000); // 20s
                    while (!m_FactoryService.Running)
                    {
                        Methods_WinHandle.msgBoxExclamation("Still waiting for TubeScan. Retrying");
                        System.Threading.Thread.Sleep(1000);
                    }

                    // Log files are cleaned only after the program is confirmed running and before
                    // the live data handler starts, ahead of the log copy that the finish branch
                    // makes.
                    Methods_TubeScan.CleanLogFiles();

                    m_FactoryDataHandler.Start();

                    btnGetInformation.Text = "Finish test run and store logs";
                }
                finally
                {
                    Cursor.Current = _Cache;
                }
            }
            else
            {
                // The handler stops before the prompt, so choosing No still ends data collection
                // and resets the caption, while the program keeps running.
                m_FactoryDataHandler.Stop();

                if (MessageBox.Show("Stop TubeScan and store test run logs?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // The report is written while the program is still up, before it gets the exit
                    // command.
                    SaveReport(TestRunReportFile);

                    m_FactoryService.ExecuteCommand("exit");

                    // Copying the log directory happens only after this loop sees Running go
                    // false.
                    while (m_FactoryService.Running)
                    {
                        Methods_WinHandle.msgBoxExclamation("TubeScan needs to be stopped before creating backup. Retry?");
                        System.Threading.Thread.Sleep(1000);
                    }

                    // The previous test-run log directory is deleted first, so the copy holds only
                    // the current logs.
                    Methods_WinHandle.DeleteDir(TestRunLogDir);
                    CopyDir.Copy(AuxiliaryFunctions.IO.Directories.PathLog, TestRunLogDir,true,true);
                }
                btnGetInformation.Text = "Start";
            }
        }

        #endregion

        #region [Funktions]

        /// <summary>
        /// Asks the live data handler to reload its information only after the user confirms.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Refresh data?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                m_FactoryDataHandler.UpdateTubeScanLiveInfos();
        }

        /// <summary>
        /// Each value is written only when its control passes IsFilled, so an empty field or "-"
        /// keeps the stored value. int.Parse and Convert throw on text that is not a number, which
        /// ends the method before m_StorageService.Save, so values assigned earlier in the call
        /// stay in memory but are not saved by this call.
        /// </summary>
        private void SaveTubeScanSettings()
        {
            #region Stripe Camera

            {
                if (IsFilled(tbAOINormalX))
                    m_StripeCameraSettings.AoiStartOffset = int.Parse(tbAOINormalX.Text.Trim());

                if (IsFilled(tbAOINormalY))
                    m_StripeCameraSettings.AoiExpansionSize = int.Parse(tbAOINormalY.Text.Trim());

                // Each of the three blocks sets SelectedSettingsKey first and then writes its
                // three values, so moving a write past a key assignment changes which mode block
                // it belongs to; the key is left at "NORMAL" when this part finishes.
                ScanModeInspectionSettings.SelectedSettingsKey = "REFLECTIVE";
                if (IsFilled(tbCompFactorReflective))
                    ScanModeInspectionSettings.HeightCompensationFactor = double.Parse(tbCompFactorReflective.Text.Trim());

                if (IsFilled(tbEncoderOffsetReflective))
                    ScanModeInspectionSettings.StripeCamera_EncoderStripeOffset_pulses = int.Parse(tbEncoderOffsetReflective.Text.Trim());

                if (IsFilled(tbGlobalOffsetReflective))
                    ScanModeInspectionSettings.GlobalStripeOffset = int.Parse(tbGlobalOffsetReflective.Text.Trim());


                ScanModeInspectionSettings.SelectedSettingsKey = "REFLECTIVE_BRIGHTFIELD";
                if (IsFilled(tbCompFactorReflectiveBright))
                    ScanModeInspectionSettings.HeightCompensationFactor = double.Parse(tbCompFactorReflectiveBright.Text.Trim());

                if (IsFilled(tbEncoderOffsetReflectiveBright))
                    ScanModeInspectionSettings.StripeCamera_EncoderStripeOffset_pulses = int.Parse(tbEncoderOffsetReflectiveBright.Text.Trim());

                if (IsFilled(tbGlobalOffsetRefBr))
                    ScanModeInspectionSettings.GlobalStripeOffset = int.Parse(tbGlobalOffsetRefBr.Text.Trim());


                ScanModeInspectionSettings.SelectedSettingsKey = "NORMAL";
                if (IsFilled(tbCompFactorNormal))
                    ScanModeInspectionSettings.HeightCompensationFactor = double.Parse(tbCompFactorNormal.Text.Trim());

                if (IsFilled(tbEncoderOffsetNormal))
                    ScanModeInspectionSettings.StripeCamera_EncoderStripeOffset_pulses = int.Parse(tbEncoderOffsetNormal.Text.Trim());

                if (IsFilled(tbGlobalOffsetNormal))
                    ScanModeInspectionSettings.GlobalStripeOffset = int.Parse(tbGlobalOffsetNormal.Text.Trim());
                #endregion               


            }

            #region HardwareSettingsDefault
            // Resolution and encoder resolution go through Methods_Additional.ParseDouble, while
            // the compensation factors above use double.Parse.
            if (IsFilled(cbResolution))
                m_HardwareSettings.StripeCameraResolutionMM = Methods_Additional.ParseDouble(cbResolution.Text.Trim());

            // TubeScan controller version
            if (IsFilled(TB_ControllerVersion))
                m_HardwareSettings.ControllerVersion = TB_ControllerVersion.Text.Trim();

            // TubeScan number cameras
            if (IsFilled(cbCameraCount))
                m_HardwareSettings.ExpectedCameraCount = int.Parse(cbCameraCount.Text.Trim());

            // The whole serial-number list is rewritten only when camera 1 has more than five
            // characters; for example "12345" skips this block and keeps the stored serials.
            if (tbCamera1SN.Text.Trim().Length > 5)
            {
                // The clone is filled and then stored back into m_HardwareSettings; unfilled camera
                // slots get "0000000000". The loop indexes up to ExpectedCameraCount, so a count
                // larger than the cloned array length throws IndexOutOfRangeException.
                var CurrentSerialnumbers = (string[])m_HardwareSettings.CameraSerialNumbers.Clone();
                for (var i = 1; i <= m_HardwareSettings.ExpectedCameraCount; i++)
                {
                    // Controls are found by the names tbCamera1SN, tbCamera2SN and so on; text of
                    // one character or less counts as not filled, and slots past
                    // ExpectedCameraCount keep their cloned values.
                    var _ctrl = Methods_WinHandle.GetControlByName("tbCamera" + i.ToString() + "SN", this);
                    if (_ctrl != null && _ctrl.Text.Trim().Length > 1)
                        CurrentSerialnumbers[i - 1] = _ctrl.Text.Trim();
                    else
                        CurrentSerialnumbers[i - 1] = "0000000000";
                }
                m_HardwareSettings.CameraSerialNumbers = CurrentSerialnumbers;
            }
            // TubeScan SSC board settings
            if (IsFilled(TB_RelaisCount))
                m_HardwareSettings.RelaysCount = Convert.ToInt32(TB_RelaisCount.Text);
            // Convert.ToBoolean accepts only "True" or "False" in any letter case, with
            // surrounding white space; any other combo text throws FormatException.
            if (IsFilled(cbHasContourLight))
                m_HardwareSettings.HasMainBackLight2 = Convert.ToBoolean(cbHasContourLight.Text);
            if (IsFilled(cbHasMirror))
                m_HardwareSettings.HasMirror = Convert.ToBoolean(cbHasMirror.Text);
            if (IsFilled(cbHasUVLight))
                m_HardwareSettings.HasMainUVLight = Convert.ToBoolean(cbHasUVLight.Text);
            if (IsFilled(cbHasBackLight1))
                m_HardwareSettings.HasMainBackLight = Convert.ToBoolean(cbHasBackLight1.Text);
            if (IsFilled(CB_Encoderresolution))
                m_HardwareSettings.EncoderResolution_mm = Methods_Additional.ParseDouble(CB_Encoderresolution.Text);
            if (IsFilled(CB_ISO_Ground))
                m_HardwareSettings.IsoGnd = Convert.ToBoolean(CB_ISO_Ground.Text);
            if (IsFilled(CB_ISO_V24))
                m_HardwareSettings.IsoV24 = Convert.ToBoolean(CB_ISO_V24.Text);
            #endregion

            // Persists everything in a single call after all assignments.
            m_StorageService.Save();
        }

        /// <summary>
        /// Checks whether a control holds a value other than empty or "-"
        /// </summary>
        private bool IsFilled(Control tb)
        {
            // Example: " - " trims to "-" and counts as empty, while "0" counts as filled.
            return !string.IsNullOrWhiteSpace(tb.Text) && tb.Text.Trim() != "-";
        }


        #region [Base Methodes]
        /// <summary>
        /// Creates a Backup of the configuration and program directories as Zip-File
        /// </summary>
        public void CreateProjectBackup()
        {
            // Works in this order: confirm any old backups, clean three directories, copy
            // configuration and program into the factory backup directory, zip it, and only then
            // delete the test-run logs and the report. An exception from
            // CheckOldProjectDirectories, such as a missing share, comes before the try block and
            // leaves the method.
            if (!CheckOldProjectDirectories())
                return;


            // The || chain stops at the first DeleteDir that returns false, so any directories
            // after it are not attempted.
            if (!Methods_WinHandle.DeleteDir(Path.Combine(AuxiliaryFunctions.IO.Directories.PathConfig, "backup")) ||
                !Methods_WinHandle.DeleteDir(Path.Combine(FactoryBackupDir, "RENLATIXConfig")) ||
                !Methods_WinHandle.DeleteDir(Path.Combine(FactoryBackupDir, "RENLATIXProg")))
            {
                Methods_WinHandle.msgBoxExclamation("No Backup created, because not all directories have been cleaned.");
                return;
            }

            Cursor currentCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                CopyDir.Copy(AuxiliaryFunctions.IO.Directories.PathConfig, Path.Combine(FactoryBackupDir, "RENLATIXConfig"), true, true);
                CopyDir.Copy(AuxiliaryFunctions.IO.Directories.PathProg, Path.Combine(FactoryBackupDir, "RENLATIXProg"), true, true);

                Directory.CreateDirectory(BackupDirectory);
                var destFileName = Path.Combine(BackupDirectory, this.VariableFilePartWithType + ".zip");
                using (ZipFile zip = new ZipFile(destFileName))
                {
                    // Every file is placed under a top folder named after
                    // VariableFilePartWithType, which is the prefix the entry filter below
                    // matches.
                    zip.AddDirectory(FactoryBackupDir, this.VariableFilePartWithType);
                    try
                    {
                        // ToArray takes a snapshot of the matching entries so that removing them
                        // does not change the collection being enumerated. Any error while
                        // removing is ignored and the archive is still saved.
                        foreach (ZipEntry entry in zip.Entries.Where(x => x.FileName.StartsWith(this.VariableFilePartWithType + "/RENLATIXProg/TubeScan/")).ToArray())
                            zip.RemoveEntry(entry);
                    }
                    catch
                    {
                    }
                    zip.Save();
                }

                // remove legacy pdf report
                if (File.Exists(Path.Combine(FactoryBackupDir, this.VariableFilePart + ".pdf")))
                    File.Delete(Path.Combine(FactoryBackupDir, this.VariableFilePart + ".pdf"));

                // These deletions happen only after the zip is saved; if an exception is thrown
                // earlier, the catch block runs and the logs and report stay.
                Methods_WinHandle.DeleteDir(TestRunLogDir);
                if (File.Exists(TestRunReportFile))
                    File.Delete(TestRunReportFile);

                Methods_WinHandle.msgBoxSuccesfully($"Successfully created backup {Path.GetFileName(destFileName)} in Directory {Path.GetDirectoryName(destFileName)}");
            }
            catch (Exception ex)
            {
                // The message includes the exception's full ToString text, stack trace included.
                Methods_WinHandle.msgBoxExclamation("Error creating backup: " + ex);
            }
            finally
            {
                Cursor.Current = currentCursor;
            }
        }

        /// <summary>
        /// Returns true when no match is found or when the user confirms going on. It searches the
        /// backup share and all its subdirectories for directories and zip files whose names start
        /// with the serial number; with an empty serial field the pattern becomes "*" and every
        /// directory matches.
        /// </summary>
        private bool CheckOldProjectDirectories()
        {
            var oldProjectDirs = new StringBuilder();
            foreach (var dir in Directory.EnumerateDirectories(BackupShare, tbTS_SN.Text.Trim() + "*", SearchOption.AllDirectories))
            {
                oldProjectDirs.AppendLine(dir);
            }
            foreach (var dir in Directory.EnumerateFiles(BackupShare, tbTS_SN.Text.Trim() + "*.zip", SearchOption.AllDirectories))
            {
                oldProjectDirs.AppendLine(dir);
            }
            // The dialog appears only when at least one match was collected, because the length
            // check short-circuits.
            return oldProjectDirs.Length <= 0 ||
                MessageBox.Show($"Old TubeScan backups found:\n\n{oldProjectDirs}\nDo you want to finalize anyway?", "Old project backups found", MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        /// <summary>
        /// Load XML-TubeScan-Strings and write to ComboBoxes
        /// </summary>
        private void LoadStrings()
        {
            // Resolution
            cbResolution.Items.Clear();
            // The TS_Strings lists must already be loaded from XML, which frmMainForm_Load does
            // before calling this method.
            foreach (string item in TS_Strings.CamResolution)
                cbResolution.Items.Add(item);

            // TS-TYPE
            cbTS_Type.Items.Clear();
            foreach (string item in TS_Strings.TubeScanTypes)
                cbTS_Type.Items.Add(item);
            // Lens / ExtRings - max 3 Cameras
            for (int i = 1; i < 4; i++)
            {
                Control currentControl = Methods_WinHandle.GetControlByName("cbLensCam" + i.ToString(), this);
                ((ComboBox)(currentControl)).Items.Clear();
                foreach (string item in TS_Strings.CamLenses)
                {
                    ((ComboBox)(currentControl)).Items.Add(item);
                }
                currentControl = Methods_WinHandle.GetControlByName("cbExtRingCam" + i.ToString(), this);
                ((ComboBox)(currentControl)).Items.Clear();
                foreach (string item in TS_Strings.ExtensionRings)
                {
                    ((ComboBox)(currentControl)).Items.Add(item);
                }
            }

            // Components
            cbComponentsTested.Items.Clear();
            foreach (string item in TS_Strings.Components)
                cbComponentsTested.Items.Add(item);

            // Licenses
            cbLicensesTested.Items.Clear();
            // Lists the description of every Licenses value, in the order Enum.GetValues gives,
            // which is by underlying value.
            foreach (Licenses license in (Licenses[])Enum.GetValues(typeof(Licenses)))
            {
                cbLicensesTested.Items.Add(license.GetDescription());
            }

        }

        /// <summary>
        /// Mark field, when input is done
        /// </summary>
        private void ControlTextChanged(object sender, EventArgs e)
        {
            // Changes only controls already marked LightPink: entering text or checking the box
            // removes the mark, and clearing puts it back. A control of any other color is never
            // recolored, and exceptions are swallowed.
            try
            {
                if (sender is TextBox)
                {
                    var _tb = sender as TextBox;
                    if (_tb.BackColor == Color.LightPink)
                    {
                        if (_tb.Text != "")
                            _tb.BackColor = System.Drawing.SystemColors.Window;
                        else
                            _tb.BackColor = Color.LightPink;
                    }
                }
                else if (sender is CheckBox)
                {
                    var _tb = sender as CheckBox;
                    if (_tb.BackColor == Color.LightPink)
                    {
                        if (_tb.Checked == true)
                            _tb.BackColor = Color.WhiteSmoke;
                        else
                            _tb.BackColor = Color.LightPink;
                    }
                }
                else if (sender is ComboBox)
                {
                    var _tb = sender as ComboBox;
                    if (_tb.BackColor == Color.LightPink)
                    {
                        if (_tb.Text != "")
                            _tb.BackColor = Color.WhiteSmoke;
                        else
                            _tb.BackColor = Color.LightPink;
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region [Load-/Select Functions]


        /// <summary>
        /// Load Icons
        /// </summary>
        private void LoadIcons()
        {
            // Both button images are rescaled to 24 by 24 pixels.
            this.Icon = Properties.Resources.IconMain;

            btnLoadProject.Image = new Bitmap(Properties.Resources.File_In_Folder_ff0000, new Size(24, 24));
            btnSaveDataToFile.Image = new Bitmap(Properties.Resources.Save_Floppy_Disk_Lines_ff0000, new Size(24, 24));
        }

        #endregion
        #endregion


        #region [Form Specific Methodes]
        /// <summary>
        /// Gives outside code access to the license list view.
        /// </summary>
        public ListView L => lvLicenses;

        /// <summary>
        /// Order matters: the XML strings load before LoadStrings fills the combos, the change
        /// handlers are attached before the inputs are cleared, and SetDefaultValues runs last so
        /// the clearing loop does not wipe the defaults.
        /// </summary>
        private void frmMainForm_Load(object sender, EventArgs e)
        {
            cbCameraCount.Text = "1";
            this.ActiveControl = null;
            // Load Variable Strings from XML
            _Methods.LoadXML_TS_Strings(TS_Strings.XML_Strings);

            // Additional FormLoad Methodes
            LoadIcons();
            SetEvents();
            LoadStrings();
            checkIfConnectedToNetwork();

            // Set Control Methodes
            foreach (var c in Methods_WinHandle.AllControlsOnAForm(this))
            {
                if (c is TextBox)
                {
                    // The handler is attached before the text is cleared, so clearing already
                    // raises TextChanged; this changes nothing unless the box was pink.
                    c.TextChanged += ControlTextChanged;
                    c.Text = "";
                }
                else if (c is ComboBox)
                {
                    // DropDownList combos cannot take free text, so they are skipped and keep
                    // their current selection.
                    if (((ComboBox)c).DropDownStyle != ComboBoxStyle.DropDownList)
                        c.Text = "";

                    ((ComboBox)c).TextChanged += ControlTextChanged;
                }
                else if (c is CheckBox)
                {
                    ((CheckBox)(c)).CheckStateChanged += ControlTextChanged;
                }
            }

            // Enable scrolling on all tab pages
            foreach (var p in tabBody.TabPages)
            {
                ((TabPage)p).AutoScroll = true;
            }

            SetDefaultValues();
        }

        /// <summary>
        /// Index 1 picks the second item of each combo's list, which assumes every list has at
        /// least two items. The relay count is shown from the current hardware settings.
        /// </summary>
        private void SetDefaultValues()
        {
            tabProjectInformation.AutoScroll = true;
            cbHasMirror.SelectedIndex = 1;
            cbHasUVLight.SelectedIndex = 1;
            cbHasBackLight1.SelectedIndex = 1;
            cbHasContourLight.SelectedIndex = 1;
            TB_RelaisCount.Text = m_HardwareSettings.RelaysCount.ToString();
            CB_ISO_Ground.SelectedIndex = 1;
            CB_ISO_V24.SelectedIndex = 1;
        }



        /// <summary>
        /// GetToolTip returns an empty string for a control with no tooltip, which gives the
        /// transparent color; any exception leaves the color as it is.
        /// </summary>
        private void SetBackColor(Control ctrl)
        {
            try
            {
                if (toolTip1.GetToolTip(ctrl) != "")
                    ctrl.BackColor = ColorHasComment;
                else
                    ctrl.BackColor = ColorHasNoComment;
            }
            catch { }

        }

        /// <summary>
        /// Import all data from the Backup File
        /// </summary>
        /// <param name="FileLoc">XML-BackupFile</param>
        private void LoadDataFromXML(string FileLoc)
        {
            // Each child node of the root is handled on its own: a failure adds "1:" plus the node
            // name to notLoaded and moves on to the next node. Clearing XmlResolver stops the
            // document from resolving external resources while it loads.
            string working = "";
            string value = String.Empty;
            List<string> notLoaded = new List<string>();

            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.XmlResolver = null;
            XmlDoc.Load(FileLoc);

            // Read Nodes
            foreach (XmlNode node in XmlDoc.DocumentElement.ChildNodes)
            {
                try
                {
                    Control c;
                    // A node whose name starts with cbLic and has checked="True" adds a row to
                    // lvLicenses, and an empty comment becomes "Never Expires". The if statements
                    // have no braces, so everything from the working assignment onward runs for
                    // every node.
                    if (node.Name.StartsWith("cbLic"))
                        if (node.Attributes["checked"] != null)
                            if (node.Attributes["checked"].Value == "True")  // Import enabled licenses
                            {
                                var comment = node.Attributes["comment"].Value;
                                if (String.IsNullOrWhiteSpace(comment))
                                    comment = "Never Expires";

                                var lvitem = new ListViewItem(node.InnerText.Trim());
                                lvitem.SubItems.Add(new ListViewItem.ListViewSubItem(lvitem, comment));
                                lvLicenses.Items.Add(lvitem);
                            }
                    working = node.Name;
                    value = node.InnerText;

                    // Both node names set the camera count; for example "03" becomes "3". A value
                    // that is not a number is ignored so the rest of the node still loads.
                    if (working == "cbNumberOfCameras" || working == "cbCameraCount")
                    {
                        try
                        {
                            cbCameraCount.Text = Convert.ToInt32(value).ToString();
                            SetCameraCount();
                        }
                        catch
                        { }
                    }
                    // A node applies to a control only when its name equals the control's Name
                    // exactly.
                    c = Methods_WinHandle.GetControlByName(working, this);

                    // Set Control Values
                    if (c != null)
                    {
                        // Every matched control needs a comment attribute; without one, the access
                        // throws and the node goes to notLoaded.
                        var comment = node.Attributes["comment"].Value;
                        if (c is TextBox || c is ComboBox || c is RichTextBox)
                        {
                            // These three combos store multi-line text: each non-empty line
                            // becomes an item and the first line becomes the text, so "A\r\nB"
                            // gives the items A and B with the text A. They get no tooltip here.
                            if (c == cbHDD || c == cbPC_GraphicCard || c == CB_BIOS_Settings)
                            {
                                var values = value.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                                ((ComboBox)(c)).Items.Clear();
                                for (int i = 0; i < (values.Length); i++)
                                {
                                    if (values[i] != "")
                                        ((ComboBox)(c)).Items.Add(values[i]);
                                }
                                ((ComboBox)(c)).Text = values[0];
                            }
                            else if (c == CB_EdgeTolerant)
                            {
                                // The check ignores letter case, so "Edge Enabled" becomes "True";
                                // any other value is copied through unchanged.
                                if (value.ToLower().Contains("enabled"))
                                    ((ComboBox)(c)).Text = "True";
                                else if (value.ToLower().Contains("disabled"))
                                    ((ComboBox)(c)).Text = "False";
                                else
                                    ((ComboBox)(c)).Text = value;
                            }
                            else
                            {
                                c.Text = value;
                                toolTip1.SetToolTip(c, comment);
                            }
                        }
                        else if (c is CheckBox)
                        {
                            // A checkbox takes its state from the checked attribute, not from the
                            // node's inner text.
                            bool tmp = Convert.ToBoolean(node.Attributes["checked"].Value);
                            ((CheckBox)(c)).Checked = tmp;
                            toolTip1.SetToolTip(c, comment);

                        }
                        else if (c is DateTimePicker)
                        {
                            ((DateTimePicker)(c)).Value = Convert.ToDateTime(value);
                            toolTip1.SetToolTip(c, comment);

                        }
                        else if (c is ListView)
                        {
                            ListView L = c as ListView;
                            L.Items.Clear();
                            // Each child node becomes one row. Attributes whose names contain
                            // Subitem followed by digits are sorted by that number: index 0 is the
                            // row text and the rest become subitems. For example Subitem1="b" with
                            // Subitem0="a" gives text "a" and subitem "b", and a repeated index
                            // makes SortedList.Add throw.
                            foreach (var o in node.ChildNodes)
                            {
                                XmlNode node2 = o as XmlNode;

                                // Search each SubItem node.
                                SortedList<int, string> sortedItems = new SortedList<int, string>();
                                void addItemString(int index, string str) { sortedItems.Add(index, str); }

                                foreach (var o2 in node2.Attributes)
                                {
                                    XmlAttribute attr = o2 as XmlAttribute;

                                    Match Subitem = Regex.Match(attr.Name, @"Subitem(\d+)");
                                    if (Subitem.Success)
                                    {
                                        int index = int.Parse(Subitem.Groups[1].Value);
                                        addItemString(index, attr.Value);
                                    }
                                }
                                ListViewItem lvitem = new ListViewItem();

                                // Sort Attributes
                                foreach (int key in sortedItems.Keys)
                                {
                                    // First Subitem is Main Item
                                    if (key == 0)
                                        lvitem.Text = sortedItems.Values[key];

                                    else
                                    {
                                        lvitem.SubItems.Add(sortedItems.Values[key]);
                                    }

                                }
                                L.Items.Add(lvitem);
                            }
                        }
                        else if (c is ListBox && !(c is CheckedListBox))
                        {
                            ListBox L = c as ListBox;
                            L.Items.Clear();
                            foreach (var o in node.ChildNodes)
                            {
                                XmlNode node2 = o as XmlNode;
                                L.Items.Add(node2.InnerText);
                            }
                        }
                        else if (c is CheckedListBox)
                        {
                            CheckedListBox CLB = c as CheckedListBox;
                            CLB.Items.Clear();
                            foreach (var o in node.ChildNodes)
                            {
                                XmlNode node2 = o as XmlNode;
                                // A child is added only through its checked attribute, so a child
                                // without one is skipped.
                                foreach (var o2 in node2.Attributes)
                                {
                                    XmlAttribute attr = o2 as XmlAttribute;
                                    if (attr.Name == "checked")
                                        CLB.Items.Add(node2.InnerText, Convert.ToBoolean(attr.Value));
                                }
                            }
                        }
                        // Called for every matched control; a control that got no tooltip in this
                        // pass keeps whatever tooltip it had before.
                        SetBackColor(c);
                    }
                }
                catch
                {
                    // The "1:" prefix and node name record which node failed, and the loop
                    // continues with the next node.
                    notLoaded.Add("1:" + node.Name);
                }
            }
        }
        #endregion
    }
}
