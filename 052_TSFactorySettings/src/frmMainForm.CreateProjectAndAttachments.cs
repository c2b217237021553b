/*
 * Drives the factory setup of a scanner system from the main form: an order PDF in the production
 * share is read, its items are mapped to attachments, licenses and a system type, and these
 * prefill a project dialog whose result is copied back into the form. After confirmation, the
 * order PDF is archived, the license and license-dependent settings are updated, the serial number
 * counter is advanced and the project is saved as XML. Serial numbers come from a shared counter
 * file read and written under a file lock. A backup of an existing system can be located by serial
 * number, copied or unzipped into the temp folder and loaded. The rest are handlers that keep the
 * attachment, license and camera controls in step with these data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using AuxiliaryFunctions;
using NLog;
using Brilato.Core;
using Brilato.Licensing;
using Brilato.Core.InspectionConfig;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums.Extensions;
using AuxiliaryFunctions.IO;

namespace TS_Factory_Settings
{
    public partial class frmMainForm : Form
    {
        // Order PDFs arrive in ORDER_FOLDER of the production share and are moved to
        // ORDER_BACKUP_FOLDER once a project was created; LAST_SN_FILE in the configuration folder
        // holds the last serial number given.
        private const string ORDER_FOLDER = "Auftraege";
        private const string ORDER_BACKUP_FOLDER = "Auftraege_Backup";
        private const string LAST_SN_FILE = "LastSerialNumber.txt";

        /// <summary>
        /// Runs the whole project creation flow. The steps are ordered: order data first, then the
        /// license, then the serial number, then the dialog. Nothing outside the form is changed
        /// until the dialog returns OK; cancel returns before any file, license or setting is
        /// touched.
        /// </summary>
        private void btnCreateProject_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Create new TubeScan Project?", "", MessageBoxButtons.YesNo) == DialogResult.No)
            {
                return;
            }
            
            IEnumerable<string> c_po;
            string FileLocationPDF;
            string path;
            // Order_Data scans the order folder. It returns the order's item list, the project
            // number (FileLocationPDF) and the full path of the PDF it used; path is later moved
            // into the backup folder.
            c_po = PDF_Order.Order_Data(Path.Combine(ProductionShare, ORDER_FOLDER), out FileLocationPDF, out path);

            if (!string.IsNullOrWhiteSpace(FileLocationPDF))
            {
                tbProjectNumber.Text = FileLocationPDF;
            }
            TB_APO_Nr.Text = PDF_Order.s_APO_Nr;
            TB_ASO_Nr.Text = PDF_Order.s_ASO_Nr;
            TB_DestinationCountry.Text = PDF_Order.s_Country;

            // The greedy ".*-" takes everything up to the last hyphen, so the customer is the text
            // after it: "4711-Customer X" gives "Customer X". A name without a hyphen leaves
            // tbCustomer unchanged.
            var m = System.Text.RegularExpressions.Regex.Match(Path.GetFileNameWithoutExtension(path), ".*-(.+?)$");
            if (m.Success)
            {
                tbCustomer.Text = m.Groups[1].Value.Trim();
            }

            //load license part from csv file
            CSVArticle.ReadArticles(CSV_Licenses);

            Dictionary<Licenses, DateTime> l_po_licenses = CSVArticle.GetLicenses(c_po);

            // A valid license already on this machine overrides the customer taken from the file
            // name. It also sets the serial number and type, so a re-created project keeps the
            // identity already licensed.
            ILicenseService vendor_license = LicenseFactory.LoadLicense(m_SerialNumberService.CameraSerialNumbers, null);
            if (vendor_license.License.IsValid)
            {
                tbCustomer.Text = vendor_license.License.Customer;
                tbTS_SN.Text = vendor_license.License.SystemSN;
                cbTS_Type.Text = vendor_license.License.SystemType;
            }

            // Only when neither the form nor the license gave a serial number is the next one from
            // the shared counter proposed; it is not saved here.
            if (tbTS_SN.Text.Trim() == string.Empty)
            {
                tbTS_SN.Text = GetNextSerialNumber();
            }

            frmCreateProject frmCreateProject = new frmCreateProject();

            FillFormCreateProject(frmCreateProject);

            frmCreateProject.FilePDF = Path.GetFileNameWithoutExtension(PDF_Order.s_FileLocationPDF);
            // An empty type box lets the type be derived from the order items and the system type
            // table; otherwise the form's type wins over the order.
            if (cbTS_Type.Text.Trim() == "")
            {
                frmCreateProject.TSType = PDF_Order.GetSystemTypeFromPDF(c_po, CSV_SystemTypes);
            }
            else
            {
                frmCreateProject.TSType = cbTS_Type.Text.Trim();
            }

            // LoadAttachments fills both d_AllAttachmentsInOrder (the order's attachments) and
            // l_fullAttachmentsList (the catalog), which the two loops below read.
            PDF_Order.LoadAttachments(c_po, CSV_Attachments);

            // Only the order lists are cleared here; the catalog combo boxes below are only
            // appended to, with duplicates skipped.
            listAttachmentsEl.Items.Clear();
            listAttachmentsMech.Items.Clear();
            foreach (Attachment a in PDF_Order.d_AllAttachmentsInOrder)
            {
                if (a.Type == AttachmentType.Electronic)
                {
                    frmCreateProject.l_Electronic_Attachments.Add(a.Name);
                    listAttachmentsEl.Items.Add(a.Name);
                }
                else if (a.Type == AttachmentType.Mechanical)
                {
                    frmCreateProject.l_Mechanical_Attachments.Add(a.Name);
                    listAttachmentsMech.Items.Add(a.Name);
                }

                // Each attachment's Info sets the matching option in the dialog. A PCC attachment
                // sets both ISO flags, and MLD_10 sets the relay count to 10.
                if (a.Info == AttachmentInfo.PCC)
                {
                    frmCreateProject.ISO_Ground = true;
                    frmCreateProject.ISO_V24 = true;
                }
                else if (a.Info == AttachmentInfo.CL)
                {
                    frmCreateProject.HasContourLight = true;
                }
                else if (a.Info == AttachmentInfo.BL)
                {
                    frmCreateProject.HasBackLight1 = true;
                }
                else if (a.Info == AttachmentInfo.UV)
                {
                    frmCreateProject.HasUVLight = true;
                }
                else if (a.Info == AttachmentInfo.MLD_10)
                {
                    frmCreateProject.RelaisCount = "10";
                }

                //check wich stuff should be enabled
                if (a.Info == AttachmentInfo.UPS)
                {
                    SetGroupBoxItems(GB_UPS, true);                        
                }
                else if (!PDF_Order.d_AllAttachmentsInOrder.Any(x => x.Info == AttachmentInfo.UPS))
                {
                    SetGroupBoxItems(GB_UPS, false);
                }
                if (a.Info == AttachmentInfo.UD)
                {
                    SetGroupBoxItems(GB_USB_Dongle, true);
                }
                else if (!PDF_Order.d_AllAttachmentsInOrder.Any(x => x.Info == AttachmentInfo.UD))
                {
                    SetGroupBoxItems(GB_USB_Dongle, false);
                }
                if (a.Info == AttachmentInfo.NAS)
                {
                    SetGroupBoxItems(GB_QLINKNAS, true);
                }
                else if (!PDF_Order.d_AllAttachmentsInOrder.Any(x => x.Info == AttachmentInfo.NAS))
                {
                    SetGroupBoxItems(GB_QLINKNAS, false);
                }
            }
            foreach (Attachment a in PDF_Order.l_fullAttachmentsList)
            {
                if (a.Type == AttachmentType.Electronic)
                {
                    if (!cbAttachementsListEl.Items.Contains(a.Name))
                    {
                        cbAttachementsListEl.Items.Add(a.Name);
                    }
                }
                else if (a.Type == AttachmentType.Mechanical)
                {
                    if (!cbAttachementsListMech.Items.Contains(a.Name))
                    {
                        cbAttachementsListMech.Items.Add(a.Name);
                    }
                }
            }

            // NotLicensed is always the first license entry, followed by one entry per license
            // found in the order.
            frmCreateProject.l_Licenses.Add(Licenses.NotLicensed.ToString());
            foreach (KeyValuePair<Licenses, DateTime> pair in l_po_licenses)
            {
                frmCreateProject.l_Licenses.Add(pair.Key.ToString());
            }

            // FillData runs after the attachment and license lists are filled; the width and
            // resolution are set on the dialog only after it.
            frmCreateProject.FillData();

            // A width of -1 from ReadTypeWidth (no table or no matching type) leaves the dialog's
            // width unchanged.
            int width = ReadTypeWidth(frmCreateProject.TSType);
            if (width > 0)
            {
                frmCreateProject.TubeScanWidth = width.ToString();
            }

            // A valid license means the hardware settings already hold a calibrated resolution.
            // Without one, it is computed from camera 0's pixel width and the type. Either way it
            // is written with four decimals and a dot, also under cultures that use a comma.
            if (vendor_license.License.IsValid)
            {
                frmCreateProject.Resolution = m_HardwareSettings.StripeCameraResolutionMM.ToString("0.0000").Replace(",", ".");
            }
            else
            {
                frmCreateProject.Resolution = Methods_Additional.CalculateResolutionForTubeScan(GetCameraPixelWidth(0), frmCreateProject.TSType).ToString("0.0000").Replace(",", ".");
            }

            if (frmCreateProject.ShowDialog() == DialogResult.OK)
            {
                GetDataFromFormCreateProject(frmCreateProject);

                // cancel or close of form must not automatically move file / create folder
                if (File.Exists(path))
                {
                    Directory.CreateDirectory(Path.Combine (ProductionShare, ORDER_BACKUP_FOLDER));
                    Directory.CreateDirectory(FactoryBackupDir);
                    string destInBackup = Path.Combine(ProductionShare, ORDER_BACKUP_FOLDER, Path.GetFileName(path));
                    string destInFactoryBackup = Path.Combine(FactoryBackupDir, VariableFilePart+".pdf");
                    if (destInBackup != path && destInFactoryBackup != path)
                    {
                        try
                        {
                            File.Copy(path, destInFactoryBackup);
                            File.Move(path, Path.Combine(ProductionShare, ORDER_BACKUP_FOLDER, Path.GetFileName(path)));
                        }
                        catch { }
                    }
                }
            }
            else
            {
                MessageBox.Show("Project canceled...");
                return;
            }

            // These steps run in this order after the dialog: project follow-up, license update,
            // then settings that depend on the licenses, before the project is saved.
            v_AfterCreatingProject();

            UpdateLicense(l_po_licenses, vendor_license);

            UpdateSettingsForLicenses();

            // SaveNextSerialNumber writes only a number exactly one past the stored one, so a
            // number typed by hand that is out of sequence is not stored even when confirmed.
            if (MessageBox.Show("Save " + tbTS_SN.Text + " as last serial number?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                SaveNextSerialNumber(tbTS_SN.Text);
            }

            // Save settings
            SaveDataToXML(DefaultProjectFile);

            Methods_WinHandle.msgBoxSuccesfully("Project successfully created");

            if (MessageBox.Show("Project successfully created and saved. PC need to be restarted. Restart PC now?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                this.Close();
                // Starts the Windows shutdown tool with "/r -t 0", an immediate restart, after the
                // form has been closed.
                Process.Start("ShutDown", "/r -t 0");
            }
        }

        /// <summary>
        /// Looks up the width of a system type in the semicolon separated sizes table. The type is
        /// normalised first. With two or more spaces, the last word is cut off and the remaining
        /// spaces removed: "TS 60 Pro" becomes "TS60". With exactly one space, only the space is
        /// removed: "TS 60" becomes "TS60". A type without spaces is used as given. Returns the
        /// first row that HasType accepts, or -1 when the file is missing or no row matches; an
        /// empty file throws.
        /// </summary>
        public static int ReadTypeWidth(string type)
        {
            int lastIndex = type.LastIndexOf(" ");
            if (lastIndex > 0)
            {
                if (lastIndex != type.IndexOf(" "))
                {
                    type = type.Substring(0, lastIndex);
                }
                type = type.Replace(" ", "");
            }

            String csv = CSV_SystemSizes;
            if (File.Exists(csv))
            {
                using (StreamReader StreamReader = new StreamReader(csv))
                {
                    var CsvConfig = new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
                    {
                        Delimiter = ";",
                        HasHeaderRecord = true,
                    };
                    using (var CsvReader = new CsvHelper.CsvReader(StreamReader, CsvConfig))
                    {
                        // The first record must be read before ReadHeader can take it as the
                        // header; GetRecords then maps the remaining rows to TSWidth.
                        if (!CsvReader.Read())
                        {
                            throw new ArgumentException("Couldn't read CSV Header");
                        }
                        CsvReader.ReadHeader();

                        var records = CsvReader.GetRecords<TSWidth>();
                        foreach (TSWidth width in records)
                        {
                            if (width.HasType(type))
                            {
                                return width.Width;
                            }
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Applies settings that follow from m_CurrentLicense; it is called after UpdateLicense in
        /// project creation. Each license group is checked on its own, so several can apply at
        /// once.
        /// </summary>
        private void UpdateSettingsForLicenses()
        {
            if (m_CurrentLicense.HasLicense(Licenses.FastcutProcessIntegration))
            {
                // Store IP address for FastCut connection in FastCut.dll.json beside TubeScan's FastCut.dll, where GarroVanControl reads it
                var garroVanSettings = ServiceExtensions.Settings[SettingsType.GarroVan] as GalveRen.GarroVanSettings;
                garroVanSettings.IPAddress = "10.0.0.77";
                File.WriteAllText(Path.Combine(Directories.PathProg, "TubeScan", "FastCut.dll.json"), Newtonsoft.Json.JsonConvert.SerializeObject(garroVanSettings));
                // Enable fastcut extension
                (ServiceExtensions.Settings[SettingsType.Extension] as ExtensionSettings).EnabledExtensions.Add("FastCut");
                // Turn on front to back measurement for FastCut
                (ServiceExtensions.Settings[SettingsType.DistortionOffset] as DistortionOffsetSettings).MeasureFromFront = true;
            }

            // Either trimming license creates the editor shortcut on the desktop.
            if (m_CurrentLicense.HasLicense(Licenses.EasyViewTubeScanTrimm)
                || m_CurrentLicense.HasLicense(Licenses.QViewODTrimming))
            {
                // Create shortcut for trim editor
                Program.CreateShortcut("QLink Editor", "C:\\Users\\TubeScan\\Desktop", Path.Combine(Directories.PathProg, "TubeScan\\QLinkEditor.exe"));
            }


            // Either link editor license creates a shortcut named for the viewer that starts the
            // same executable.
            if (m_CurrentLicense.HasLicense(Licenses.QlinkEditorTubeScan)
                || m_CurrentLicense.HasLicense(Licenses.QLinkEditorTubeScanTrimm))
            {
                // Create shortcut for link editor
                Program.CreateShortcut("QLink Viewer", "C:\\Users\\TubeScan\\Desktop", Path.Combine(Directories.PathProg, "TubeScan\\QLinkEditor.exe"));
            }
        }

        /// <summary>
        /// Copies the camera count and serial numbers from the hardware settings into the camera
        /// controls, which are found by name with a 1-based index (tbCamera1SN for slot 0).
        /// </summary>
        private void LoadDataForCameras()
        {
            cbCameraCount.Text = m_HardwareSettings.ExpectedCameraCount.ToString();
            // The combo box items are taken to be the counts 1, 2, 3… in order, so a count of n
            // selects index n-1; a count of zero gives -1 and clears the selection.
            cbCameraCount.SelectedIndex = m_HardwareSettings.ExpectedCameraCount - 1;

            for (Int32 i = 0; i < m_HardwareSettings.CameraSerialNumbers.Length; ++i)
            {
                String sn = m_HardwareSettings.CameraSerialNumbers[i];
                // The first slot equal to this placeholder serial ends the loop, so later slots
                // are not shown even if they hold numbers.
                if (sn == "0000000000") { break; }
                Control existingSn = Methods_WinHandle.GetControlByName(string.Format("tbCamera{0}SN", i + 1), this);
                existingSn.Text = sn;

                Control existingCamModel = Methods_WinHandle.GetControlByName(String.Format("tbCamModelCam{0}", i + 1), this);
                Control existingFirmware = Methods_WinHandle.GetControlByName(String.Format("TB_FirmwareCam{0}", i + 1), this);
                if (!string.IsNullOrWhiteSpace(existingSn.Text))
                {
                    try
                    {
                        Base_Camera.CameraModel eModel = Base_Camera.GetCameraModelFromString(m_SerialNumberService.GetCameraModel(sn));
                        // The model text box is only overwritten when the reported model string
                        // does not parse to a known model, or when the parsed model's name is
                        // shorter than five characters. Otherwise the box keeps what it had.
                        if (eModel == Base_Camera.CameraModel.M_UNDEFINED || eModel.ToString().Length < 5)
                        {
                            existingCamModel.Text = m_SerialNumberService.GetCameraModel(sn);
                        }
                        existingFirmware.Text = TS_Cameras.GetCameraFirmwareMatrixVision(sn);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Finds the newest backup of the serial number entered in the dialog and loads its project
        /// and license. b_LoadBackup is set for the whole run so cbResolution_SelectedIndexChanged
        /// does not ask about resolution changes that loading causes.
        /// </summary>
        private void miLoadBackup_Click(object sender, EventArgs e)
        {
            frmAskSerial frmLoadBackup = new frmAskSerial();

            b_LoadBackup = true;
            if (frmLoadBackup.ShowDialog() == DialogResult.OK)
            {
                using (var Msg = new ProgressMessage("Loading Backup might take a while. Wait until this message closes.", 1000))
                {
                    // Find highest number entry
                    var folders = new List<string>(Directory.GetDirectories("Z:\\TubeScanBackup"));
                    // Subfolders of both backup roots are pooled; only those whose name parses as
                    // an integer are kept.
                    folders.AddRange(Directory.GetDirectories("Z:\\Produktion\\TubeScan Backup"));
                    for (var i = folders.Count - 1; i >= 0; --i)
                    {
                        if (!int.TryParse(Path.GetFileName(folders[i]), out _))
                        {
                            folders.RemoveAt(i);
                        }
                    }
                    string sBackup = String.Empty;
                    // Folders are searched in descending order of their names compared as strings.
                    // Inside each folder, the first entry "<serial>_…" that is a folder or a .zip
                    // file is taken, and the search stops at that hit.
                    foreach (var folder in folders.OrderByDescending(x => Path.GetFileName(x)))
                    {
                        bool b_foundBackup = false;
                        foreach (var subdir in Directory.GetFileSystemEntries(folder, frmLoadBackup.SerialNumber + "_*.*", SearchOption.TopDirectoryOnly))
                        {
                            if (Directory.Exists(subdir))
                            {
                                Msg.ChangeMessage("Found backup: " + subdir);
                                // m_LicenseSource records where the backup was found, not the temp
                                // copy.
                                m_LicenseSource = subdir;
                                sBackup = Path.Combine(Directories.PathTemp, Path.GetFileName(subdir));
                                if (Directory.Exists(sBackup))
                                {
                                    Msg.ChangeMessage("Cleaning destination: " + sBackup);
                                    // A leftover copy from an earlier load is deleted first, so
                                    // the temp folder holds only this backup.
                                    Directory.Delete(sBackup, true);
                                }
                                Msg.ChangeMessage("Copying from " + subdir + " to " + sBackup);
                                CopyDir.Copy(subdir, sBackup, true, true);
                                b_foundBackup = true;
                                break;
                            }
                            if (File.Exists(subdir) && ".zip".Equals(Path.GetExtension(subdir).ToLowerInvariant()))
                            {
                                Msg.ChangeMessage("Found backup: " + subdir);
                                m_LicenseSource = subdir;
                                sBackup = Path.Combine(Directories.PathTemp, Path.GetFileNameWithoutExtension(subdir));
                                if (Directory.Exists(sBackup))
                                {
                                    Msg.ChangeMessage("Cleaning destination: " + sBackup);
                                    Directory.Delete(sBackup, true);
                                }
                                string tempCopy = Path.Combine(Directories.PathTemp, Path.GetFileName(subdir));
                                if (File.Exists(tempCopy))
                                {
                                    Msg.ChangeMessage("Removing already existing: " + tempCopy);
                                    File.Delete(tempCopy);
                                }
                                Msg.ChangeMessage($"Copying {Path.GetFileName(subdir)} from {Path.GetDirectoryName(subdir)} to {Path.GetDirectoryName(tempCopy)}");
                                // The VisualBasic copy shows the Windows progress dialog and can
                                // be cancelled by the user, which throws.
                                Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(subdir, tempCopy, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
                                using(var backupZip = new Ionic.Zip.ZipFile(tempCopy))
                                {
                                    Msg.ChangeMessage($"Extracting {tempCopy} to {sBackup}");
                                    // The archive is extracted into the temp root, not into
                                    // sBackup. The later Directory.Exists(sBackup) check only
                                    // succeeds when the archive holds a top folder named like the
                                    // zip file.
                                    backupZip.ExtractAll(Directories.PathTemp);
                                }
                                b_foundBackup = true;
                                break;
                            }
                        }
                        if (b_foundBackup)
                        {
                            break;
                        }
                    }
                    if (Directory.Exists(sBackup))
                    {
                        // The first project file that loads without an exception is used; failing
                        // ones are skipped silently.
                        foreach (var projectFile in Directory.EnumerateFiles(sBackup, "TubeScan_*.xml", SearchOption.AllDirectories))
                        {
                            try
                            {
                                Msg.ChangeMessage("Loading project " + projectFile);
                                LoadProject(projectFile);
                                break;
                            }
                            catch { }
                        }
                        // Only the first license file found is loaded. m_ReloadedLicense marks
                        // that the license came from a backup.
                        foreach (var licenseFile in Directory.EnumerateFiles(sBackup, "*_TubeScanLicense.txt", SearchOption.AllDirectories))
                        {
                            Msg.ChangeMessage("Loading license " + licenseFile);
                            LoadLicense(licenseFile);
                            m_ReloadedLicense = true;
                            break;
                        }
                    }
                }
            }
            b_LoadBackup = false;
        }

        /// <summary>
        /// Stores sn as the last serial number only when its running number is exactly one more
        /// than the stored one. sn must look like "NN.nnn": the running part is taken from
        /// character 3 on. With a stored "07.041", "07.042" is written and returns true, while
        /// "07.043" returns false. Only the running number is compared, not the two-digit prefix.
        /// With no file the stored value counts as "00.000", so "xx.001" is accepted. A lock that
        /// can't be taken, stored text without a match, or an sn whose tail is not a number (the
        /// exception is logged) all return false.
        /// </summary>
        public bool SaveNextSerialNumber(string sn)
        {
            const string sDefaultSN = "00.000";
            if (sn == "") { return false; }

            string sLastSNPath = Path.Combine(ConfigurationFolder, LAST_SN_FILE);
            try
            {
                // The lock on the counter file keeps two stations from reading and writing the
                // counter at the same time.
                using (var serialNoLock = new FileLock(sLastSNPath))
                {
                    if (serialNoLock.IsLocked)
                    {
                        var m = Regex.Match(File.Exists(sLastSNPath) ? File.ReadAllText(sLastSNPath).Trim() : sDefaultSN, @"(\d\d)\.(\d+)");
                        if (m.Success)
                        {
                            int expectedNumber = int.Parse(m.Groups[2].Value) + 1;
                            int serialNumber = int.Parse(sn.Substring(3));

                            if (expectedNumber == serialNumber)
                            {
                                File.WriteAllText(sLastSNPath, sn);
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Couldn't save serial number.");
            }

            return false;
        }

        /// <summary>
        /// Proposes the number after the one stored in the counter file, under the same lock as
        /// SaveNextSerialNumber. A missing file counts as "00.000" and gives "00.001". If the lock
        /// is not taken, the text does not match, or reading fails (logged), "00.000" itself is
        /// returned.
        /// </summary>
        public string GetNextSerialNumber()
        {
            const string sDefaultSN = "00.000";
            string sLastSNPath = Path.Combine(ConfigurationFolder, LAST_SN_FILE);

            try
            {
                using (var serialNoLock = new FileLock(sLastSNPath))
                {
                    if (serialNoLock.IsLocked)
                    {
                        var m = Regex.Match(File.Exists(sLastSNPath) ? File.ReadAllText(sLastSNPath).Trim() : sDefaultSN, @"(\d\d)\.(\d+)");
                        if (m.Success)
                        {
                            // The running number is incremented as an integer and padded with
                            // zeros to the stored width, so "07.041" becomes "07.042" and
                            // "07.099" becomes "07.100".
                            return string.Format("{0}.{1}", m.Groups[1].Value, (int.Parse(m.Groups[2].Value) + 1).ToString().PadLeft(m.Groups[2].Value.Length, '0'));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Couldn't read serial number.");
            }

            return sDefaultSN;
        }        

        /// <summary>
        /// Asks before taking a new resolution from the combo box, except during a backup load.
        /// </summary>
        private void cbResolution_SelectedIndexChanged(object sender, EventArgs e)
        {
            double resolution;

            // Both '.' and ',' are replaced by the current culture's decimal separator, so
            // "0.1250" and "0,1250" parse alike. Both values are compared after rounding to four
            // decimals, so 0.12501 against a stored 0.1250 (1250 vs 1250) counts as unchanged and
            // does not prompt.
            if (false == b_LoadBackup
                && double.TryParse(cbResolution.Text.Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(",", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out resolution)
                && Math.Round(m_HardwareSettings.StripeCameraResolutionMM * 10000.0) != Math.Round(resolution * 10000.0))
            {
                if (Query(string.Format("Change camera resolution to {0:0.0000}?", resolution)))
                {
                    m_HardwareSettings.StripeCameraResolutionMM = resolution;
                }
                else
                {
                    // Declining puts the selection back on the stored value, formatted with four
                    // decimals like the prompt.
                    cbResolution.SelectedItem = string.Format("{0:0.0000}", m_HardwareSettings.StripeCameraResolutionMM);
                }
            }
        }

        private void btnTypenschild_Click(object sender, EventArgs e)
        {
            // The nameplate printing of "Print Label" is not in the sources.
        }

        /// <summary>
        /// Yes/No prompt titled "Factory Tool"; true only for Yes.
        /// </summary>
        private bool Query(string text)
        {
            return MessageBox.Show(text, "Factory Tool", MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        private string BackupDirectory
        {
            get
            {
                return BackupShare;
            }
        }

        /// <summary>
        /// All factory files of a system (project XML, reports, order PDF copy, test run logs) are
        /// kept under this folder of the backup path.
        /// </summary>
        private string FactoryBackupDir
        {
            get
            {
                return Path.Combine(Directories.PathBackup, "Factory");
            }
        }

        private string DefaultProjectFile
        {
            get
            {
                return Path.Combine(FactoryBackupDir, "TubeScan_" + VariableFilePart + ".xml");
            }
        }

        private string DefaultReportFile
        {
            get
            {
                return Path.Combine(FactoryBackupDir, "Summary_Report_" + VariableFilePart + ".txt");
            }
        }

        private string TestRunReportFile
        {
            get
            {
                return Path.Combine(FactoryBackupDir, "TestRun_Report_" + VariableFilePart + ".txt");
            }
        }

        private string TestRunLogDir
        {
            get
            {
                return Path.Combine(FactoryBackupDir, "TestRun_Logs");
            }
        }

        /// <summary>
        /// Key shared by the factory file names: serial "07.042" and project "P123" give
        /// "07.042_P123", so DefaultProjectFile is "TubeScan_07.042_P123.xml". It reads the text
        /// boxes on each access.
        /// </summary>
        private string VariableFilePart
        {
            get
            {
                return tbTS_SN.Text.Trim() + "_" + tbProjectNumber.Text.Trim();
            }
        }

        private string VariableFilePartWithType
        {
            get
            {
                // Adds the type with spaces turned into underscores, as file names use it.
                return VariableFilePart + "_" + cbTS_Type.Text.Trim().Replace(' ', '_');
            }
        }

        private string PCName
        {
            get
            {
                // The serial without its dots: "07.042" gives "TubeScan07042".
                return "TubeScan" + tbTS_SN.Text.Trim().Replace(".", string.Empty);
            }
        }

        /// <summary>
        /// Read from the application settings on each access. A missing key gives null, and the
        /// Path.Combine calls built on it then throw ArgumentNullException.
        /// </summary>
        public static string ProductionShare
        {
            get
            {
                return System.Configuration.ConfigurationManager.AppSettings.Get("PRODUCTION_SHARE");
            }
        }

        public static string BackupShare
        {
            get
            {
                return System.Configuration.ConfigurationManager.AppSettings.Get("BACKUP_SHARE");
            }
        }

        public static string ConfigurationFolder
        {
            get
            {
                return Path.Combine(ProductionShare, "Konfiguration");
            }
        }

        private static ScanModeInspectionSettings ScanModeInspectionSettings
        {
            get
            {
                return ServiceExtensions.Settings[SettingsType.ScanModeInspection] as ScanModeInspectionSettings;
            }
        }

        /// <summary>
        /// Reads a camera's firmware into its box using the serial in tbCamera&lt;n&gt;SN. It
        /// returns silently when either control is missing or not a TextBox, and shows "-" when the
        /// query throws.
        /// </summary>
        private void GetCameraFirmware(Int32 camNr)
        {
            var txtControl = Methods_WinHandle.GetControlByName("TB_FirmwareCam" + camNr.ToString(), this) as TextBox;
            var snControl = Methods_WinHandle.GetControlByName("tbCamera" + camNr.ToString() + "SN", this) as TextBox;
            if (null == txtControl || null == snControl)
            {
                return;
            }

            try
            {
                txtControl.Text = TS_Cameras.GetCameraFirmwareMatrixVision(snControl.Text);
            }
            catch
            {
                txtControl.Text = "-";
            }
        }

        private void btnGetFirmwareCam1_Click(object sender, EventArgs e)
        {
            GetCameraFirmware(1);
        }

        private void btnGetFirmwareCam2_Click(object sender, EventArgs e)
        {
            GetCameraFirmware(2);
        }

        private void btnGetFirmwareCam3_Click(object sender, EventArgs e)
        {
            GetCameraFirmware(3);
        }

        private void lvLicenses_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void GB_SelectededLicenses_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Reflects the current network state in the label text and colour; it is re-checked on
        /// each click on the label.
        /// </summary>
        private void checkIfConnectedToNetwork()
        {
            if (Methods_Software.NetworkIsConnected())
            {
                this.lbConnectedToNetwork.Text = "Connected to Network";
                this.lbConnectedToNetwork.ForeColor = System.Drawing.Color.Green;
            }
            else
            {
                this.lbConnectedToNetwork.Text = "No connection to Network";
                this.lbConnectedToNetwork.ForeColor = System.Drawing.Color.Red;
            }
        }

        private void lbConnectedToNetwork_Click(object sender, EventArgs e)
        {
            checkIfConnectedToNetwork();            
        }

        private void button6_Click(object sender, EventArgs e)
        {
            Methods_Controls.ClearListBox(listAttachmentsEl);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Methods_Controls.RemoveSelectedInListBox(listAttachmentsEl);
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
            Methods_Controls.AddItemToListBox(listAttachmentsEl);
        }

        /// <summary>
        /// After confirmation, refills the attachment lists. If order attachments are already in
        /// memory, only the electronic list is rebuilt from them and the mechanical list is left as
        /// is. Otherwise the order is read from the factory backup folder, where project creation
        /// copies the PDF, and the catalog combo boxes and both lists are rebuilt. Any exception
        /// shows one error message and leaves the lists in whatever state they reached.
        /// </summary>
        public void ReloadAttachmentsFromOrder()
        {
            if (MessageBox.Show("Reload from order?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                
                try
                {
                    //FromOrder
                    if (PDF_Order.d_AllAttachmentsInOrder.Count > 0)
                    {
                        listAttachmentsEl.Items.Clear();
                        foreach (Attachment a in PDF_Order.d_AllAttachmentsInOrder)
                        {
                            if (a.Type == AttachmentType.Electronic)
                            {
                                listAttachmentsEl.Items.Add(a.Name);
                            }
                        }
                    }

                    else
                    {
                        //Get IDs from pdf
                        IEnumerable<string> items;
                        items = PDF_Order.Order_Data(FactoryBackupDir, out string sOrder, out string path);

                        // An empty order number means no order PDF was found, and nothing is
                        // changed.
                        if (sOrder != "")
                        {
                            PDF_Order.LoadAttachments(items, CSV_Attachments);

                            //Bestehende Attachments zurücksetzen 
                            cbAttachementsListEl.Items.Clear();
                            cbAttachementsListMech.Items.Clear();
                            listAttachmentsEl.Items.Clear();
                            listAttachmentsMech.Items.Clear();

                            foreach (Attachment a in PDF_Order.l_fullAttachmentsList)
                            {
                                if (a.Type == AttachmentType.Electronic)
                                {
                                    if (!cbAttachementsListEl.Items.Contains(a.Name))
                                    {
                                        cbAttachementsListEl.Items.Add(a.Name);
                                    }
                                }
                                else if (a.Type == AttachmentType.Mechanical)
                                {
                                    if (!cbAttachementsListMech.Items.Contains(a.Name))
                                    {
                                        cbAttachementsListMech.Items.Add(a.Name);
                                    }
                                }
                            }
                            foreach (Attachment a in PDF_Order.d_AllAttachmentsInOrder)
                            {
                                if (a.Type == AttachmentType.Electronic)
                                {
                                    listAttachmentsEl.Items.Add(a.Name);
                                }
                                else if (a.Type == AttachmentType.Mechanical)
                                {
                                    listAttachmentsMech.Items.Add(a.Name);
                                }
                            }
                        }
                    }
                }
                catch
                {
                    Methods_WinHandle.msgBoxExclamation("Error on loading pdf order");
                }
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            ReloadAttachmentsFromOrder();
        }

        private void button13_Click(object sender, EventArgs e)
        {
            Methods_Controls.AddItemToListBox(listAttachmentsMech);
        }

        private void button12_Click_1(object sender, EventArgs e)
        {
            Methods_Controls.RemoveSelectedInListBox(listAttachmentsMech);
        }

        private void button7_Click(object sender, EventArgs e)
        {
            Methods_Controls.ClearListBox(listAttachmentsMech);  
        }

        /// <summary>
        /// Adds the combo box text unless an entry equal to it ignoring case and surrounding spaces
        /// is already listed; the text is added as typed, untrimmed. Null controls are ignored.
        /// </summary>
        private void AddAttachementFromCBToListBox(ListBox lb, ComboBox cb)
        {
            if (lb != null && cb != null)
            {
                bool b_alreadyAdded = false;
                foreach (object entry in lb.Items)
                {
                    if (entry.ToString().ToLower().Trim() == cb.Text.ToLower().Trim())
                    {
                        b_alreadyAdded = true;
                        break;
                    }
                }
                if (!b_alreadyAdded)
                {
                    lb.Items.Add(cb.Text);
                }
            }
        }

        private void button14_Click(object sender, EventArgs e)
        {
            AddAttachementFromCBToListBox(listAttachmentsEl, cbAttachementsListEl);
        }

        private void button15_Click(object sender, EventArgs e)
        {
            AddAttachementFromCBToListBox(listAttachmentsMech, cbAttachementsListMech);
        }

        /// <summary>
        /// Clears the list only after a Yes in the confirmation box.
        /// </summary>
        private void v_ClearCheckedListBox(CheckedListBox clb)
        {
            if (MessageBox.Show("Do you really want to clear data?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                clb.Items.Clear();
            }
        }
        private void button1_Click_2(object sender, EventArgs e)
        {
            v_ClearCheckedListBox(chkListAttachmentsTested);
        }

        /// <summary>
        /// Fills the checked list from a ListBox or from lvLicenses, clearing it first; any other
        /// control leaves it untouched. ListBox entries are added once each, and empty ones are
        /// skipped.
        /// </summary>
        private void v_LoadListToCheckedListBox(Control Input, CheckedListBox chbOutput, char delimiter, bool clearTextBox)
        {
            if (Input is ListBox li)
            {
                chbOutput.Items.Clear();
                foreach (object entry in li.Items)
                {
                    if (!chbOutput.Items.Contains(entry.ToString()) &&  entry.ToString().Length > 0)
                    {
                        chbOutput.Items.Add(entry.ToString());
                    }
                }
            }
            else if (Input == lvLicenses)
            {
                chbOutput.Items.Clear();
                for (int i = 0; i < lvLicenses.Items.Count; i++)
                {
                    // A license row is taken only if its second column is not "Not licensed" and
                    // its name is none of the NotLicensed, Tubemaster, PartMaster or DemoMode
                    // descriptions.
                    if (lvLicenses.Items[i].SubItems[1].Text != "Not licensed"
                        && lvLicenses.Items[i].SubItems[0].Text != Licenses.NotLicensed.GetDescription()
                        && lvLicenses.Items[i].SubItems[0].Text != Licenses.Tubemaster.GetDescription()
                        && lvLicenses.Items[i].SubItems[0].Text != Licenses.PartMaster.GetDescription()
                        && lvLicenses.Items[i].SubItems[0].Text != Licenses.DemoMode.GetDescription())
                    {
                        chbOutput.Items.Add(lvLicenses.Items[i].SubItems[0].Text);
                    }
                }
            }
        }
        private void button13_Click_1(object sender, EventArgs e)
        {
            v_LoadListToCheckedListBox(listAttachmentsEl, chkListAttachmentsTested, ',', true);
        }

        private void button17_Click(object sender, EventArgs e)
        {
            v_ClearCheckedListBox(chkListLicensesTested);
        }

        private void button16_Click(object sender, EventArgs e)
        {
            v_LoadListToCheckedListBox(lvLicenses, chkListLicensesTested, ',', true);
        }

        /// <summary>
        /// Switches the option group on or off. Enabled clears every text box for input and checks
        /// every check box; disabled puts "-" in the text boxes and unchecks the boxes. Other
        /// control types are left alone.
        /// </summary>
        private void SetGroupBoxItems(GroupBox GB, bool b_value)
        {
            foreach (Control c in Methods_WinHandle.AllControlsOnControl(GB))
            {
                if (c is TextBox)
                {
                    if (b_value)
                    {
                        c.Text = "";
                    }
                    else
                    {
                        c.Text = "-";
                    }
                }
                else if (c is CheckBox)
                {
                    ((CheckBox)c).Checked = b_value;
                }
            }
        }

        private void button18_Click(object sender, EventArgs e)
        {
            if (!Directory.Exists(TS_Strings.FPGAFolder))
            {
                Methods_WinHandle.msgBoxExclamation("Folder: " + TS_Strings.FPGAFolder + " was not found!");
                return;
            }
            // Walks the FPGA folder depth first with an explicit stack: each subfolder becomes a
            // child node and is pushed to be expanded later. In each folder, only files whose name
            // contains ".pof" are added as leaf nodes.
            Stack<TreeNode> folders = new Stack<TreeNode>();
            var rootDirectoryInfo = new DirectoryInfo(TS_Strings.FPGAFolder);
            var root = new TreeNode(rootDirectoryInfo.Name) { Tag = rootDirectoryInfo };
            folders.Push(root);
            while (folders.Count > 0)
            {
                var currentNode = folders.Pop();
                var directoryInfo = (DirectoryInfo)currentNode.Tag;
                foreach (var directory in directoryInfo.GetDirectories())
                {
                    var childDirectoryNode = new TreeNode(directory.Name) { Tag = directory };
                    currentNode.Nodes.Add(childDirectoryNode);
                    folders.Push(childDirectoryNode);
                }
                foreach (var file in directoryInfo.GetFiles())
                {
                    if (file.ToString().Contains(".pof"))
                    {
                        currentNode.Nodes.Add(new TreeNode(file.Name));
                    }
                }
            }
        }
    }
}
