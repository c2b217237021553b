// Designer part 1 of frmMainForm: the control fields, InitializeComponent (creates the controls
// and runs parts 1-4) and part 1 (menu, status bar, tab body and the Hardware Information tab).
// Parts 2-4 are frmMainForm.Designer.cs, frmMainForm.CameraGroups.Designer.cs and frmMainForm.RemainingTabs.Designer.cs.
namespace TS_Factory_Settings
{
    public partial class frmMainForm
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ComboBox CB_BIOS_Settings;
        private System.Windows.Forms.ComboBox CB_EdgeTolerant;
        private System.Windows.Forms.ComboBox CB_Encoderresolution;
        private System.Windows.Forms.ComboBox CB_ISO_Ground;
        private System.Windows.Forms.ComboBox CB_ISO_V24;
        private System.Windows.Forms.ComboBox CB_RAM_FullInformation;
        private System.Windows.Forms.CheckBox CHK_USB_Dongle_Activated;
        private System.Windows.Forms.GroupBox GB_AdditionalTS_Settings;
        private System.Windows.Forms.GroupBox GB_AttachmentsEl;
        private System.Windows.Forms.GroupBox GB_InstalledSoftware;
        private System.Windows.Forms.GroupBox GB_Monitor1;
        private System.Windows.Forms.GroupBox GB_Monitor2;
        private System.Windows.Forms.GroupBox GB_Monitors;
        private System.Windows.Forms.GroupBox GB_PC_Information;
        private System.Windows.Forms.GroupBox GB_QLINKNAS;
        private System.Windows.Forms.GroupBox GB_ScanModeSettings;
        private System.Windows.Forms.GroupBox GB_SelectededLicenses;
        private System.Windows.Forms.GroupBox GB_TouchMonitor;
        private System.Windows.Forms.GroupBox GB_UPS;
        private System.Windows.Forms.GroupBox GB_USB_Dongle;
        private System.Windows.Forms.Panel PanelComments;
        private System.Windows.Forms.TextBox TB_APCVersion;
        private System.Windows.Forms.TextBox TB_APO_Nr;
        private System.Windows.Forms.TextBox TB_ASO_Nr;
        private System.Windows.Forms.TextBox TB_ComentsHidden;
        private System.Windows.Forms.TextBox TB_CommentsLine;
        private System.Windows.Forms.TextBox TB_ControllerFirmware;
        private System.Windows.Forms.TextBox TB_ControllerVersion;
        private System.Windows.Forms.TextBox TB_DestinationCountry;
        private System.Windows.Forms.TextBox TB_FirmwareCam1;
        private System.Windows.Forms.TextBox TB_FirmwareCam2;
        private System.Windows.Forms.TextBox TB_FirmwareCam3;
        private System.Windows.Forms.TextBox TB_LicenceIDs;
        private System.Windows.Forms.TextBox TB_MonitorMonitor1Model;
        private System.Windows.Forms.TextBox TB_MonitorMonitor2Model;
        private System.Windows.Forms.TextBox TB_MonitorTouchMonitorModel;
        private System.Windows.Forms.TextBox TB_NASModel;
        private System.Windows.Forms.TextBox TB_NASNNr;
        private System.Windows.Forms.TextBox TB_NASSN;
        private System.Windows.Forms.TextBox TB_NVIDIA;
        private System.Windows.Forms.TextBox TB_RelaisCount;
        private System.Windows.Forms.TextBox TB_SharpnessControlledBy;
        private System.Windows.Forms.TextBox TB_TubeScanPaddingLeftCam1MM;
        private System.Windows.Forms.TextBox TB_TubeScanPaddingLeftCam2MM;
        private System.Windows.Forms.TextBox TB_TubeScanPaddingLeftCam3MM;
        private System.Windows.Forms.TextBox TB_TubeScanPaddingRightCam1MM;
        private System.Windows.Forms.TextBox TB_TubeScanPaddingRightCam2MM;
        private System.Windows.Forms.TextBox TB_TubeScanPaddingRightCam3MM;
        private System.Windows.Forms.TextBox TB_UPSModel;
        private System.Windows.Forms.TextBox TB_UPSSN;
        private System.Windows.Forms.TextBox TB_UPSUNr;
        private System.Windows.Forms.TextBox TB_USB_Dongle_SN;
        private System.Windows.Forms.TextBox TB_VC_RedistVersion;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.Button btnChangeDateTime;
        private System.Windows.Forms.Button btnChangeExpiryDate;
        private System.Windows.Forms.Button btnCheckAllFields;
        private System.Windows.Forms.Button btnCheckLicense;
        private System.Windows.Forms.Button btnCreateProject;
        private System.Windows.Forms.Button btnDisabled;
        private System.Windows.Forms.Button btnFinalize;
        private System.Windows.Forms.Button btnGetComputerInformation;
        private System.Windows.Forms.Button btnGetFirmwareCam1;
        private System.Windows.Forms.Button btnGetFirmwareCam2;
        private System.Windows.Forms.Button btnGetFirmwareCam3;
        private System.Windows.Forms.Button btnGetInformation;
        private System.Windows.Forms.Button btnGetLicenses;
        private System.Windows.Forms.Button btnGetMonitorInformation;
        private System.Windows.Forms.Button btnGetRamInfo;
        private System.Windows.Forms.Button btnGetSoftwareInformation;
        private System.Windows.Forms.Button btnGetTeamViewerId;
        private System.Windows.Forms.Button btnLoadProject;
        private System.Windows.Forms.Button btnOpenPDFImage;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnReloadFFC;
        private System.Windows.Forms.Button btnRenamePC;
        private System.Windows.Forms.Button btnSaveDataToFile;
        private System.Windows.Forms.Button btnSaveLicense;
        private System.Windows.Forms.Button btnSaveToRENLATIXConfig;
        private System.Windows.Forms.Button btnSelectTSType;
        private System.Windows.Forms.Button btnStartDellBiosTool;
        private System.Windows.Forms.Button btnSystemInformation;
        private System.Windows.Forms.Button btnTypenschild;
        private System.Windows.Forms.Button btnUnlimited;
        private System.Windows.Forms.Button btn_GetBiosSettings;
        private System.Windows.Forms.Button btn_ReloadEncoderSettings;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button10;
        private System.Windows.Forms.Button button11;
        private System.Windows.Forms.Button button12;
        private System.Windows.Forms.Button button13;
        private System.Windows.Forms.Button button14;
        private System.Windows.Forms.Button button15;
        private System.Windows.Forms.Button button16;
        private System.Windows.Forms.Button button17;
        private System.Windows.Forms.Button button18;
        private System.Windows.Forms.Button button19;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button20;
        private System.Windows.Forms.Button button21;
        private System.Windows.Forms.Button button22;
        private System.Windows.Forms.Button button23;
        private System.Windows.Forms.Button button24;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.Button button6;
        private System.Windows.Forms.Button button7;
        private System.Windows.Forms.Button button9;
        private System.Windows.Forms.CheckBox cbAOIAdjusted;
        private System.Windows.Forms.ComboBox cbAttachementsListEl;
        private System.Windows.Forms.ComboBox cbAttachementsListMech;
        private System.Windows.Forms.CheckBox cbCalibrationReportCreated;
        private System.Windows.Forms.ComboBox cbCameraCount;
        private System.Windows.Forms.ComboBox cbComponentsTested;
        private System.Windows.Forms.CheckBox cbConfigProgSaved;
        private System.Windows.Forms.CheckBox cbCoverLabelled;
        private System.Windows.Forms.CheckBox cbCoverScrewed;
        private System.Windows.Forms.CheckBox cbDateTimeChanged;
        private System.Windows.Forms.CheckBox cbDellConfigurationCreated;
        private System.Windows.Forms.CheckBox cbENCOffsetAdjusted;
        private System.Windows.Forms.CheckBox cbESDMeasurement;
        private System.Windows.Forms.ComboBox cbExtRingCam1;
        private System.Windows.Forms.ComboBox cbExtRingCam2;
        private System.Windows.Forms.ComboBox cbExtRingCam3;
        private System.Windows.Forms.CheckBox cbFFCCreated;
        private System.Windows.Forms.CheckBox cbFolderCleaned;
        private System.Windows.Forms.CheckBox cbFoundLicenseFile;
        private System.Windows.Forms.CheckBox cbGainAdjusted;
        private System.Windows.Forms.CheckBox cbGlobalOffsetAdjusted;
        private System.Windows.Forms.ComboBox cbHDD;
        private System.Windows.Forms.ComboBox cbHasBackLight1;
        private System.Windows.Forms.ComboBox cbHasContourLight;
        private System.Windows.Forms.ComboBox cbHasMirror;
        private System.Windows.Forms.ComboBox cbHasUVLight;
        private System.Windows.Forms.CheckBox cbIO_Test_Ok;
        private System.Windows.Forms.CheckBox cbInspectionTested;
        private System.Windows.Forms.ComboBox cbLensCam1;
        private System.Windows.Forms.ComboBox cbLensCam2;
        private System.Windows.Forms.ComboBox cbLensCam3;
        private System.Windows.Forms.ComboBox cbLicensesTested;
        private System.Windows.Forms.CheckBox cbNameplatesCreated;
        private System.Windows.Forms.CheckBox cbOffsetAdjusted;
        private System.Windows.Forms.CheckBox cbPCLabeled;
        private System.Windows.Forms.CheckBox cbPCRenamed;
        private System.Windows.Forms.ComboBox cbPC_GraphicCard;
        private System.Windows.Forms.CheckBox cbPDFCalibrationCompleted;
        private System.Windows.Forms.CheckBox cbPaddingDetermined;
        private System.Windows.Forms.CheckBox cbProjectSaved;
        private System.Windows.Forms.ComboBox cbResolution;
        private System.Windows.Forms.CheckBox cbReverseModeTested;
        private System.Windows.Forms.CheckBox cbScrewsControlled;
        private System.Windows.Forms.CheckBox cbSharpnessAdjusted;
        private System.Windows.Forms.CheckBox cbSoftwareUpdated;
        private System.Windows.Forms.ComboBox cbSourceTrigger;
        private System.Windows.Forms.CheckBox cbSystemInformationControlled;
        private System.Windows.Forms.ComboBox cbTS_Type;
        private System.Windows.Forms.CheckBox cbTabPlacementAdjusted;
        private System.Windows.Forms.CheckBox cbTestRun;
        private System.Windows.Forms.CheckBox cbTubeScanLabeled;
        private System.Windows.Forms.ColumnHeader chLicense;
        private System.Windows.Forms.ColumnHeader chLicenseValidity;
        private System.Windows.Forms.ColumnHeader chNewLicenseValidity;
        private System.Windows.Forms.ToolStripMenuItem checkRENLATIXConfigToolStripMenuItem;
        private System.Windows.Forms.CheckedListBox chkListAttachmentsTested;
        private System.Windows.Forms.CheckedListBox chkListLicensesTested;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ToolStripMenuItem createBackupToolStripMenuItem;
        private System.Windows.Forms.DateTimePicker dtpExpiryDate;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem getConnectedCamerasInformaionToolStripMenuItem;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox14;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.GroupBox groupCamera1;
        private System.Windows.Forms.GroupBox groupCamera2;
        private System.Windows.Forms.GroupBox groupCamera3;
        private System.Windows.Forms.GroupBox groupChecklistFinalCheck;
        private System.Windows.Forms.GroupBox groupChecklistHardwareInformation;
        private System.Windows.Forms.GroupBox groupChecklistSoftwareInformation;
        private System.Windows.Forms.GroupBox groupChecklistTubeScanCalibration;
        private System.Windows.Forms.GroupBox groupChecklistVisualControl;
        private System.Windows.Forms.GroupBox groupComponentsTested;
        private System.Windows.Forms.GroupBox groupExpiryDate;
        private System.Windows.Forms.GroupBox groupLicensesTested;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem installTubeScanToolStripMenuItem;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label100;
        private System.Windows.Forms.Label label101;
        private System.Windows.Forms.Label label102;
        private System.Windows.Forms.Label label103;
        private System.Windows.Forms.Label label104;
        private System.Windows.Forms.Label label105;
        private System.Windows.Forms.Label label106;
        private System.Windows.Forms.Label label107;
        private System.Windows.Forms.Label label108;
        private System.Windows.Forms.Label label109;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label110;
        private System.Windows.Forms.Label label111;
        private System.Windows.Forms.Label label112;
        private System.Windows.Forms.Label label113;
        private System.Windows.Forms.Label label114;
        private System.Windows.Forms.Label label115;
        private System.Windows.Forms.Label label116;
        private System.Windows.Forms.Label label117;
        private System.Windows.Forms.Label label118;
        private System.Windows.Forms.Label label119;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label120;
        private System.Windows.Forms.Label label121;
        private System.Windows.Forms.Label label122;
        private System.Windows.Forms.Label label123;
        private System.Windows.Forms.Label label124;
        private System.Windows.Forms.Label label125;
        private System.Windows.Forms.Label label126;
        private System.Windows.Forms.Label label127;
        private System.Windows.Forms.Label label128;
        private System.Windows.Forms.Label label129;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label130;
        private System.Windows.Forms.Label label131;
        private System.Windows.Forms.Label label132;
        private System.Windows.Forms.Label label133;
        private System.Windows.Forms.Label label134;
        private System.Windows.Forms.Label label135;
        private System.Windows.Forms.Label label136;
        private System.Windows.Forms.Label label137;
        private System.Windows.Forms.Label label138;
        private System.Windows.Forms.Label label139;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label140;
        private System.Windows.Forms.Label label141;
        private System.Windows.Forms.Label label142;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.Label label38;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.Label label46;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.Label label48;
        private System.Windows.Forms.Label label49;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label50;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.Label label52;
        private System.Windows.Forms.Label label53;
        private System.Windows.Forms.Label label54;
        private System.Windows.Forms.Label label55;
        private System.Windows.Forms.Label label56;
        private System.Windows.Forms.Label label57;
        private System.Windows.Forms.Label label58;
        private System.Windows.Forms.Label label59;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label60;
        private System.Windows.Forms.Label label61;
        private System.Windows.Forms.Label label62;
        private System.Windows.Forms.Label label63;
        private System.Windows.Forms.Label label64;
        private System.Windows.Forms.Label label65;
        private System.Windows.Forms.Label label66;
        private System.Windows.Forms.Label label67;
        private System.Windows.Forms.Label label68;
        private System.Windows.Forms.Label label69;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label70;
        private System.Windows.Forms.Label label71;
        private System.Windows.Forms.Label label72;
        private System.Windows.Forms.Label label73;
        private System.Windows.Forms.Label label74;
        private System.Windows.Forms.Label label75;
        private System.Windows.Forms.Label label76;
        private System.Windows.Forms.Label label77;
        private System.Windows.Forms.Label label78;
        private System.Windows.Forms.Label label79;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label80;
        private System.Windows.Forms.Label label81;
        private System.Windows.Forms.Label label82;
        private System.Windows.Forms.Label label83;
        private System.Windows.Forms.Label label84;
        private System.Windows.Forms.Label label85;
        private System.Windows.Forms.Label label86;
        private System.Windows.Forms.Label label87;
        private System.Windows.Forms.Label label88;
        private System.Windows.Forms.Label label89;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label90;
        private System.Windows.Forms.Label label91;
        private System.Windows.Forms.Label label92;
        private System.Windows.Forms.Label label93;
        private System.Windows.Forms.Label label94;
        private System.Windows.Forms.Label label95;
        private System.Windows.Forms.Label label96;
        private System.Windows.Forms.Label label97;
        private System.Windows.Forms.Label label98;
        private System.Windows.Forms.Label label99;
        private System.Windows.Forms.ToolStripStatusLabel labelStatusComments;
        private System.Windows.Forms.ToolStripStatusLabel lbConnectedToNetwork;
        private System.Windows.Forms.ToolStripStatusLabel lbRedoComments;
        private System.Windows.Forms.ToolStripStatusLabel lbStatusFileOrderPDF;
        private System.Windows.Forms.ToolStripStatusLabel lbUndoComments;
        private System.Windows.Forms.ListBox listAttachmentsEl;
        private System.Windows.Forms.ListBox listAttachmentsMech;
        private System.Windows.Forms.ListView lvLicenses;
        private System.Windows.Forms.ListView lvTestRun;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem miLoadBackup;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Panel panel_TSMainSettings;
        private System.Windows.Forms.ToolStripMenuItem releaseHistoryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveTubeScanBackUpToServerToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.StatusStrip statusStrip2;
        private System.Windows.Forms.TabPage tabAttachments;
        private System.Windows.Forms.TabControl tabBody;
        private System.Windows.Forms.TabPage tabComments;
        private System.Windows.Forms.TabPage tabHardwareInformation;
        private System.Windows.Forms.TabControl tabHeader;
        private System.Windows.Forms.TabPage tabLicenses;
        private System.Windows.Forms.TabPage tabProjectInformation;
        private System.Windows.Forms.TabPage tabSoftwareInformation;
        private System.Windows.Forms.TabPage tabTestData;
        private System.Windows.Forms.TabPage tabTubeScanCalibration;
        private System.Windows.Forms.TabPage tabVisualControl;
        private System.Windows.Forms.TabPage tabtFinalCheck;
        private System.Windows.Forms.TextBox tbAOINormalX;
        private System.Windows.Forms.TextBox tbAOINormalY;
        private System.Windows.Forms.TextBox tbAnalogGainNormalCam1;
        private System.Windows.Forms.TextBox tbAnalogGainNormalCam2;
        private System.Windows.Forms.TextBox tbAnalogGainNormalCam3;
        private System.Windows.Forms.TextBox tbAnalogGainRefBrCam1;
        private System.Windows.Forms.TextBox tbAnalogGainRefBrCam2;
        private System.Windows.Forms.TextBox tbAnalogGainRefBrCam3;
        private System.Windows.Forms.TextBox tbBIOSVersion;
        private System.Windows.Forms.TextBox tbCPU;
        private System.Windows.Forms.TextBox tbCamModelCam1;
        private System.Windows.Forms.TextBox tbCamModelCam2;
        private System.Windows.Forms.TextBox tbCamModelCam3;
        private System.Windows.Forms.TextBox tbCamera1SN;
        private System.Windows.Forms.TextBox tbCamera2SN;
        private System.Windows.Forms.TextBox tbCamera3SN;
        private System.Windows.Forms.RichTextBox tbComments;
        private System.Windows.Forms.TextBox tbCompFactorNormal;
        private System.Windows.Forms.TextBox tbCompFactorReflective;
        private System.Windows.Forms.TextBox tbCompFactorReflectiveBright;
        private System.Windows.Forms.TextBox tbComputerDescription;
        private System.Windows.Forms.TextBox tbComputerName;
        private System.Windows.Forms.TextBox tbCustomer;
        private System.Windows.Forms.TextBox tbDigitalGainNormalCam1;
        private System.Windows.Forms.TextBox tbDigitalGainNormalCam2;
        private System.Windows.Forms.TextBox tbDigitalGainNormalCam3;
        private System.Windows.Forms.TextBox tbDigitalGainRefBrCam1;
        private System.Windows.Forms.TextBox tbDigitalGainRefBrCam2;
        private System.Windows.Forms.TextBox tbDigitalGainRefBrCam3;
        private System.Windows.Forms.TextBox tbEditor;
        private System.Windows.Forms.TextBox tbEncoderOffsetNormal;
        private System.Windows.Forms.TextBox tbEncoderOffsetReflective;
        private System.Windows.Forms.TextBox tbEncoderOffsetReflectiveBright;
        private System.Windows.Forms.TextBox tbExpiryDays;
        private System.Windows.Forms.TextBox tbFDNormalCam1;
        private System.Windows.Forms.TextBox tbFOV;
        private System.Windows.Forms.TextBox tbFrameworkVersion;
        private System.Windows.Forms.TextBox tbGlobalOffsetNormal;
        private System.Windows.Forms.TextBox tbGlobalOffsetRefBr;
        private System.Windows.Forms.TextBox tbGlobalOffsetReflective;
        private System.Windows.Forms.TextBox tbIDS;
        private System.Windows.Forms.TextBox tbInspectionControlledBy;
        private System.Windows.Forms.TextBox tbMV;
        private System.Windows.Forms.TextBox tbMatroxLibVersion;
        private System.Windows.Forms.TextBox tbMonitor21ANr;
        private System.Windows.Forms.TextBox tbMonitor21SN;
        private System.Windows.Forms.TextBox tbMonitor32ANr;
        private System.Windows.Forms.TextBox tbMonitor32SN;
        private System.Windows.Forms.TextBox tbOffsetCam1Normal;
        private System.Windows.Forms.TextBox tbOffsetCam1RefBr;
        private System.Windows.Forms.TextBox tbOffsetCam2Normal;
        private System.Windows.Forms.TextBox tbOffsetCam2RefBr;
        private System.Windows.Forms.TextBox tbOffsetCam3Normal;
        private System.Windows.Forms.TextBox tbOffsetCam3RefBr;
        private System.Windows.Forms.TextBox tbPCModel;
        private System.Windows.Forms.TextBox tbPCRam;
        private System.Windows.Forms.TextBox tbPCServiceTag;
        private System.Windows.Forms.TextBox tbPC_Additional;
        private System.Windows.Forms.TextBox tbPC_PNR;
        private System.Windows.Forms.TextBox tbPaddingLeftCam1;
        private System.Windows.Forms.TextBox tbPaddingLeftCam2;
        private System.Windows.Forms.TextBox tbPaddingLeftCam3;
        private System.Windows.Forms.TextBox tbPaddingLeftReflBrightCam1;
        private System.Windows.Forms.TextBox tbPaddingLeftReflBrightCam2;
        private System.Windows.Forms.TextBox tbPaddingLeftReflBrightCam3;
        private System.Windows.Forms.TextBox tbPaddingLeftReflectiveCam1;
        private System.Windows.Forms.TextBox tbPaddingLeftReflectiveCam2;
        private System.Windows.Forms.TextBox tbPaddingLeftReflectiveCam3;
        private System.Windows.Forms.TextBox tbPaddingRightCam1;
        private System.Windows.Forms.TextBox tbPaddingRightCam2;
        private System.Windows.Forms.TextBox tbPaddingRightCam3;
        private System.Windows.Forms.TextBox tbPaddingRightReflBrightCam1;
        private System.Windows.Forms.TextBox tbPaddingRightReflBrightCam2;
        private System.Windows.Forms.TextBox tbPaddingRightReflBrightCam3;
        private System.Windows.Forms.TextBox tbPaddingRightReflectiveCam1;
        private System.Windows.Forms.TextBox tbPaddingRightReflectiveCam2;
        private System.Windows.Forms.TextBox tbPaddingRightReflectiveCam3;
        private System.Windows.Forms.TextBox tbProjectNumber;
        private System.Windows.Forms.TextBox tbStripeOffsetCam1;
        private System.Windows.Forms.TextBox tbStripeOffsetCam2;
        private System.Windows.Forms.TextBox tbStripeOffsetCam3;
        private System.Windows.Forms.TextBox tbSubSamplingHorizontal;
        private System.Windows.Forms.TextBox tbSubSamplingVertical;
        private System.Windows.Forms.TextBox tbTSVersion;
        private System.Windows.Forms.TextBox tbTS_Errors;
        private System.Windows.Forms.TextBox tbTS_SN;
        private System.Windows.Forms.TextBox tbTeamViewerID;
        private System.Windows.Forms.TextBox tbTimerDelayNormalCam1;
        private System.Windows.Forms.TextBox tbTimerDelayNormalCam2;
        private System.Windows.Forms.TextBox tbTimerDelayNormalCam3;
        private System.Windows.Forms.TextBox tbTimerDelayRefBrCam1;
        private System.Windows.Forms.TextBox tbTimerDelayRefBrCam2;
        private System.Windows.Forms.TextBox tbTimerDelayRefBrCam3;
        private System.Windows.Forms.TextBox tbTouchSN;
        private System.Windows.Forms.TextBox tbTouchTNr;
        private System.Windows.Forms.TextBox tbTubeScanWidthMM;
        private System.Windows.Forms.TextBox tbVisualControlBy;
        private System.Windows.Forms.TextBox tbWindowsVersion;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.CB_BIOS_Settings = new System.Windows.Forms.ComboBox();
            this.CB_EdgeTolerant = new System.Windows.Forms.ComboBox();
            this.CB_Encoderresolution = new System.Windows.Forms.ComboBox();
            this.CB_ISO_Ground = new System.Windows.Forms.ComboBox();
            this.CB_ISO_V24 = new System.Windows.Forms.ComboBox();
            this.CB_RAM_FullInformation = new System.Windows.Forms.ComboBox();
            this.CHK_USB_Dongle_Activated = new System.Windows.Forms.CheckBox();
            this.GB_AdditionalTS_Settings = new System.Windows.Forms.GroupBox();
            this.GB_AttachmentsEl = new System.Windows.Forms.GroupBox();
            this.GB_InstalledSoftware = new System.Windows.Forms.GroupBox();
            this.GB_Monitor1 = new System.Windows.Forms.GroupBox();
            this.GB_Monitor2 = new System.Windows.Forms.GroupBox();
            this.GB_Monitors = new System.Windows.Forms.GroupBox();
            this.GB_PC_Information = new System.Windows.Forms.GroupBox();
            this.GB_QLINKNAS = new System.Windows.Forms.GroupBox();
            this.GB_ScanModeSettings = new System.Windows.Forms.GroupBox();
            this.GB_SelectededLicenses = new System.Windows.Forms.GroupBox();
            this.GB_TouchMonitor = new System.Windows.Forms.GroupBox();
            this.GB_UPS = new System.Windows.Forms.GroupBox();
            this.GB_USB_Dongle = new System.Windows.Forms.GroupBox();
            this.PanelComments = new System.Windows.Forms.Panel();
            this.TB_APCVersion = new System.Windows.Forms.TextBox();
            this.TB_APO_Nr = new System.Windows.Forms.TextBox();
            this.TB_ASO_Nr = new System.Windows.Forms.TextBox();
            this.TB_ComentsHidden = new System.Windows.Forms.TextBox();
            this.TB_CommentsLine = new System.Windows.Forms.TextBox();
            this.TB_ControllerFirmware = new System.Windows.Forms.TextBox();
            this.TB_ControllerVersion = new System.Windows.Forms.TextBox();
            this.TB_DestinationCountry = new System.Windows.Forms.TextBox();
            this.TB_FirmwareCam1 = new System.Windows.Forms.TextBox();
            this.TB_FirmwareCam2 = new System.Windows.Forms.TextBox();
            this.TB_FirmwareCam3 = new System.Windows.Forms.TextBox();
            this.TB_LicenceIDs = new System.Windows.Forms.TextBox();
            this.TB_MonitorMonitor1Model = new System.Windows.Forms.TextBox();
            this.TB_MonitorMonitor2Model = new System.Windows.Forms.TextBox();
            this.TB_MonitorTouchMonitorModel = new System.Windows.Forms.TextBox();
            this.TB_NASModel = new System.Windows.Forms.TextBox();
            this.TB_NASNNr = new System.Windows.Forms.TextBox();
            this.TB_NASSN = new System.Windows.Forms.TextBox();
            this.TB_NVIDIA = new System.Windows.Forms.TextBox();
            this.TB_RelaisCount = new System.Windows.Forms.TextBox();
            this.TB_SharpnessControlledBy = new System.Windows.Forms.TextBox();
            this.TB_TubeScanPaddingLeftCam1MM = new System.Windows.Forms.TextBox();
            this.TB_TubeScanPaddingLeftCam2MM = new System.Windows.Forms.TextBox();
            this.TB_TubeScanPaddingLeftCam3MM = new System.Windows.Forms.TextBox();
            this.TB_TubeScanPaddingRightCam1MM = new System.Windows.Forms.TextBox();
            this.TB_TubeScanPaddingRightCam2MM = new System.Windows.Forms.TextBox();
            this.TB_TubeScanPaddingRightCam3MM = new System.Windows.Forms.TextBox();
            this.TB_UPSModel = new System.Windows.Forms.TextBox();
            this.TB_UPSSN = new System.Windows.Forms.TextBox();
            this.TB_UPSUNr = new System.Windows.Forms.TextBox();
            this.TB_USB_Dongle_SN = new System.Windows.Forms.TextBox();
            this.TB_VC_RedistVersion = new System.Windows.Forms.TextBox();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btnChangeDateTime = new System.Windows.Forms.Button();
            this.btnChangeExpiryDate = new System.Windows.Forms.Button();
            this.btnCheckAllFields = new System.Windows.Forms.Button();
            this.btnCheckLicense = new System.Windows.Forms.Button();
            this.btnCreateProject = new System.Windows.Forms.Button();
            this.btnDisabled = new System.Windows.Forms.Button();
            this.btnFinalize = new System.Windows.Forms.Button();
            this.btnGetComputerInformation = new System.Windows.Forms.Button();
            this.btnGetFirmwareCam1 = new System.Windows.Forms.Button();
            this.btnGetFirmwareCam2 = new System.Windows.Forms.Button();
            this.btnGetFirmwareCam3 = new System.Windows.Forms.Button();
            this.btnGetInformation = new System.Windows.Forms.Button();
            this.btnGetLicenses = new System.Windows.Forms.Button();
            this.btnGetMonitorInformation = new System.Windows.Forms.Button();
            this.btnGetRamInfo = new System.Windows.Forms.Button();
            this.btnGetSoftwareInformation = new System.Windows.Forms.Button();
            this.btnGetTeamViewerId = new System.Windows.Forms.Button();
            this.btnLoadProject = new System.Windows.Forms.Button();
            this.btnOpenPDFImage = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnReloadFFC = new System.Windows.Forms.Button();
            this.btnRenamePC = new System.Windows.Forms.Button();
            this.btnSaveDataToFile = new System.Windows.Forms.Button();
            this.btnSaveLicense = new System.Windows.Forms.Button();
            this.btnSaveToRENLATIXConfig = new System.Windows.Forms.Button();
            this.btnSelectTSType = new System.Windows.Forms.Button();
            this.btnStartDellBiosTool = new System.Windows.Forms.Button();
            this.btnSystemInformation = new System.Windows.Forms.Button();
            this.btnTypenschild = new System.Windows.Forms.Button();
            this.btnUnlimited = new System.Windows.Forms.Button();
            this.btn_GetBiosSettings = new System.Windows.Forms.Button();
            this.btn_ReloadEncoderSettings = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.button10 = new System.Windows.Forms.Button();
            this.button11 = new System.Windows.Forms.Button();
            this.button12 = new System.Windows.Forms.Button();
            this.button13 = new System.Windows.Forms.Button();
            this.button14 = new System.Windows.Forms.Button();
            this.button15 = new System.Windows.Forms.Button();
            this.button16 = new System.Windows.Forms.Button();
            this.button17 = new System.Windows.Forms.Button();
            this.button18 = new System.Windows.Forms.Button();
            this.button19 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button20 = new System.Windows.Forms.Button();
            this.button21 = new System.Windows.Forms.Button();
            this.button22 = new System.Windows.Forms.Button();
            this.button23 = new System.Windows.Forms.Button();
            this.button24 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button5 = new System.Windows.Forms.Button();
            this.button6 = new System.Windows.Forms.Button();
            this.button7 = new System.Windows.Forms.Button();
            this.button9 = new System.Windows.Forms.Button();
            this.cbAOIAdjusted = new System.Windows.Forms.CheckBox();
            this.cbAttachementsListEl = new System.Windows.Forms.ComboBox();
            this.cbAttachementsListMech = new System.Windows.Forms.ComboBox();
            this.cbCalibrationReportCreated = new System.Windows.Forms.CheckBox();
            this.cbCameraCount = new System.Windows.Forms.ComboBox();
            this.cbComponentsTested = new System.Windows.Forms.ComboBox();
            this.cbConfigProgSaved = new System.Windows.Forms.CheckBox();
            this.cbCoverLabelled = new System.Windows.Forms.CheckBox();
            this.cbCoverScrewed = new System.Windows.Forms.CheckBox();
            this.cbDateTimeChanged = new System.Windows.Forms.CheckBox();
            this.cbDellConfigurationCreated = new System.Windows.Forms.CheckBox();
            this.cbENCOffsetAdjusted = new System.Windows.Forms.CheckBox();
            this.cbESDMeasurement = new System.Windows.Forms.CheckBox();
            this.cbExtRingCam1 = new System.Windows.Forms.ComboBox();
            this.cbExtRingCam2 = new System.Windows.Forms.ComboBox();
            this.cbExtRingCam3 = new System.Windows.Forms.ComboBox();
            this.cbFFCCreated = new System.Windows.Forms.CheckBox();
            this.cbFolderCleaned = new System.Windows.Forms.CheckBox();
            this.cbFoundLicenseFile = new System.Windows.Forms.CheckBox();
            this.cbGainAdjusted = new System.Windows.Forms.CheckBox();
            this.cbGlobalOffsetAdjusted = new System.Windows.Forms.CheckBox();
            this.cbHDD = new System.Windows.Forms.ComboBox();
            this.cbHasBackLight1 = new System.Windows.Forms.ComboBox();
            this.cbHasContourLight = new System.Windows.Forms.ComboBox();
            this.cbHasMirror = new System.Windows.Forms.ComboBox();
            this.cbHasUVLight = new System.Windows.Forms.ComboBox();
            this.cbIO_Test_Ok = new System.Windows.Forms.CheckBox();
            this.cbInspectionTested = new System.Windows.Forms.CheckBox();
            this.cbLensCam1 = new System.Windows.Forms.ComboBox();
            this.cbLensCam2 = new System.Windows.Forms.ComboBox();
            this.cbLensCam3 = new System.Windows.Forms.ComboBox();
            this.cbLicensesTested = new System.Windows.Forms.ComboBox();
            this.cbNameplatesCreated = new System.Windows.Forms.CheckBox();
            this.cbOffsetAdjusted = new System.Windows.Forms.CheckBox();
            this.cbPCLabeled = new System.Windows.Forms.CheckBox();
            this.cbPCRenamed = new System.Windows.Forms.CheckBox();
            this.cbPC_GraphicCard = new System.Windows.Forms.ComboBox();
            this.cbPDFCalibrationCompleted = new System.Windows.Forms.CheckBox();
            this.cbPaddingDetermined = new System.Windows.Forms.CheckBox();
            this.cbProjectSaved = new System.Windows.Forms.CheckBox();
            this.cbResolution = new System.Windows.Forms.ComboBox();
            this.cbReverseModeTested = new System.Windows.Forms.CheckBox();
            this.cbScrewsControlled = new System.Windows.Forms.CheckBox();
            this.cbSharpnessAdjusted = new System.Windows.Forms.CheckBox();
            this.cbSoftwareUpdated = new System.Windows.Forms.CheckBox();
            this.cbSourceTrigger = new System.Windows.Forms.ComboBox();
            this.cbSystemInformationControlled = new System.Windows.Forms.CheckBox();
            this.cbTS_Type = new System.Windows.Forms.ComboBox();
            this.cbTabPlacementAdjusted = new System.Windows.Forms.CheckBox();
            this.cbTestRun = new System.Windows.Forms.CheckBox();
            this.cbTubeScanLabeled = new System.Windows.Forms.CheckBox();
            this.chLicense = new System.Windows.Forms.ColumnHeader();
            this.chLicenseValidity = new System.Windows.Forms.ColumnHeader();
            this.chNewLicenseValidity = new System.Windows.Forms.ColumnHeader();
            this.checkRENLATIXConfigToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.chkListAttachmentsTested = new System.Windows.Forms.CheckedListBox();
            this.chkListLicensesTested = new System.Windows.Forms.CheckedListBox();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.createBackupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dtpExpiryDate = new System.Windows.Forms.DateTimePicker();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.getConnectedCamerasInformaionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox14 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.groupCamera1 = new System.Windows.Forms.GroupBox();
            this.groupCamera2 = new System.Windows.Forms.GroupBox();
            this.groupCamera3 = new System.Windows.Forms.GroupBox();
            this.groupChecklistFinalCheck = new System.Windows.Forms.GroupBox();
            this.groupChecklistHardwareInformation = new System.Windows.Forms.GroupBox();
            this.groupChecklistSoftwareInformation = new System.Windows.Forms.GroupBox();
            this.groupChecklistTubeScanCalibration = new System.Windows.Forms.GroupBox();
            this.groupChecklistVisualControl = new System.Windows.Forms.GroupBox();
            this.groupComponentsTested = new System.Windows.Forms.GroupBox();
            this.groupExpiryDate = new System.Windows.Forms.GroupBox();
            this.groupLicensesTested = new System.Windows.Forms.GroupBox();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.installTubeScanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label100 = new System.Windows.Forms.Label();
            this.label101 = new System.Windows.Forms.Label();
            this.label102 = new System.Windows.Forms.Label();
            this.label103 = new System.Windows.Forms.Label();
            this.label104 = new System.Windows.Forms.Label();
            this.label105 = new System.Windows.Forms.Label();
            this.label106 = new System.Windows.Forms.Label();
            this.label107 = new System.Windows.Forms.Label();
            this.label108 = new System.Windows.Forms.Label();
            this.label109 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label110 = new System.Windows.Forms.Label();
            this.label111 = new System.Windows.Forms.Label();
            this.label112 = new System.Windows.Forms.Label();
            this.label113 = new System.Windows.Forms.Label();
            this.label114 = new System.Windows.Forms.Label();
            this.label115 = new System.Windows.Forms.Label();
            this.label116 = new System.Windows.Forms.Label();
            this.label117 = new System.Windows.Forms.Label();
            this.label118 = new System.Windows.Forms.Label();
            this.label119 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label120 = new System.Windows.Forms.Label();
            this.label121 = new System.Windows.Forms.Label();
            this.label122 = new System.Windows.Forms.Label();
            this.label123 = new System.Windows.Forms.Label();
            this.label124 = new System.Windows.Forms.Label();
            this.label125 = new System.Windows.Forms.Label();
            this.label126 = new System.Windows.Forms.Label();
            this.label127 = new System.Windows.Forms.Label();
            this.label128 = new System.Windows.Forms.Label();
            this.label129 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label130 = new System.Windows.Forms.Label();
            this.label131 = new System.Windows.Forms.Label();
            this.label132 = new System.Windows.Forms.Label();
            this.label133 = new System.Windows.Forms.Label();
            this.label134 = new System.Windows.Forms.Label();
            this.label135 = new System.Windows.Forms.Label();
            this.label136 = new System.Windows.Forms.Label();
            this.label137 = new System.Windows.Forms.Label();
            this.label138 = new System.Windows.Forms.Label();
            this.label139 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label140 = new System.Windows.Forms.Label();
            this.label141 = new System.Windows.Forms.Label();
            this.label142 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.label26 = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.label28 = new System.Windows.Forms.Label();
            this.label29 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.label31 = new System.Windows.Forms.Label();
            this.label32 = new System.Windows.Forms.Label();
            this.label33 = new System.Windows.Forms.Label();
            this.label34 = new System.Windows.Forms.Label();
            this.label35 = new System.Windows.Forms.Label();
            this.label36 = new System.Windows.Forms.Label();
            this.label37 = new System.Windows.Forms.Label();
            this.label38 = new System.Windows.Forms.Label();
            this.label39 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label40 = new System.Windows.Forms.Label();
            this.label41 = new System.Windows.Forms.Label();
            this.label42 = new System.Windows.Forms.Label();
            this.label43 = new System.Windows.Forms.Label();
            this.label44 = new System.Windows.Forms.Label();
            this.label45 = new System.Windows.Forms.Label();
            this.label46 = new System.Windows.Forms.Label();
            this.label47 = new System.Windows.Forms.Label();
            this.label48 = new System.Windows.Forms.Label();
            this.label49 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label50 = new System.Windows.Forms.Label();
            this.label51 = new System.Windows.Forms.Label();
            this.label52 = new System.Windows.Forms.Label();
            this.label53 = new System.Windows.Forms.Label();
            this.label54 = new System.Windows.Forms.Label();
            this.label55 = new System.Windows.Forms.Label();
            this.label56 = new System.Windows.Forms.Label();
            this.label57 = new System.Windows.Forms.Label();
            this.label58 = new System.Windows.Forms.Label();
            this.label59 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label60 = new System.Windows.Forms.Label();
            this.label61 = new System.Windows.Forms.Label();
            this.label62 = new System.Windows.Forms.Label();
            this.label63 = new System.Windows.Forms.Label();
            this.label64 = new System.Windows.Forms.Label();
            this.label65 = new System.Windows.Forms.Label();
            this.label66 = new System.Windows.Forms.Label();
            this.label67 = new System.Windows.Forms.Label();
            this.label68 = new System.Windows.Forms.Label();
            this.label69 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label70 = new System.Windows.Forms.Label();
            this.label71 = new System.Windows.Forms.Label();
            this.label72 = new System.Windows.Forms.Label();
            this.label73 = new System.Windows.Forms.Label();
            this.label74 = new System.Windows.Forms.Label();
            this.label75 = new System.Windows.Forms.Label();
            this.label76 = new System.Windows.Forms.Label();
            this.label77 = new System.Windows.Forms.Label();
            this.label78 = new System.Windows.Forms.Label();
            this.label79 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label80 = new System.Windows.Forms.Label();
            this.label81 = new System.Windows.Forms.Label();
            this.label82 = new System.Windows.Forms.Label();
            this.label83 = new System.Windows.Forms.Label();
            this.label84 = new System.Windows.Forms.Label();
            this.label85 = new System.Windows.Forms.Label();
            this.label86 = new System.Windows.Forms.Label();
            this.label87 = new System.Windows.Forms.Label();
            this.label88 = new System.Windows.Forms.Label();
            this.label89 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label90 = new System.Windows.Forms.Label();
            this.label91 = new System.Windows.Forms.Label();
            this.label92 = new System.Windows.Forms.Label();
            this.label93 = new System.Windows.Forms.Label();
            this.label94 = new System.Windows.Forms.Label();
            this.label95 = new System.Windows.Forms.Label();
            this.label96 = new System.Windows.Forms.Label();
            this.label97 = new System.Windows.Forms.Label();
            this.label98 = new System.Windows.Forms.Label();
            this.label99 = new System.Windows.Forms.Label();
            this.labelStatusComments = new System.Windows.Forms.ToolStripStatusLabel();
            this.lbConnectedToNetwork = new System.Windows.Forms.ToolStripStatusLabel();
            this.lbRedoComments = new System.Windows.Forms.ToolStripStatusLabel();
            this.lbStatusFileOrderPDF = new System.Windows.Forms.ToolStripStatusLabel();
            this.lbUndoComments = new System.Windows.Forms.ToolStripStatusLabel();
            this.listAttachmentsEl = new System.Windows.Forms.ListBox();
            this.listAttachmentsMech = new System.Windows.Forms.ListBox();
            this.lvLicenses = new System.Windows.Forms.ListView();
            this.lvTestRun = new System.Windows.Forms.ListView();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.miLoadBackup = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.panel_TSMainSettings = new System.Windows.Forms.Panel();
            this.releaseHistoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveTubeScanBackUpToServerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.statusStrip2 = new System.Windows.Forms.StatusStrip();
            this.tabAttachments = new System.Windows.Forms.TabPage();
            this.tabBody = new System.Windows.Forms.TabControl();
            this.tabComments = new System.Windows.Forms.TabPage();
            this.tabHardwareInformation = new System.Windows.Forms.TabPage();
            this.tabHeader = new System.Windows.Forms.TabControl();
            this.tabLicenses = new System.Windows.Forms.TabPage();
            this.tabProjectInformation = new System.Windows.Forms.TabPage();
            this.tabSoftwareInformation = new System.Windows.Forms.TabPage();
            this.tabTestData = new System.Windows.Forms.TabPage();
            this.tabTubeScanCalibration = new System.Windows.Forms.TabPage();
            this.tabVisualControl = new System.Windows.Forms.TabPage();
            this.tabtFinalCheck = new System.Windows.Forms.TabPage();
            this.tbAOINormalX = new System.Windows.Forms.TextBox();
            this.tbAOINormalY = new System.Windows.Forms.TextBox();
            this.tbAnalogGainNormalCam1 = new System.Windows.Forms.TextBox();
            this.tbAnalogGainNormalCam2 = new System.Windows.Forms.TextBox();
            this.tbAnalogGainNormalCam3 = new System.Windows.Forms.TextBox();
            this.tbAnalogGainRefBrCam1 = new System.Windows.Forms.TextBox();
            this.tbAnalogGainRefBrCam2 = new System.Windows.Forms.TextBox();
            this.tbAnalogGainRefBrCam3 = new System.Windows.Forms.TextBox();
            this.tbBIOSVersion = new System.Windows.Forms.TextBox();
            this.tbCPU = new System.Windows.Forms.TextBox();
            this.tbCamModelCam1 = new System.Windows.Forms.TextBox();
            this.tbCamModelCam2 = new System.Windows.Forms.TextBox();
            this.tbCamModelCam3 = new System.Windows.Forms.TextBox();
            this.tbCamera1SN = new System.Windows.Forms.TextBox();
            this.tbCamera2SN = new System.Windows.Forms.TextBox();
            this.tbCamera3SN = new System.Windows.Forms.TextBox();
            this.tbComments = new System.Windows.Forms.RichTextBox();
            this.tbCompFactorNormal = new System.Windows.Forms.TextBox();
            this.tbCompFactorReflective = new System.Windows.Forms.TextBox();
            this.tbCompFactorReflectiveBright = new System.Windows.Forms.TextBox();
            this.tbComputerDescription = new System.Windows.Forms.TextBox();
            this.tbComputerName = new System.Windows.Forms.TextBox();
            this.tbCustomer = new System.Windows.Forms.TextBox();
            this.tbDigitalGainNormalCam1 = new System.Windows.Forms.TextBox();
            this.tbDigitalGainNormalCam2 = new System.Windows.Forms.TextBox();
            this.tbDigitalGainNormalCam3 = new System.Windows.Forms.TextBox();
            this.tbDigitalGainRefBrCam1 = new System.Windows.Forms.TextBox();
            this.tbDigitalGainRefBrCam2 = new System.Windows.Forms.TextBox();
            this.tbDigitalGainRefBrCam3 = new System.Windows.Forms.TextBox();
            this.tbEditor = new System.Windows.Forms.TextBox();
            this.tbEncoderOffsetNormal = new System.Windows.Forms.TextBox();
            this.tbEncoderOffsetReflective = new System.Windows.Forms.TextBox();
            this.tbEncoderOffsetReflectiveBright = new System.Windows.Forms.TextBox();
            this.tbExpiryDays = new System.Windows.Forms.TextBox();
            this.tbFDNormalCam1 = new System.Windows.Forms.TextBox();
            this.tbFOV = new System.Windows.Forms.TextBox();
            this.tbFrameworkVersion = new System.Windows.Forms.TextBox();
            this.tbGlobalOffsetNormal = new System.Windows.Forms.TextBox();
            this.tbGlobalOffsetRefBr = new System.Windows.Forms.TextBox();
            this.tbGlobalOffsetReflective = new System.Windows.Forms.TextBox();
            this.tbIDS = new System.Windows.Forms.TextBox();
            this.tbInspectionControlledBy = new System.Windows.Forms.TextBox();
            this.tbMV = new System.Windows.Forms.TextBox();
            this.tbMatroxLibVersion = new System.Windows.Forms.TextBox();
            this.tbMonitor21ANr = new System.Windows.Forms.TextBox();
            this.tbMonitor21SN = new System.Windows.Forms.TextBox();
            this.tbMonitor32ANr = new System.Windows.Forms.TextBox();
            this.tbMonitor32SN = new System.Windows.Forms.TextBox();
            this.tbOffsetCam1Normal = new System.Windows.Forms.TextBox();
            this.tbOffsetCam1RefBr = new System.Windows.Forms.TextBox();
            this.tbOffsetCam2Normal = new System.Windows.Forms.TextBox();
            this.tbOffsetCam2RefBr = new System.Windows.Forms.TextBox();
            this.tbOffsetCam3Normal = new System.Windows.Forms.TextBox();
            this.tbOffsetCam3RefBr = new System.Windows.Forms.TextBox();
            this.tbPCModel = new System.Windows.Forms.TextBox();
            this.tbPCRam = new System.Windows.Forms.TextBox();
            this.tbPCServiceTag = new System.Windows.Forms.TextBox();
            this.tbPC_Additional = new System.Windows.Forms.TextBox();
            this.tbPC_PNR = new System.Windows.Forms.TextBox();
            this.tbPaddingLeftCam1 = new System.Windows.Forms.TextBox();
            this.tbPaddingLeftCam2 = new System.Windows.Forms.TextBox();
            this.tbPaddingLeftCam3 = new System.Windows.Forms.TextBox();
            this.tbPaddingLeftReflBrightCam1 = new System.Windows.Forms.TextBox();
            this.tbPaddingLeftReflBrightCam2 = new System.Windows.Forms.TextBox();
            this.tbPaddingLeftReflBrightCam3 = new System.Windows.Forms.TextBox();
            this.tbPaddingLeftReflectiveCam1 = new System.Windows.Forms.TextBox();
            this.tbPaddingLeftReflectiveCam2 = new System.Windows.Forms.TextBox();
            this.tbPaddingLeftReflectiveCam3 = new System.Windows.Forms.TextBox();
            this.tbPaddingRightCam1 = new System.Windows.Forms.TextBox();
            this.tbPaddingRightCam2 = new System.Windows.Forms.TextBox();
            this.tbPaddingRightCam3 = new System.Windows.Forms.TextBox();
            this.tbPaddingRightReflBrightCam1 = new System.Windows.Forms.TextBox();
            this.tbPaddingRightReflBrightCam2 = new System.Windows.Forms.TextBox();
            this.tbPaddingRightReflBrightCam3 = new System.Windows.Forms.TextBox();
            this.tbPaddingRightReflectiveCam1 = new System.Windows.Forms.TextBox();
            this.tbPaddingRightReflectiveCam2 = new System.Windows.Forms.TextBox();
            this.tbPaddingRightReflectiveCam3 = new System.Windows.Forms.TextBox();
            this.tbProjectNumber = new System.Windows.Forms.TextBox();
            this.tbStripeOffsetCam1 = new System.Windows.Forms.TextBox();
            this.tbStripeOffsetCam2 = new System.Windows.Forms.TextBox();
            this.tbStripeOffsetCam3 = new System.Windows.Forms.TextBox();
            this.tbSubSamplingHorizontal = new System.Windows.Forms.TextBox();
            this.tbSubSamplingVertical = new System.Windows.Forms.TextBox();
            this.tbTSVersion = new System.Windows.Forms.TextBox();
            this.tbTS_Errors = new System.Windows.Forms.TextBox();
            this.tbTS_SN = new System.Windows.Forms.TextBox();
            this.tbTeamViewerID = new System.Windows.Forms.TextBox();
            this.tbTimerDelayNormalCam1 = new System.Windows.Forms.TextBox();
            this.tbTimerDelayNormalCam2 = new System.Windows.Forms.TextBox();
            this.tbTimerDelayNormalCam3 = new System.Windows.Forms.TextBox();
            this.tbTimerDelayRefBrCam1 = new System.Windows.Forms.TextBox();
            this.tbTimerDelayRefBrCam2 = new System.Windows.Forms.TextBox();
            this.tbTimerDelayRefBrCam3 = new System.Windows.Forms.TextBox();
            this.tbTouchSN = new System.Windows.Forms.TextBox();
            this.tbTouchTNr = new System.Windows.Forms.TextBox();
            this.tbTubeScanWidthMM = new System.Windows.Forms.TextBox();
            this.tbVisualControlBy = new System.Windows.Forms.TextBox();
            this.tbWindowsVersion = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.tabBody.SuspendLayout();
            this.tabHardwareInformation.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.GB_USB_Dongle.SuspendLayout();
            this.GB_QLINKNAS.SuspendLayout();
            this.GB_UPS.SuspendLayout();
            this.GB_Monitors.SuspendLayout();
            this.GB_Monitor2.SuspendLayout();
            this.GB_Monitor1.SuspendLayout();
            this.GB_TouchMonitor.SuspendLayout();
            this.groupChecklistHardwareInformation.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.GB_PC_Information.SuspendLayout();
            this.tabSoftwareInformation.SuspendLayout();
            this.groupChecklistSoftwareInformation.SuspendLayout();
            this.GB_InstalledSoftware.SuspendLayout();
            this.tabLicenses.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.GB_SelectededLicenses.SuspendLayout();
            this.groupExpiryDate.SuspendLayout();
            this.tabTubeScanCalibration.SuspendLayout();
            this.panel_TSMainSettings.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.GB_ScanModeSettings.SuspendLayout();
            this.GB_AdditionalTS_Settings.SuspendLayout();
            this.groupCamera3.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.panel3.SuspendLayout();
            this.groupCamera2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupCamera1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupChecklistTubeScanCalibration.SuspendLayout();
            this.panel5.SuspendLayout();
            this.tabVisualControl.SuspendLayout();
            this.groupChecklistVisualControl.SuspendLayout();
            this.panel4.SuspendLayout();
            this.tabComments.SuspendLayout();
            this.statusStrip2.SuspendLayout();
            this.PanelComments.SuspendLayout();
            this.tabTestData.SuspendLayout();
            this.tabAttachments.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.GB_AttachmentsEl.SuspendLayout();
            this.tabtFinalCheck.SuspendLayout();
            this.groupChecklistFinalCheck.SuspendLayout();
            this.groupComponentsTested.SuspendLayout();
            this.groupBox14.SuspendLayout();
            this.groupLicensesTested.SuspendLayout();
            this.tabHeader.SuspendLayout();
            this.tabProjectInformation.SuspendLayout();
            this.SuspendLayout();
            InitializeComponentPart1();
            InitializeComponentPart2();
            InitializeComponentPart3();
            InitializeComponentPart4();
        }

        private void InitializeComponentPart1()
        {
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem, this.toolsToolStripMenuItem, this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1581, 24);
            this.menuStrip1.TabIndex = 2;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miLoadBackup, this.createBackupToolStripMenuItem, this.saveTubeScanBackUpToServerToolStripMenuItem, this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.installTubeScanToolStripMenuItem, this.checkRENLATIXConfigToolStripMenuItem, this.getConnectedCamerasInformaionToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.toolsToolStripMenuItem.Text = "Tools";
            this.toolsToolStripMenuItem.Click += new System.EventHandler(this.toolsToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem, this.releaseHistoryToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.helpToolStripMenuItem.Text = "?";
            // 
            // miLoadBackup
            // 
            this.miLoadBackup.Name = "miLoadBackup";
            this.miLoadBackup.Size = new System.Drawing.Size(260, 22);
            this.miLoadBackup.Text = "Load backup";
            this.miLoadBackup.Click += new System.EventHandler(this.miLoadBackup_Click);
            // 
            // createBackupToolStripMenuItem
            // 
            this.createBackupToolStripMenuItem.Name = "createBackupToolStripMenuItem";
            this.createBackupToolStripMenuItem.Size = new System.Drawing.Size(260, 22);
            this.createBackupToolStripMenuItem.Text = "Create backup";
            this.createBackupToolStripMenuItem.Click += new System.EventHandler(this.createBackupToolStripMenuItem_Click);
            // 
            // saveTubeScanBackUpToServerToolStripMenuItem
            // 
            this.saveTubeScanBackUpToServerToolStripMenuItem.Name = "saveTubeScanBackUpToServerToolStripMenuItem";
            this.saveTubeScanBackUpToServerToolStripMenuItem.Size = new System.Drawing.Size(260, 22);
            this.saveTubeScanBackUpToServerToolStripMenuItem.Text = "Save TubeScan backup to server";
            this.saveTubeScanBackUpToServerToolStripMenuItem.Click += new System.EventHandler(this.saveTubeScanBackUpToServerToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(260, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // installTubeScanToolStripMenuItem
            // 
            this.installTubeScanToolStripMenuItem.Name = "installTubeScanToolStripMenuItem";
            this.installTubeScanToolStripMenuItem.Size = new System.Drawing.Size(260, 22);
            this.installTubeScanToolStripMenuItem.Text = "Install TubeScan";
            this.installTubeScanToolStripMenuItem.Click += new System.EventHandler(this.installTubeScanToolStripMenuItem_Click);
            // 
            // checkRENLATIXConfigToolStripMenuItem
            // 
            this.checkRENLATIXConfigToolStripMenuItem.Name = "checkRENLATIXConfigToolStripMenuItem";
            this.checkRENLATIXConfigToolStripMenuItem.Size = new System.Drawing.Size(260, 22);
            this.checkRENLATIXConfigToolStripMenuItem.Text = "Check RENLATIXConfig";
            this.checkRENLATIXConfigToolStripMenuItem.Click += new System.EventHandler(this.checkRENLATIXConfigToolStripMenuItem_Click);
            // 
            // getConnectedCamerasInformaionToolStripMenuItem
            // 
            this.getConnectedCamerasInformaionToolStripMenuItem.Name = "getConnectedCamerasInformaionToolStripMenuItem";
            this.getConnectedCamerasInformaionToolStripMenuItem.Size = new System.Drawing.Size(260, 22);
            this.getConnectedCamerasInformaionToolStripMenuItem.Text = "Get connected cameras information";
            this.getConnectedCamerasInformaionToolStripMenuItem.Click += new System.EventHandler(this.getConnectedCamerasInformaionToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(260, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // releaseHistoryToolStripMenuItem
            // 
            this.releaseHistoryToolStripMenuItem.Name = "releaseHistoryToolStripMenuItem";
            this.releaseHistoryToolStripMenuItem.Size = new System.Drawing.Size(260, 22);
            this.releaseHistoryToolStripMenuItem.Text = "Release history";
            this.releaseHistoryToolStripMenuItem.Click += new System.EventHandler(this.releaseHistoryToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lbConnectedToNetwork, this.lbStatusFileOrderPDF});
            this.statusStrip1.Location = new System.Drawing.Point(0, 915);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1581, 22);
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // lbConnectedToNetwork
            // 
            this.lbConnectedToNetwork.Name = "lbConnectedToNetwork";
            this.lbConnectedToNetwork.Size = new System.Drawing.Size(130, 17);
            this.lbConnectedToNetwork.Text = "Connected to Network";
            this.lbConnectedToNetwork.Click += new System.EventHandler(this.lbConnectedToNetwork_Click);
            // 
            // lbStatusFileOrderPDF
            // 
            this.lbStatusFileOrderPDF.Name = "lbStatusFileOrderPDF";
            this.lbStatusFileOrderPDF.Size = new System.Drawing.Size(12, 17);
            this.lbStatusFileOrderPDF.Text = "-";
            // 
            // tabBody
            // 
            this.tabBody.Controls.Add(this.tabHardwareInformation);
            this.tabBody.Controls.Add(this.tabSoftwareInformation);
            this.tabBody.Controls.Add(this.tabLicenses);
            this.tabBody.Controls.Add(this.tabTubeScanCalibration);
            this.tabBody.Controls.Add(this.tabVisualControl);
            this.tabBody.Controls.Add(this.tabComments);
            this.tabBody.Controls.Add(this.tabTestData);
            this.tabBody.Controls.Add(this.tabAttachments);
            this.tabBody.Controls.Add(this.tabtFinalCheck);
            this.tabBody.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabBody.Location = new System.Drawing.Point(0, 141);
            this.tabBody.Name = "tabBody";
            this.tabBody.SelectedIndex = 0;
            this.tabBody.Size = new System.Drawing.Size(1581, 774);
            this.tabBody.TabIndex = 1;
            this.tabBody.SelectedIndexChanged += new System.EventHandler(this.tabBody_SelectedIndexChanged);
            // 
            // tabHardwareInformation
            // 
            this.tabHardwareInformation.Controls.Add(this.groupBox6);
            this.tabHardwareInformation.Controls.Add(this.groupChecklistHardwareInformation);
            this.tabHardwareInformation.Controls.Add(this.groupBox3);
            this.tabHardwareInformation.Location = new System.Drawing.Point(4, 22);
            this.tabHardwareInformation.Name = "tabHardwareInformation";
            this.tabHardwareInformation.Padding = new System.Windows.Forms.Padding(3);
            this.tabHardwareInformation.Size = new System.Drawing.Size(1573, 746);
            this.tabHardwareInformation.TabIndex = 0;
            this.tabHardwareInformation.Text = "Hardware Information";
            this.tabHardwareInformation.UseVisualStyleBackColor = true;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.GB_Monitors);
            this.groupBox6.Controls.Add(this.GB_UPS);
            this.groupBox6.Controls.Add(this.GB_QLINKNAS);
            this.groupBox6.Controls.Add(this.GB_USB_Dongle);
            this.groupBox6.Location = new System.Drawing.Point(448, 6);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(640, 330);
            this.groupBox6.TabIndex = 11;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Hardware";
            // 
            // GB_Monitors
            // 
            this.GB_Monitors.Controls.Add(this.GB_TouchMonitor);
            this.GB_Monitors.Controls.Add(this.GB_Monitor1);
            this.GB_Monitors.Controls.Add(this.GB_Monitor2);
            this.GB_Monitors.Controls.Add(this.btnGetMonitorInformation);
            this.GB_Monitors.Location = new System.Drawing.Point(6, 19);
            this.GB_Monitors.Name = "GB_Monitors";
            this.GB_Monitors.Size = new System.Drawing.Size(628, 175);
            this.GB_Monitors.TabIndex = 0;
            this.GB_Monitors.TabStop = false;
            this.GB_Monitors.Text = "Monitors";
            // 
            // GB_TouchMonitor
            // 
            this.GB_TouchMonitor.Controls.Add(this.label15);
            this.GB_TouchMonitor.Controls.Add(this.TB_MonitorTouchMonitorModel);
            this.GB_TouchMonitor.Controls.Add(this.label17);
            this.GB_TouchMonitor.Controls.Add(this.tbTouchSN);
            this.GB_TouchMonitor.Controls.Add(this.label19);
            this.GB_TouchMonitor.Controls.Add(this.tbTouchTNr);
            this.GB_TouchMonitor.Location = new System.Drawing.Point(6, 19);
            this.GB_TouchMonitor.Name = "GB_TouchMonitor";
            this.GB_TouchMonitor.Size = new System.Drawing.Size(200, 110);
            this.GB_TouchMonitor.TabIndex = 1;
            this.GB_TouchMonitor.TabStop = false;
            this.GB_TouchMonitor.Text = "Touch Monitor:";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(8, 25);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(36, 13);
            this.label15.TabIndex = 301;
            this.label15.Text = "Model:";
            // 
            // TB_MonitorTouchMonitorModel
            // 
            this.TB_MonitorTouchMonitorModel.Location = new System.Drawing.Point(60, 22);
            this.TB_MonitorTouchMonitorModel.Name = "TB_MonitorTouchMonitorModel";
            this.TB_MonitorTouchMonitorModel.Size = new System.Drawing.Size(134, 20);
            this.TB_MonitorTouchMonitorModel.TabIndex = 302;
            this.TB_MonitorTouchMonitorModel.Text = "-";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(8, 51);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(18, 13);
            this.label17.TabIndex = 303;
            this.label17.Text = "SN:";
            // 
            // tbTouchSN
            // 
            this.tbTouchSN.Location = new System.Drawing.Point(60, 48);
            this.tbTouchSN.Name = "tbTouchSN";
            this.tbTouchSN.Size = new System.Drawing.Size(134, 20);
            this.tbTouchSN.TabIndex = 304;
            this.tbTouchSN.Text = "-";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(8, 77);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(36, 13);
            this.label19.TabIndex = 305;
            this.label19.Text = "T-Nr.:";
            // 
            // tbTouchTNr
            // 
            this.tbTouchTNr.Location = new System.Drawing.Point(60, 74);
            this.tbTouchTNr.Name = "tbTouchTNr";
            this.tbTouchTNr.Size = new System.Drawing.Size(134, 20);
            this.tbTouchTNr.TabIndex = 306;
            this.tbTouchTNr.Text = "-";
            // 
            // GB_Monitor1
            // 
            this.GB_Monitor1.Controls.Add(this.label20);
            this.GB_Monitor1.Controls.Add(this.TB_MonitorMonitor1Model);
            this.GB_Monitor1.Controls.Add(this.label87);
            this.GB_Monitor1.Controls.Add(this.tbMonitor21SN);
            this.GB_Monitor1.Controls.Add(this.label121);
            this.GB_Monitor1.Controls.Add(this.tbMonitor21ANr);
            this.GB_Monitor1.Location = new System.Drawing.Point(212, 19);
            this.GB_Monitor1.Name = "GB_Monitor1";
            this.GB_Monitor1.Size = new System.Drawing.Size(200, 110);
            this.GB_Monitor1.TabIndex = 1;
            this.GB_Monitor1.TabStop = false;
            this.GB_Monitor1.Text = "Monitor 1:";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(8, 25);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(36, 13);
            this.label20.TabIndex = 307;
            this.label20.Text = "Model:";
            // 
            // TB_MonitorMonitor1Model
            // 
            this.TB_MonitorMonitor1Model.Location = new System.Drawing.Point(60, 22);
            this.TB_MonitorMonitor1Model.Name = "TB_MonitorMonitor1Model";
            this.TB_MonitorMonitor1Model.Size = new System.Drawing.Size(134, 20);
            this.TB_MonitorMonitor1Model.TabIndex = 308;
            this.TB_MonitorMonitor1Model.Text = "-";
            // 
            // label87
            // 
            this.label87.AutoSize = true;
            this.label87.Location = new System.Drawing.Point(8, 51);
            this.label87.Name = "label87";
            this.label87.Size = new System.Drawing.Size(18, 13);
            this.label87.TabIndex = 309;
            this.label87.Text = "SN:";
            // 
            // tbMonitor21SN
            // 
            this.tbMonitor21SN.Location = new System.Drawing.Point(60, 48);
            this.tbMonitor21SN.Name = "tbMonitor21SN";
            this.tbMonitor21SN.Size = new System.Drawing.Size(134, 20);
            this.tbMonitor21SN.TabIndex = 310;
            this.tbMonitor21SN.Text = "-";
            // 
            // label121
            // 
            this.label121.AutoSize = true;
            this.label121.Location = new System.Drawing.Point(8, 77);
            this.label121.Name = "label121";
            this.label121.Size = new System.Drawing.Size(36, 13);
            this.label121.TabIndex = 311;
            this.label121.Text = "A-Nr.:";
            // 
            // tbMonitor21ANr
            // 
            this.tbMonitor21ANr.Location = new System.Drawing.Point(60, 74);
            this.tbMonitor21ANr.Name = "tbMonitor21ANr";
            this.tbMonitor21ANr.Size = new System.Drawing.Size(134, 20);
            this.tbMonitor21ANr.TabIndex = 312;
            this.tbMonitor21ANr.Text = "-";
            // 
            // GB_Monitor2
            // 
            this.GB_Monitor2.Controls.Add(this.label122);
            this.GB_Monitor2.Controls.Add(this.TB_MonitorMonitor2Model);
            this.GB_Monitor2.Controls.Add(this.label123);
            this.GB_Monitor2.Controls.Add(this.tbMonitor32SN);
            this.GB_Monitor2.Controls.Add(this.label124);
            this.GB_Monitor2.Controls.Add(this.tbMonitor32ANr);
            this.GB_Monitor2.Location = new System.Drawing.Point(418, 19);
            this.GB_Monitor2.Name = "GB_Monitor2";
            this.GB_Monitor2.Size = new System.Drawing.Size(200, 110);
            this.GB_Monitor2.TabIndex = 1;
            this.GB_Monitor2.TabStop = false;
            this.GB_Monitor2.Text = "Monitor 2:";
            // 
            // label122
            // 
            this.label122.AutoSize = true;
            this.label122.Location = new System.Drawing.Point(8, 25);
            this.label122.Name = "label122";
            this.label122.Size = new System.Drawing.Size(36, 13);
            this.label122.TabIndex = 313;
            this.label122.Text = "Model:";
            // 
            // TB_MonitorMonitor2Model
            // 
            this.TB_MonitorMonitor2Model.Location = new System.Drawing.Point(60, 22);
            this.TB_MonitorMonitor2Model.Name = "TB_MonitorMonitor2Model";
            this.TB_MonitorMonitor2Model.Size = new System.Drawing.Size(134, 20);
            this.TB_MonitorMonitor2Model.TabIndex = 314;
            this.TB_MonitorMonitor2Model.Text = "-";
            // 
            // label123
            // 
            this.label123.AutoSize = true;
            this.label123.Location = new System.Drawing.Point(8, 51);
            this.label123.Name = "label123";
            this.label123.Size = new System.Drawing.Size(18, 13);
            this.label123.TabIndex = 315;
            this.label123.Text = "SN:";
            // 
            // tbMonitor32SN
            // 
            this.tbMonitor32SN.Location = new System.Drawing.Point(60, 48);
            this.tbMonitor32SN.Name = "tbMonitor32SN";
            this.tbMonitor32SN.Size = new System.Drawing.Size(134, 20);
            this.tbMonitor32SN.TabIndex = 316;
            this.tbMonitor32SN.Text = "-";
            // 
            // label124
            // 
            this.label124.AutoSize = true;
            this.label124.Location = new System.Drawing.Point(8, 77);
            this.label124.Name = "label124";
            this.label124.Size = new System.Drawing.Size(36, 13);
            this.label124.TabIndex = 317;
            this.label124.Text = "A-Nr.:";
            // 
            // tbMonitor32ANr
            // 
            this.tbMonitor32ANr.Location = new System.Drawing.Point(60, 74);
            this.tbMonitor32ANr.Name = "tbMonitor32ANr";
            this.tbMonitor32ANr.Size = new System.Drawing.Size(134, 20);
            this.tbMonitor32ANr.TabIndex = 318;
            this.tbMonitor32ANr.Text = "-";
            // 
            // btnGetMonitorInformation
            // 
            this.btnGetMonitorInformation.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnGetMonitorInformation.Location = new System.Drawing.Point(6, 138);
            this.btnGetMonitorInformation.Name = "btnGetMonitorInformation";
            this.btnGetMonitorInformation.Size = new System.Drawing.Size(150, 20);
            this.btnGetMonitorInformation.TabIndex = 319;
            this.btnGetMonitorInformation.Text = "Get Monitor Information";
            this.btnGetMonitorInformation.UseVisualStyleBackColor = true;
            this.btnGetMonitorInformation.Click += new System.EventHandler(this.btnGetMonitorInformation_Click);
            // 
            // GB_UPS
            // 
            this.GB_UPS.Controls.Add(this.label125);
            this.GB_UPS.Controls.Add(this.TB_UPSModel);
            this.GB_UPS.Controls.Add(this.label126);
            this.GB_UPS.Controls.Add(this.TB_UPSSN);
            this.GB_UPS.Controls.Add(this.label127);
            this.GB_UPS.Controls.Add(this.TB_UPSUNr);
            this.GB_UPS.Location = new System.Drawing.Point(6, 200);
            this.GB_UPS.Name = "GB_UPS";
            this.GB_UPS.Size = new System.Drawing.Size(206, 110);
            this.GB_UPS.TabIndex = 1;
            this.GB_UPS.TabStop = false;
            this.GB_UPS.Text = "UPS:";
            // 
            // label125
            // 
            this.label125.AutoSize = true;
            this.label125.Location = new System.Drawing.Point(8, 25);
            this.label125.Name = "label125";
            this.label125.Size = new System.Drawing.Size(36, 13);
            this.label125.TabIndex = 320;
            this.label125.Text = "Model:";
            // 
            // TB_UPSModel
            // 
            this.TB_UPSModel.Location = new System.Drawing.Point(60, 22);
            this.TB_UPSModel.Name = "TB_UPSModel";
            this.TB_UPSModel.Size = new System.Drawing.Size(134, 20);
            this.TB_UPSModel.TabIndex = 321;
            this.TB_UPSModel.Text = "-";
            // 
            // label126
            // 
            this.label126.AutoSize = true;
            this.label126.Location = new System.Drawing.Point(8, 51);
            this.label126.Name = "label126";
            this.label126.Size = new System.Drawing.Size(18, 13);
            this.label126.TabIndex = 322;
            this.label126.Text = "SN:";
            // 
            // TB_UPSSN
            // 
            this.TB_UPSSN.Location = new System.Drawing.Point(60, 48);
            this.TB_UPSSN.Name = "TB_UPSSN";
            this.TB_UPSSN.Size = new System.Drawing.Size(134, 20);
            this.TB_UPSSN.TabIndex = 323;
            this.TB_UPSSN.Text = "-";
            // 
            // label127
            // 
            this.label127.AutoSize = true;
            this.label127.Location = new System.Drawing.Point(8, 77);
            this.label127.Name = "label127";
            this.label127.Size = new System.Drawing.Size(36, 13);
            this.label127.TabIndex = 324;
            this.label127.Text = "U-Nr.:";
            // 
            // TB_UPSUNr
            // 
            this.TB_UPSUNr.Location = new System.Drawing.Point(60, 74);
            this.TB_UPSUNr.Name = "TB_UPSUNr";
            this.TB_UPSUNr.Size = new System.Drawing.Size(134, 20);
            this.TB_UPSUNr.TabIndex = 325;
            this.TB_UPSUNr.Text = "-";
            // 
            // GB_QLINKNAS
            // 
            this.GB_QLINKNAS.Controls.Add(this.label128);
            this.GB_QLINKNAS.Controls.Add(this.TB_NASModel);
            this.GB_QLINKNAS.Controls.Add(this.label129);
            this.GB_QLINKNAS.Controls.Add(this.TB_NASSN);
            this.GB_QLINKNAS.Controls.Add(this.label130);
            this.GB_QLINKNAS.Controls.Add(this.TB_NASNNr);
            this.GB_QLINKNAS.Location = new System.Drawing.Point(218, 200);
            this.GB_QLINKNAS.Name = "GB_QLINKNAS";
            this.GB_QLINKNAS.Size = new System.Drawing.Size(206, 110);
            this.GB_QLINKNAS.TabIndex = 2;
            this.GB_QLINKNAS.TabStop = false;
            this.GB_QLINKNAS.Text = "QLINK NAS:";
            // 
            // label128
            // 
            this.label128.AutoSize = true;
            this.label128.Location = new System.Drawing.Point(8, 25);
            this.label128.Name = "label128";
            this.label128.Size = new System.Drawing.Size(36, 13);
            this.label128.TabIndex = 326;
            this.label128.Text = "Model:";
            // 
            // TB_NASModel
            // 
            this.TB_NASModel.Location = new System.Drawing.Point(60, 22);
            this.TB_NASModel.Name = "TB_NASModel";
            this.TB_NASModel.Size = new System.Drawing.Size(134, 20);
            this.TB_NASModel.TabIndex = 327;
            this.TB_NASModel.Text = "-";
            // 
            // label129
            // 
            this.label129.AutoSize = true;
            this.label129.Location = new System.Drawing.Point(8, 51);
            this.label129.Name = "label129";
            this.label129.Size = new System.Drawing.Size(18, 13);
            this.label129.TabIndex = 328;
            this.label129.Text = "SN:";
            // 
            // TB_NASSN
            // 
            this.TB_NASSN.Location = new System.Drawing.Point(60, 48);
            this.TB_NASSN.Name = "TB_NASSN";
            this.TB_NASSN.Size = new System.Drawing.Size(134, 20);
            this.TB_NASSN.TabIndex = 329;
            this.TB_NASSN.Text = "-";
            // 
            // label130
            // 
            this.label130.AutoSize = true;
            this.label130.Location = new System.Drawing.Point(8, 77);
            this.label130.Name = "label130";
            this.label130.Size = new System.Drawing.Size(36, 13);
            this.label130.TabIndex = 330;
            this.label130.Text = "N-Nr.:";
            // 
            // TB_NASNNr
            // 
            this.TB_NASNNr.Location = new System.Drawing.Point(60, 74);
            this.TB_NASNNr.Name = "TB_NASNNr";
            this.TB_NASNNr.Size = new System.Drawing.Size(134, 20);
            this.TB_NASNNr.TabIndex = 331;
            this.TB_NASNNr.Text = "-";
            // 
            // GB_USB_Dongle
            // 
            this.GB_USB_Dongle.Controls.Add(this.label131);
            this.GB_USB_Dongle.Controls.Add(this.TB_USB_Dongle_SN);
            this.GB_USB_Dongle.Controls.Add(this.CHK_USB_Dongle_Activated);
            this.GB_USB_Dongle.Location = new System.Drawing.Point(430, 200);
            this.GB_USB_Dongle.Name = "GB_USB_Dongle";
            this.GB_USB_Dongle.Size = new System.Drawing.Size(204, 110);
            this.GB_USB_Dongle.TabIndex = 3;
            this.GB_USB_Dongle.TabStop = false;
            this.GB_USB_Dongle.Text = "MIL USB Dongle:";
            // 
            // label131
            // 
            this.label131.AutoSize = true;
            this.label131.Location = new System.Drawing.Point(8, 25);
            this.label131.Name = "label131";
            this.label131.Size = new System.Drawing.Size(18, 13);
            this.label131.TabIndex = 332;
            this.label131.Text = "SN:";
            // 
            // TB_USB_Dongle_SN
            // 
            this.TB_USB_Dongle_SN.Location = new System.Drawing.Point(60, 22);
            this.TB_USB_Dongle_SN.Name = "TB_USB_Dongle_SN";
            this.TB_USB_Dongle_SN.Size = new System.Drawing.Size(134, 20);
            this.TB_USB_Dongle_SN.TabIndex = 333;
            this.TB_USB_Dongle_SN.Text = "-";
            this.TB_USB_Dongle_SN.TextChanged += new System.EventHandler(this.TB_USB_Dongle_SN_TextChanged);
            // 
            // CHK_USB_Dongle_Activated
            // 
            this.CHK_USB_Dongle_Activated.AutoSize = true;
            this.CHK_USB_Dongle_Activated.Enabled = false;
            this.CHK_USB_Dongle_Activated.Location = new System.Drawing.Point(60, 50);
            this.CHK_USB_Dongle_Activated.Name = "CHK_USB_Dongle_Activated";
            this.CHK_USB_Dongle_Activated.Size = new System.Drawing.Size(71, 17);
            this.CHK_USB_Dongle_Activated.TabIndex = 334;
            this.CHK_USB_Dongle_Activated.Text = "Activated";
            this.CHK_USB_Dongle_Activated.UseVisualStyleBackColor = true;
            // 
            // groupChecklistHardwareInformation
            // 
            this.groupChecklistHardwareInformation.Controls.Add(this.btnStartDellBiosTool);
            this.groupChecklistHardwareInformation.Controls.Add(this.btnCheckLicense);
            this.groupChecklistHardwareInformation.Controls.Add(this.cbDellConfigurationCreated);
            this.groupChecklistHardwareInformation.Controls.Add(this.btnSystemInformation);
            this.groupChecklistHardwareInformation.Controls.Add(this.cbSystemInformationControlled);
            this.groupChecklistHardwareInformation.Controls.Add(this.cbPCRenamed);
            this.groupChecklistHardwareInformation.Controls.Add(this.cbFoundLicenseFile);
            this.groupChecklistHardwareInformation.Controls.Add(this.btnChangeDateTime);
            this.groupChecklistHardwareInformation.Controls.Add(this.cbDateTimeChanged);
            this.groupChecklistHardwareInformation.Controls.Add(this.btnRenamePC);
            this.groupChecklistHardwareInformation.Controls.Add(this.CB_BIOS_Settings);
            this.groupChecklistHardwareInformation.Controls.Add(this.btn_GetBiosSettings);
            this.groupChecklistHardwareInformation.Controls.Add(this.btnGetRamInfo);
            this.groupChecklistHardwareInformation.BackColor = System.Drawing.Color.WhiteSmoke;
            this.groupChecklistHardwareInformation.Location = new System.Drawing.Point(1094, 6);
            this.groupChecklistHardwareInformation.Name = "groupChecklistHardwareInformation";
            this.groupChecklistHardwareInformation.Size = new System.Drawing.Size(310, 235);
            this.groupChecklistHardwareInformation.TabIndex = 12;
            this.groupChecklistHardwareInformation.TabStop = false;
            this.groupChecklistHardwareInformation.Text = "Checklist";
            // 
            // CB_BIOS_Settings
            // 
            this.CB_BIOS_Settings.FormattingEnabled = true;
            this.CB_BIOS_Settings.Location = new System.Drawing.Point(12, 47);
            this.CB_BIOS_Settings.Name = "CB_BIOS_Settings";
            this.CB_BIOS_Settings.Size = new System.Drawing.Size(161, 21);
            this.CB_BIOS_Settings.TabIndex = 31;
            // 
            // btn_GetBiosSettings
            // 
            this.btn_GetBiosSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btn_GetBiosSettings.Location = new System.Drawing.Point(179, 47);
            this.btn_GetBiosSettings.Name = "btn_GetBiosSettings";
            this.btn_GetBiosSettings.Size = new System.Drawing.Size(122, 20);
            this.btn_GetBiosSettings.TabIndex = 335;
            this.btn_GetBiosSettings.Text = "Get BIOS Settings";
            this.btn_GetBiosSettings.UseVisualStyleBackColor = true;
            this.btn_GetBiosSettings.Click += new System.EventHandler(this.btn_GetBiosSettings_Click);
            // 
            // btnGetRamInfo
            // 
            this.btnGetRamInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnGetRamInfo.Location = new System.Drawing.Point(179, 150);
            this.btnGetRamInfo.Name = "btnGetRamInfo";
            this.btnGetRamInfo.Size = new System.Drawing.Size(122, 20);
            this.btnGetRamInfo.TabIndex = 336;
            this.btnGetRamInfo.Text = "RAM Information";
            this.btnGetRamInfo.UseVisualStyleBackColor = true;
            this.btnGetRamInfo.Click += new System.EventHandler(this.btnGetRamInfo_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.GB_PC_Information);
            this.groupBox3.Location = new System.Drawing.Point(6, 6);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(436, 384);
            this.groupBox3.TabIndex = 10;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "";
        }
    }
}
