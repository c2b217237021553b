namespace TS_Factory_Settings {
    using System;

    public partial class frmMainForm : System.Windows.Forms.Form {
        private void InitializeComponentPart2() {
            this.btnStartDellBiosTool.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnStartDellBiosTool.Location = new System.Drawing.Point(179, 21);
            this.btnStartDellBiosTool.Name = "btnStartDellBiosTool";
            this.btnStartDellBiosTool.Size = new System.Drawing.Size(122, 20);
            this.btnStartDellBiosTool.TabIndex = 30;
            this.btnStartDellBiosTool.Text = "Start DELL BIOS Tool";
            this.btnStartDellBiosTool.UseVisualStyleBackColor = true;
            this.btnStartDellBiosTool.Click += new System.EventHandler(this.btnStartDellBiosTool_Click);
            // 
            // btnCheckLicense
            // 
            this.btnCheckLicense.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnCheckLicense.Location = new System.Drawing.Point(179, 176);
            this.btnCheckLicense.Name = "btnCheckLicense";
            this.btnCheckLicense.Size = new System.Drawing.Size(122, 20);
            this.btnCheckLicense.TabIndex = 38;
            this.btnCheckLicense.Text = "Check License";
            this.btnCheckLicense.UseVisualStyleBackColor = true;
            this.btnCheckLicense.Click += new System.EventHandler(this.btnCheckLicense_Click);
            // 
            // cbDellConfigurationCreated
            // 
            this.cbDellConfigurationCreated.AutoSize = true;
            this.cbDellConfigurationCreated.Location = new System.Drawing.Point(12, 23);
            this.cbDellConfigurationCreated.Name = "cbDellConfigurationCreated";
            this.cbDellConfigurationCreated.Size = new System.Drawing.Size(140, 17);
            this.cbDellConfigurationCreated.TabIndex = 29;
            this.cbDellConfigurationCreated.Text = "BIOS tool was executed";
            this.cbDellConfigurationCreated.UseVisualStyleBackColor = true;
            // 
            // btnSystemInformation
            // 
            this.btnSystemInformation.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnSystemInformation.Location = new System.Drawing.Point(179, 98);
            this.btnSystemInformation.Name = "btnSystemInformation";
            this.btnSystemInformation.Size = new System.Drawing.Size(122, 20);
            this.btnSystemInformation.TabIndex = 36;
            this.btnSystemInformation.Text = "System Information";
            this.btnSystemInformation.UseVisualStyleBackColor = true;
            this.btnSystemInformation.Click += new System.EventHandler(this.btnSystemInformation_Click);
            // 
            // cbSystemInformationControlled
            // 
            this.cbSystemInformationControlled.AutoSize = true;
            this.cbSystemInformationControlled.Location = new System.Drawing.Point(12, 100);
            this.cbSystemInformationControlled.Name = "cbSystemInformationControlled";
            this.cbSystemInformationControlled.Size = new System.Drawing.Size(163, 17);
            this.cbSystemInformationControlled.TabIndex = 35;
            this.cbSystemInformationControlled.Text = "System information controlled";
            this.cbSystemInformationControlled.UseVisualStyleBackColor = true;
            // 
            // cbPCRenamed
            // 
            this.cbPCRenamed.AutoSize = true;
            this.cbPCRenamed.Location = new System.Drawing.Point(12, 204);
            this.cbPCRenamed.Name = "cbPCRenamed";
            this.cbPCRenamed.Size = new System.Drawing.Size(84, 17);
            this.cbPCRenamed.TabIndex = 33;
            this.cbPCRenamed.Text = "PC renamed";
            this.cbPCRenamed.UseVisualStyleBackColor = true;
            // 
            // cbFoundLicenseFile
            // 
            this.cbFoundLicenseFile.AutoSize = true;
            this.cbFoundLicenseFile.Location = new System.Drawing.Point(12, 178);
            this.cbFoundLicenseFile.Name = "cbFoundLicenseFile";
            this.cbFoundLicenseFile.Size = new System.Drawing.Size(102, 17);
            this.cbFoundLicenseFile.TabIndex = 37;
            this.cbFoundLicenseFile.Text = "License created";
            this.cbFoundLicenseFile.UseVisualStyleBackColor = true;
            // 
            // btnChangeDateTime
            // 
            this.btnChangeDateTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnChangeDateTime.Location = new System.Drawing.Point(179, 124);
            this.btnChangeDateTime.Name = "btnChangeDateTime";
            this.btnChangeDateTime.Size = new System.Drawing.Size(122, 20);
            this.btnChangeDateTime.TabIndex = 32;
            this.btnChangeDateTime.Text = "Change Date/Time";
            this.btnChangeDateTime.UseVisualStyleBackColor = true;
            this.btnChangeDateTime.Click += new System.EventHandler(this.btnChangeDateTime_Click);
            // 
            // cbDateTimeChanged
            // 
            this.cbDateTimeChanged.AutoSize = true;
            this.cbDateTimeChanged.Location = new System.Drawing.Point(12, 126);
            this.cbDateTimeChanged.Name = "cbDateTimeChanged";
            this.cbDateTimeChanged.Size = new System.Drawing.Size(122, 17);
            this.cbDateTimeChanged.TabIndex = 31;
            this.cbDateTimeChanged.Text = "Date/Time changed";
            this.cbDateTimeChanged.UseVisualStyleBackColor = true;
            // 
            // btnRenamePC
            // 
            this.btnRenamePC.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnRenamePC.Location = new System.Drawing.Point(179, 202);
            this.btnRenamePC.Name = "btnRenamePC";
            this.btnRenamePC.Size = new System.Drawing.Size(122, 20);
            this.btnRenamePC.TabIndex = 34;
            this.btnRenamePC.Text = "Rename computer";
            this.btnRenamePC.UseVisualStyleBackColor = true;
            this.btnRenamePC.Click += new System.EventHandler(this.btnRenamePC_Click);
            // 
            // GB_PC_Information
            // 
            this.GB_PC_Information.Controls.Add(this.CB_RAM_FullInformation);
            this.GB_PC_Information.Controls.Add(this.button5);
            this.GB_PC_Information.Controls.Add(this.cbHDD);
            this.GB_PC_Information.Controls.Add(this.label114);
            this.GB_PC_Information.Controls.Add(this.label94);
            this.GB_PC_Information.Controls.Add(this.btnGetComputerInformation);
            this.GB_PC_Information.Controls.Add(this.tbBIOSVersion);
            this.GB_PC_Information.Controls.Add(this.label103);
            this.GB_PC_Information.Controls.Add(this.label102);
            this.GB_PC_Information.Controls.Add(this.tbCPU);
            this.GB_PC_Information.Controls.Add(this.tbComputerDescription);
            this.GB_PC_Information.Controls.Add(this.cbPC_GraphicCard);
            this.GB_PC_Information.Controls.Add(this.label42);
            this.GB_PC_Information.Controls.Add(this.tbPCModel);
            this.GB_PC_Information.Controls.Add(this.tbComputerName);
            this.GB_PC_Information.Controls.Add(this.label12);
            this.GB_PC_Information.Controls.Add(this.label106);
            this.GB_PC_Information.Controls.Add(this.label13);
            this.GB_PC_Information.Controls.Add(this.tbWindowsVersion);
            this.GB_PC_Information.Controls.Add(this.tbPC_Additional);
            this.GB_PC_Information.Controls.Add(this.tbPCRam);
            this.GB_PC_Information.Controls.Add(this.label14);
            this.GB_PC_Information.Controls.Add(this.label9);
            this.GB_PC_Information.Controls.Add(this.tbPCServiceTag);
            this.GB_PC_Information.Controls.Add(this.label10);
            this.GB_PC_Information.Controls.Add(this.tbPC_PNR);
            this.GB_PC_Information.Controls.Add(this.label11);
            this.GB_PC_Information.Location = new System.Drawing.Point(6, 6);
            this.GB_PC_Information.Name = "GB_PC_Information";
            this.GB_PC_Information.Size = new System.Drawing.Size(422, 370);
            this.GB_PC_Information.TabIndex = 10;
            this.GB_PC_Information.TabStop = false;
            this.GB_PC_Information.Text = "PC";
            // 
            // CB_RAM_FullInformation
            // 
            this.CB_RAM_FullInformation.DropDownWidth = 300;
            this.CB_RAM_FullInformation.FormattingEnabled = true;
            this.CB_RAM_FullInformation.ItemHeight = 13;
            this.CB_RAM_FullInformation.Location = new System.Drawing.Point(217, 152);
            this.CB_RAM_FullInformation.Name = "CB_RAM_FullInformation";
            this.CB_RAM_FullInformation.Size = new System.Drawing.Size(199, 21);
            this.CB_RAM_FullInformation.TabIndex = 207;
            // 
            // button5
            // 
            this.button5.Location = new System.Drawing.Point(376, 231);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(40, 21);
            this.button5.TabIndex = 206;
            this.button5.TabStop = false;
            this.button5.Text = "++";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // cbHDD
            // 
            this.cbHDD.FormattingEnabled = true;
            this.cbHDD.ItemHeight = 13;
            this.cbHDD.Location = new System.Drawing.Point(105, 178);
            this.cbHDD.Name = "cbHDD";
            this.cbHDD.Size = new System.Drawing.Size(311, 21);
            this.cbHDD.TabIndex = 38;
            // 
            // label114
            // 
            this.label114.AutoSize = true;
            this.label114.Location = new System.Drawing.Point(18, 181);
            this.label114.Name = "label114";
            this.label114.Size = new System.Drawing.Size(34, 13);
            this.label114.TabIndex = 39;
            this.label114.Text = "HDD:";
            // 
            // label94
            // 
            this.label94.AutoSize = true;
            this.label94.Location = new System.Drawing.Point(18, 339);
            this.label94.Name = "label94";
            this.label94.Size = new System.Drawing.Size(73, 13);
            this.label94.TabIndex = 36;
            this.label94.Text = "BIOS Version:";
            // 
            // btnGetComputerInformation
            // 
            this.btnGetComputerInformation.Location = new System.Drawing.Point(105, 19);
            this.btnGetComputerInformation.Name = "btnGetComputerInformation";
            this.btnGetComputerInformation.Size = new System.Drawing.Size(311, 23);
            this.btnGetComputerInformation.TabIndex = 22;
            this.btnGetComputerInformation.Text = "Get Information about this computer";
            this.btnGetComputerInformation.UseVisualStyleBackColor = true;
            this.btnGetComputerInformation.Click += new System.EventHandler(this.btGetComputerInformation_Click);
            // 
            // tbBIOSVersion
            // 
            this.tbBIOSVersion.Location = new System.Drawing.Point(105, 336);
            this.tbBIOSVersion.Name = "tbBIOSVersion";
            this.tbBIOSVersion.Size = new System.Drawing.Size(311, 20);
            this.tbBIOSVersion.TabIndex = 37;
            this.tbBIOSVersion.Text = "-";
            this.tbBIOSVersion.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label103
            // 
            this.label103.AutoSize = true;
            this.label103.Location = new System.Drawing.Point(18, 129);
            this.label103.Name = "label103";
            this.label103.Size = new System.Drawing.Size(32, 13);
            this.label103.TabIndex = 35;
            this.label103.Text = "CPU:";
            // 
            // label102
            // 
            this.label102.AutoSize = true;
            this.label102.Location = new System.Drawing.Point(18, 313);
            this.label102.Name = "label102";
            this.label102.Size = new System.Drawing.Size(63, 13);
            this.label102.TabIndex = 9;
            this.label102.Text = "Description:";
            // 
            // tbCPU
            // 
            this.tbCPU.Location = new System.Drawing.Point(105, 126);
            this.tbCPU.Name = "tbCPU";
            this.tbCPU.Size = new System.Drawing.Size(311, 20);
            this.tbCPU.TabIndex = 15;
            this.tbCPU.Text = "-";
            this.tbCPU.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tbComputerDescription
            // 
            this.tbComputerDescription.Location = new System.Drawing.Point(105, 310);
            this.tbComputerDescription.Name = "tbComputerDescription";
            this.tbComputerDescription.Size = new System.Drawing.Size(311, 20);
            this.tbComputerDescription.TabIndex = 21;
            this.tbComputerDescription.Text = "-";
            this.tbComputerDescription.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // cbPC_GraphicCard
            // 
            this.cbPC_GraphicCard.FormattingEnabled = true;
            this.cbPC_GraphicCard.ItemHeight = 13;
            this.cbPC_GraphicCard.Location = new System.Drawing.Point(105, 205);
            this.cbPC_GraphicCard.Name = "cbPC_GraphicCard";
            this.cbPC_GraphicCard.Size = new System.Drawing.Size(311, 21);
            this.cbPC_GraphicCard.TabIndex = 17;
            // 
            // label42
            // 
            this.label42.AutoSize = true;
            this.label42.Location = new System.Drawing.Point(18, 287);
            this.label42.Name = "label42";
            this.label42.Size = new System.Drawing.Size(38, 13);
            this.label42.TabIndex = 7;
            this.label42.Text = "Name:";
            // 
            // tbPCModel
            // 
            this.tbPCModel.Location = new System.Drawing.Point(105, 48);
            this.tbPCModel.Name = "tbPCModel";
            this.tbPCModel.Size = new System.Drawing.Size(311, 20);
            this.tbPCModel.TabIndex = 12;
            this.tbPCModel.Text = "-";
            this.tbPCModel.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tbComputerName
            // 
            this.tbComputerName.Location = new System.Drawing.Point(105, 284);
            this.tbComputerName.Name = "tbComputerName";
            this.tbComputerName.Size = new System.Drawing.Size(311, 20);
            this.tbComputerName.TabIndex = 20;
            this.tbComputerName.Text = "-";
            this.tbComputerName.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(18, 155);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(34, 13);
            this.label12.TabIndex = 28;
            this.label12.Text = "RAM:";
            // 
            // label106
            // 
            this.label106.AutoSize = true;
            this.label106.Location = new System.Drawing.Point(18, 261);
            this.label106.Name = "label106";
            this.label106.Size = new System.Drawing.Size(54, 13);
            this.label106.TabIndex = 5;
            this.label106.Text = "Windows:";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(18, 235);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(59, 13);
            this.label13.TabIndex = 30;
            this.label13.Text = "Additional :";
            // 
            // tbWindowsVersion
            // 
            this.tbWindowsVersion.Location = new System.Drawing.Point(105, 258);
            this.tbWindowsVersion.Name = "tbWindowsVersion";
            this.tbWindowsVersion.Size = new System.Drawing.Size(311, 20);
            this.tbWindowsVersion.TabIndex = 19;
            this.tbWindowsVersion.Text = "-";
            this.tbWindowsVersion.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tbPC_Additional
            // 
            this.tbPC_Additional.Location = new System.Drawing.Point(105, 232);
            this.tbPC_Additional.Name = "tbPC_Additional";
            this.tbPC_Additional.Size = new System.Drawing.Size(265, 20);
            this.tbPC_Additional.TabIndex = 18;
            this.tbPC_Additional.Text = "-";
            this.tbPC_Additional.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tbPCRam
            // 
            this.tbPCRam.Location = new System.Drawing.Point(105, 152);
            this.tbPCRam.Name = "tbPCRam";
            this.tbPCRam.Size = new System.Drawing.Size(103, 20);
            this.tbPCRam.TabIndex = 16;
            this.tbPCRam.Text = "-";
            this.tbPCRam.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbPCRam.TextChanged += new System.EventHandler(this.tbPCRam_TextChanged);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(18, 208);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(52, 13);
            this.label14.TabIndex = 31;
            this.label14.Text = "Graphics:";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(18, 51);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(39, 13);
            this.label9.TabIndex = 22;
            this.label9.Text = "Model:";
            // 
            // tbPCServiceTag
            // 
            this.tbPCServiceTag.Location = new System.Drawing.Point(105, 74);
            this.tbPCServiceTag.Name = "tbPCServiceTag";
            this.tbPCServiceTag.Size = new System.Drawing.Size(311, 20);
            this.tbPCServiceTag.TabIndex = 13;
            this.tbPCServiceTag.Text = "-";
            this.tbPCServiceTag.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(18, 77);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(68, 13);
            this.label10.TabIndex = 24;
            this.label10.Text = "Service Tag:";
            // 
            // tbPC_PNR
            // 
            this.tbPC_PNR.Location = new System.Drawing.Point(105, 100);
            this.tbPC_PNR.Name = "tbPC_PNR";
            this.tbPC_PNR.Size = new System.Drawing.Size(311, 20);
            this.tbPC_PNR.TabIndex = 14;
            this.tbPC_PNR.Text = "-";
            this.tbPC_PNR.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(18, 103);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(34, 13);
            this.label11.TabIndex = 26;
            this.label11.Text = "P-Nr.:";
            // 
            // tabSoftwareInformation
            // 
            this.tabSoftwareInformation.Controls.Add(this.groupChecklistSoftwareInformation);
            this.tabSoftwareInformation.Controls.Add(this.GB_InstalledSoftware);
            this.tabSoftwareInformation.Location = new System.Drawing.Point(4, 22);
            this.tabSoftwareInformation.Name = "tabSoftwareInformation";
            this.tabSoftwareInformation.Padding = new System.Windows.Forms.Padding(3);
            this.tabSoftwareInformation.Size = new System.Drawing.Size(1573, 746);
            this.tabSoftwareInformation.TabIndex = 1;
            this.tabSoftwareInformation.Text = "Software Information";
            this.tabSoftwareInformation.UseVisualStyleBackColor = true;
            // 
            // groupChecklistSoftwareInformation
            // 
            this.groupChecklistSoftwareInformation.BackColor = System.Drawing.Color.WhiteSmoke;
            this.groupChecklistSoftwareInformation.Controls.Add(this.cbSoftwareUpdated);
            this.groupChecklistSoftwareInformation.Location = new System.Drawing.Point(344, 6);
            this.groupChecklistSoftwareInformation.Name = "groupChecklistSoftwareInformation";
            this.groupChecklistSoftwareInformation.Size = new System.Drawing.Size(275, 138);
            this.groupChecklistSoftwareInformation.TabIndex = 29;
            this.groupChecklistSoftwareInformation.TabStop = false;
            this.groupChecklistSoftwareInformation.Text = "Checklist";
            // 
            // cbSoftwareUpdated
            // 
            this.cbSoftwareUpdated.AutoSize = true;
            this.cbSoftwareUpdated.Location = new System.Drawing.Point(6, 19);
            this.cbSoftwareUpdated.Name = "cbSoftwareUpdated";
            this.cbSoftwareUpdated.Size = new System.Drawing.Size(186, 17);
            this.cbSoftwareUpdated.TabIndex = 49;
            this.cbSoftwareUpdated.Text = "Firmware/driver/software updated";
            this.cbSoftwareUpdated.UseVisualStyleBackColor = true;
            // 
            // GB_InstalledSoftware
            // 
            this.GB_InstalledSoftware.Controls.Add(this.TB_APCVersion);
            this.GB_InstalledSoftware.Controls.Add(this.label24);
            this.GB_InstalledSoftware.Controls.Add(this.TB_NVIDIA);
            this.GB_InstalledSoftware.Controls.Add(this.label113);
            this.GB_InstalledSoftware.Controls.Add(this.label73);
            this.GB_InstalledSoftware.Controls.Add(this.TB_VC_RedistVersion);
            this.GB_InstalledSoftware.Controls.Add(this.label117);
            this.GB_InstalledSoftware.Controls.Add(this.tbFrameworkVersion);
            this.GB_InstalledSoftware.Controls.Add(this.tbIDS);
            this.GB_InstalledSoftware.Controls.Add(this.tbMV);
            this.GB_InstalledSoftware.Controls.Add(this.label25);
            this.GB_InstalledSoftware.Controls.Add(this.label116);
            this.GB_InstalledSoftware.Controls.Add(this.label5);
            this.GB_InstalledSoftware.Controls.Add(this.tbMatroxLibVersion);
            this.GB_InstalledSoftware.Controls.Add(this.btnGetSoftwareInformation);
            this.GB_InstalledSoftware.Controls.Add(this.label22);
            this.GB_InstalledSoftware.Controls.Add(this.btnGetTeamViewerId);
            this.GB_InstalledSoftware.Controls.Add(this.tbTSVersion);
            this.GB_InstalledSoftware.Controls.Add(this.label26);
            this.GB_InstalledSoftware.Controls.Add(this.tbTeamViewerID);
            this.GB_InstalledSoftware.Location = new System.Drawing.Point(6, 6);
            this.GB_InstalledSoftware.Name = "GB_InstalledSoftware";
            this.GB_InstalledSoftware.Size = new System.Drawing.Size(332, 280);
            this.GB_InstalledSoftware.TabIndex = 28;
            this.GB_InstalledSoftware.TabStop = false;
            this.GB_InstalledSoftware.Text = "Installed";
            // 
            // TB_APCVersion
            // 
            this.TB_APCVersion.Location = new System.Drawing.Point(93, 248);
            this.TB_APCVersion.Name = "TB_APCVersion";
            this.TB_APCVersion.Size = new System.Drawing.Size(229, 20);
            this.TB_APCVersion.TabIndex = 58;
            this.TB_APCVersion.Text = "-";
            this.TB_APCVersion.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(6, 251);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(31, 13);
            this.label24.TabIndex = 57;
            this.label24.Text = "APC:";
            // 
            // TB_NVIDIA
            // 
            this.TB_NVIDIA.Location = new System.Drawing.Point(93, 222);
            this.TB_NVIDIA.Name = "TB_NVIDIA";
            this.TB_NVIDIA.Size = new System.Drawing.Size(229, 20);
            this.TB_NVIDIA.TabIndex = 56;
            this.TB_NVIDIA.Text = "-";
            this.TB_NVIDIA.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label113
            // 
            this.label113.AutoSize = true;
            this.label113.Location = new System.Drawing.Point(6, 225);
            this.label113.Name = "label113";
            this.label113.Size = new System.Drawing.Size(46, 13);
            this.label113.TabIndex = 55;
            this.label113.Text = "NVIDIA:";
            // 
            // label73
            // 
            this.label73.AutoSize = true;
            this.label73.Location = new System.Drawing.Point(6, 196);
            this.label73.Name = "label73";
            this.label73.Size = new System.Drawing.Size(60, 13);
            this.label73.TabIndex = 53;
            this.label73.Text = "VC_Redist:";
            // 
            // TB_VC_RedistVersion
            // 
            this.TB_VC_RedistVersion.Location = new System.Drawing.Point(93, 196);
            this.TB_VC_RedistVersion.Name = "TB_VC_RedistVersion";
            this.TB_VC_RedistVersion.Size = new System.Drawing.Size(229, 20);
            this.TB_VC_RedistVersion.TabIndex = 54;
            this.TB_VC_RedistVersion.Text = "-";
            this.TB_VC_RedistVersion.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label117
            // 
            this.label117.AutoSize = true;
            this.label117.Location = new System.Drawing.Point(6, 170);
            this.label117.Name = "label117";
            this.label117.Size = new System.Drawing.Size(62, 13);
            this.label117.TabIndex = 51;
            this.label117.Text = "Framework:";
            // 
            // tbFrameworkVersion
            // 
            this.tbFrameworkVersion.Location = new System.Drawing.Point(93, 170);
            this.tbFrameworkVersion.Name = "tbFrameworkVersion";
            this.tbFrameworkVersion.Size = new System.Drawing.Size(229, 20);
            this.tbFrameworkVersion.TabIndex = 52;
            this.tbFrameworkVersion.Text = "-";
            this.tbFrameworkVersion.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tbIDS
            // 
            this.tbIDS.Location = new System.Drawing.Point(93, 92);
            this.tbIDS.Name = "tbIDS";
            this.tbIDS.Size = new System.Drawing.Size(229, 20);
            this.tbIDS.TabIndex = 50;
            this.tbIDS.Text = "-";
            this.tbIDS.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tbMV
            // 
            this.tbMV.Location = new System.Drawing.Point(93, 66);
            this.tbMV.Name = "tbMV";
            this.tbMV.Size = new System.Drawing.Size(229, 20);
            this.tbMV.TabIndex = 43;
            this.tbMV.Text = "-";
            this.tbMV.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point(6, 69);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(66, 13);
            this.label25.TabIndex = 22;
            this.label25.Text = "MatrixVision:";
            // 
            // label116
            // 
            this.label116.AutoSize = true;
            this.label116.Location = new System.Drawing.Point(6, 95);
            this.label116.Name = "label116";
            this.label116.Size = new System.Drawing.Size(28, 13);
            this.label116.TabIndex = 49;
            this.label116.Text = "IDS:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 144);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(56, 13);
            this.label5.TabIndex = 31;
            this.label5.Text = "MatroxLib:";
            // 
            // tbMatroxLibVersion
            // 
            this.tbMatroxLibVersion.Location = new System.Drawing.Point(93, 144);
            this.tbMatroxLibVersion.Name = "tbMatroxLibVersion";
            this.tbMatroxLibVersion.Size = new System.Drawing.Size(229, 20);
            this.tbMatroxLibVersion.TabIndex = 47;
            this.tbMatroxLibVersion.Text = "-";
            this.tbMatroxLibVersion.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btnGetSoftwareInformation
            // 
            this.btnGetSoftwareInformation.Location = new System.Drawing.Point(93, 15);
            this.btnGetSoftwareInformation.Name = "btnGetSoftwareInformation";
            this.btnGetSoftwareInformation.Size = new System.Drawing.Size(229, 21);
            this.btnGetSoftwareInformation.TabIndex = 40;
            this.btnGetSoftwareInformation.Text = "Get Software Information";
            this.btnGetSoftwareInformation.UseVisualStyleBackColor = true;
            this.btnGetSoftwareInformation.Click += new System.EventHandler(this.btTSUpgrade_Click);
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(6, 43);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(60, 13);
            this.label22.TabIndex = 18;
            this.label22.Text = "TubeScan:";
            // 
            // btnGetTeamViewerId
            // 
            this.btnGetTeamViewerId.Location = new System.Drawing.Point(258, 117);
            this.btnGetTeamViewerId.Name = "btnGetTeamViewerId";
            this.btnGetTeamViewerId.Size = new System.Drawing.Size(64, 21);
            this.btnGetTeamViewerId.TabIndex = 46;
            this.btnGetTeamViewerId.Text = "Get ID";
            this.btnGetTeamViewerId.UseVisualStyleBackColor = true;
            this.btnGetTeamViewerId.Click += new System.EventHandler(this.button8_Click);
            // 
            // tbTSVersion
            // 
            this.tbTSVersion.Location = new System.Drawing.Point(93, 40);
            this.tbTSVersion.Name = "tbTSVersion";
            this.tbTSVersion.Size = new System.Drawing.Size(229, 20);
            this.tbTSVersion.TabIndex = 39;
            this.tbTSVersion.TabStop = false;
            this.tbTSVersion.Text = "-";
            this.tbTSVersion.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbTSVersion.TextChanged += new System.EventHandler(this.tbTSVersion_TextChanged);
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(6, 121);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(83, 13);
            this.label26.TabIndex = 24;
            this.label26.Text = "TeamViewer-ID:";
            // 
            // tbTeamViewerID
            // 
            this.tbTeamViewerID.Location = new System.Drawing.Point(93, 118);
            this.tbTeamViewerID.Name = "tbTeamViewerID";
            this.tbTeamViewerID.Size = new System.Drawing.Size(159, 20);
            this.tbTeamViewerID.TabIndex = 45;
            this.tbTeamViewerID.Text = "-";
            this.tbTeamViewerID.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tabLicenses
            // 
            this.tabLicenses.Controls.Add(this.groupBox8);
            this.tabLicenses.Controls.Add(this.GB_SelectededLicenses);
            this.tabLicenses.Controls.Add(this.btnSaveLicense);
            this.tabLicenses.Controls.Add(this.lvLicenses);
            this.tabLicenses.Controls.Add(this.btnGetLicenses);
            this.tabLicenses.Location = new System.Drawing.Point(4, 22);
            this.tabLicenses.Name = "tabLicenses";
            this.tabLicenses.Padding = new System.Windows.Forms.Padding(3);
            this.tabLicenses.Size = new System.Drawing.Size(1573, 746);
            this.tabLicenses.TabIndex = 6;
            this.tabLicenses.Text = "TubeScan Licenses";
            this.tabLicenses.UseVisualStyleBackColor = true;
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.button18);
            this.groupBox8.Controls.Add(this.TB_LicenceIDs);
            this.groupBox8.Location = new System.Drawing.Point(6, 335);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(114, 112);
            this.groupBox8.TabIndex = 10006;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "LicenseIDs:";
            // 
            // button18
            // 
            this.button18.Location = new System.Drawing.Point(6, 77);
            this.button18.Name = "button18";
            this.button18.Size = new System.Drawing.Size(100, 23);
            this.button18.TabIndex = 207;
            this.button18.TabStop = false;
            this.button18.Text = "Edit";
            this.button18.UseVisualStyleBackColor = true;
            this.button18.Click += new System.EventHandler(this.button18_Click_1);
            // 
            // TB_LicenceIDs
            // 
            this.TB_LicenceIDs.Location = new System.Drawing.Point(6, 19);
            this.TB_LicenceIDs.Multiline = true;
            this.TB_LicenceIDs.Name = "TB_LicenceIDs";
            this.TB_LicenceIDs.ReadOnly = true;
            this.TB_LicenceIDs.Size = new System.Drawing.Size(100, 52);
            this.TB_LicenceIDs.TabIndex = 10003;
            // 
            // GB_SelectededLicenses
            // 
            this.GB_SelectededLicenses.Controls.Add(this.btnDisabled);
            this.GB_SelectededLicenses.Controls.Add(this.groupExpiryDate);
            this.GB_SelectededLicenses.Controls.Add(this.btnUnlimited);
            this.GB_SelectededLicenses.Location = new System.Drawing.Point(126, 335);
            this.GB_SelectededLicenses.Name = "GB_SelectededLicenses";
            this.GB_SelectededLicenses.Size = new System.Drawing.Size(265, 112);
            this.GB_SelectededLicenses.TabIndex = 10005;
            this.GB_SelectededLicenses.TabStop = false;
            this.GB_SelectededLicenses.Text = "Selected Licenses";
            this.GB_SelectededLicenses.Enter += new System.EventHandler(this.GB_SelectededLicenses_Enter);
            // 
            // btnDisabled
            // 
            this.btnDisabled.Location = new System.Drawing.Point(155, 77);
            this.btnDisabled.Name = "btnDisabled";
            this.btnDisabled.Size = new System.Drawing.Size(99, 23);
            this.btnDisabled.TabIndex = 72;
            this.btnDisabled.TabStop = false;
            this.btnDisabled.Text = "Set Disabled";
            this.btnDisabled.UseVisualStyleBackColor = true;
            this.btnDisabled.Click += new System.EventHandler(this.btnDisabled_Click);
            // 
            // groupExpiryDate
            // 
            this.groupExpiryDate.Controls.Add(this.dtpExpiryDate);
            this.groupExpiryDate.Controls.Add(this.tbExpiryDays);
            this.groupExpiryDate.Controls.Add(this.btnChangeExpiryDate);
            this.groupExpiryDate.Location = new System.Drawing.Point(6, 19);
            this.groupExpiryDate.Name = "groupExpiryDate";
            this.groupExpiryDate.Size = new System.Drawing.Size(248, 52);
            this.groupExpiryDate.TabIndex = 10001;
            this.groupExpiryDate.TabStop = false;
            this.groupExpiryDate.Text = "Expiry date:";
            // 
            // dtpExpiryDate
            // 
            this.dtpExpiryDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpExpiryDate.Location = new System.Drawing.Point(6, 19);
            this.dtpExpiryDate.Name = "dtpExpiryDate";
            this.dtpExpiryDate.Size = new System.Drawing.Size(89, 20);
            this.dtpExpiryDate.TabIndex = 69;
            this.dtpExpiryDate.TabStop = false;
            this.dtpExpiryDate.ValueChanged += new System.EventHandler(this.dtpExpiryDate_ValueChanged);
            // 
            // tbExpiryDays
            // 
            this.tbExpiryDays.Location = new System.Drawing.Point(101, 19);
            this.tbExpiryDays.Name = "tbExpiryDays";
            this.tbExpiryDays.Size = new System.Drawing.Size(42, 20);
            this.tbExpiryDays.TabIndex = 206;
            this.tbExpiryDays.TabStop = false;
            this.tbExpiryDays.Text = "-";
            this.tbExpiryDays.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbExpiryDays.TextChanged += new System.EventHandler(this.tbExpiryDays_TextChanged);
            // 
            // btnChangeExpiryDate
            // 
            this.btnChangeExpiryDate.Location = new System.Drawing.Point(149, 18);
            this.btnChangeExpiryDate.Name = "btnChangeExpiryDate";
            this.btnChangeExpiryDate.Size = new System.Drawing.Size(93, 21);
            this.btnChangeExpiryDate.TabIndex = 70;
            this.btnChangeExpiryDate.TabStop = false;
            this.btnChangeExpiryDate.Text = "Change";
            this.btnChangeExpiryDate.UseVisualStyleBackColor = true;
            this.btnChangeExpiryDate.Click += new System.EventHandler(this.btnChangeExpiryDate_Click);
            // 
            // btnUnlimited
            // 
            this.btnUnlimited.Location = new System.Drawing.Point(6, 77);
            this.btnUnlimited.Name = "btnUnlimited";
            this.btnUnlimited.Size = new System.Drawing.Size(143, 23);
            this.btnUnlimited.TabIndex = 71;
            this.btnUnlimited.TabStop = false;
            this.btnUnlimited.Text = "Set Unlimited";
            this.btnUnlimited.UseVisualStyleBackColor = true;
            this.btnUnlimited.Click += new System.EventHandler(this.btnUnlimited_Click);
            // 
            // btnSaveLicense
            // 
            this.btnSaveLicense.Location = new System.Drawing.Point(480, 368);
            this.btnSaveLicense.Name = "btnSaveLicense";
            this.btnSaveLicense.Size = new System.Drawing.Size(141, 27);
            this.btnSaveLicense.TabIndex = 10003;
            this.btnSaveLicense.Text = "Save License";
            this.btnSaveLicense.UseVisualStyleBackColor = true;
            this.btnSaveLicense.Click += new System.EventHandler(this.btnSaveLicense_Click);
            // 
            // lvLicenses
            // 
            this.lvLicenses.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chLicense,
            this.chLicenseValidity,
            this.chNewLicenseValidity});
            this.lvLicenses.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lvLicenses.FullRowSelect = true;
            this.lvLicenses.HideSelection = false;
            this.lvLicenses.Location = new System.Drawing.Point(6, 6);
            this.lvLicenses.Name = "lvLicenses";
            this.lvLicenses.Size = new System.Drawing.Size(615, 323);
            this.lvLicenses.TabIndex = 10004;
            this.lvLicenses.UseCompatibleStateImageBehavior = false;
            this.lvLicenses.View = System.Windows.Forms.View.Details;
            this.lvLicenses.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvLicenses_ColumnClick);
            this.lvLicenses.SelectedIndexChanged += new System.EventHandler(this.lvLicenses_SelectedIndexChanged);
            // 
            // chLicense
            // 
            this.chLicense.Text = "License";
            this.chLicense.Width = 168;
            // 
            // chLicenseValidity
            // 
            this.chLicenseValidity.Text = "Validity";
            this.chLicenseValidity.Width = 167;
            // 
            // chNewLicenseValidity
            // 
            this.chNewLicenseValidity.Text = "New Validity";
            this.chNewLicenseValidity.Width = 148;
            // 
            // btnGetLicenses
            // 
            this.btnGetLicenses.Location = new System.Drawing.Point(480, 335);
            this.btnGetLicenses.Name = "btnGetLicenses";
            this.btnGetLicenses.Size = new System.Drawing.Size(141, 27);
            this.btnGetLicenses.TabIndex = 10002;
            this.btnGetLicenses.Text = "Load License";
            this.btnGetLicenses.UseVisualStyleBackColor = true;
            this.btnGetLicenses.Click += new System.EventHandler(this.btnLoadLicenses_Click);
            // 
            // tabTubeScanCalibration
            // 
            this.tabTubeScanCalibration.AutoScroll = true;
            this.tabTubeScanCalibration.Controls.Add(this.panel_TSMainSettings);
            this.tabTubeScanCalibration.Controls.Add(this.groupCamera3);
            this.tabTubeScanCalibration.Controls.Add(this.groupCamera2);
            this.tabTubeScanCalibration.Controls.Add(this.btn_ReloadEncoderSettings);
            this.tabTubeScanCalibration.Controls.Add(this.cbCameraCount);
            this.tabTubeScanCalibration.Controls.Add(this.label31);
            this.tabTubeScanCalibration.Controls.Add(this.groupCamera1);
            this.tabTubeScanCalibration.Controls.Add(this.groupChecklistTubeScanCalibration);
            this.tabTubeScanCalibration.Location = new System.Drawing.Point(4, 22);
            this.tabTubeScanCalibration.Name = "tabTubeScanCalibration";
            this.tabTubeScanCalibration.Padding = new System.Windows.Forms.Padding(3);
            this.tabTubeScanCalibration.Size = new System.Drawing.Size(1573, 746);
            this.tabTubeScanCalibration.TabIndex = 2;
            this.tabTubeScanCalibration.Text = "TubeScan Calibration";
            this.tabTubeScanCalibration.UseVisualStyleBackColor = true;
            // 
            // panel_TSMainSettings
            // 
            this.panel_TSMainSettings.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel_TSMainSettings.Controls.Add(this.groupBox9);
            this.panel_TSMainSettings.Controls.Add(this.GB_ScanModeSettings);
            this.panel_TSMainSettings.Controls.Add(this.GB_AdditionalTS_Settings);
            this.panel_TSMainSettings.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_TSMainSettings.Location = new System.Drawing.Point(3, 553);
            this.panel_TSMainSettings.Name = "panel_TSMainSettings";
            this.panel_TSMainSettings.Size = new System.Drawing.Size(1567, 190);
            this.panel_TSMainSettings.TabIndex = 153;
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.CB_ISO_Ground);
            this.groupBox9.Controls.Add(this.label140);
            this.groupBox9.Controls.Add(this.TB_RelaisCount);
            this.groupBox9.Controls.Add(this.label48);
            this.groupBox9.Controls.Add(this.label138);
            this.groupBox9.Controls.Add(this.label72);
            this.groupBox9.Controls.Add(this.TB_ControllerFirmware);
            this.groupBox9.Controls.Add(this.label137);
            this.groupBox9.Controls.Add(this.CB_ISO_V24);
            this.groupBox9.Controls.Add(this.TB_ControllerVersion);
            this.groupBox9.Location = new System.Drawing.Point(391, 6);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(217, 158);
            this.groupBox9.TabIndex = 98;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Controller Information";
            // 
            // CB_ISO_Ground
            // 
            this.CB_ISO_Ground.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CB_ISO_Ground.FormattingEnabled = true;
            this.CB_ISO_Ground.Items.AddRange(new object[] {
            "True",
            "False"});
            this.CB_ISO_Ground.Location = new System.Drawing.Point(114, 128);
            this.CB_ISO_Ground.Name = "CB_ISO_Ground";
            this.CB_ISO_Ground.Size = new System.Drawing.Size(87, 21);
            this.CB_ISO_Ground.TabIndex = 106;
            // 
            // label140
            // 
            this.label140.AutoSize = true;
            this.label140.Location = new System.Drawing.Point(6, 78);
            this.label140.Name = "label140";
            this.label140.Size = new System.Drawing.Size(69, 13);
            this.label140.TabIndex = 101;
            this.label140.Text = "Relais count:";
            // 
            // TB_RelaisCount
            // 
            this.TB_RelaisCount.Location = new System.Drawing.Point(114, 75);
            this.TB_RelaisCount.Name = "TB_RelaisCount";
            this.TB_RelaisCount.Size = new System.Drawing.Size(87, 20);
            this.TB_RelaisCount.TabIndex = 102;
            this.TB_RelaisCount.Text = "4";
            this.TB_RelaisCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label48
            // 
            this.label48.AutoSize = true;
            this.label48.Location = new System.Drawing.Point(6, 103);
            this.label48.Name = "label48";
            this.label48.Size = new System.Drawing.Size(47, 13);
            this.label48.TabIndex = 103;
            this.label48.Text = "ISO V24";
            // 
            // label138
            // 
            this.label138.AutoSize = true;
            this.label138.Location = new System.Drawing.Point(6, 53);
            this.label138.Name = "label138";
            this.label138.Size = new System.Drawing.Size(99, 13);
            this.label138.TabIndex = 98;
            this.label138.Text = "Controller Firmware:";
            // 
            // label72
            // 
            this.label72.AutoSize = true;
            this.label72.Location = new System.Drawing.Point(6, 131);
            this.label72.Name = "label72";
            this.label72.Size = new System.Drawing.Size(63, 13);
            this.label72.TabIndex = 105;
            this.label72.Text = "ISO Ground";
            // 
            // TB_ControllerFirmware
            // 
            this.TB_ControllerFirmware.Location = new System.Drawing.Point(114, 50);
            this.TB_ControllerFirmware.Name = "TB_ControllerFirmware";
            this.TB_ControllerFirmware.Size = new System.Drawing.Size(87, 20);
            this.TB_ControllerFirmware.TabIndex = 99;
            this.TB_ControllerFirmware.Text = "-";
            this.TB_ControllerFirmware.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label137
            // 
            this.label137.AutoSize = true;
            this.label137.Location = new System.Drawing.Point(6, 27);
            this.label137.Name = "label137";
            this.label137.Size = new System.Drawing.Size(92, 13);
            this.label137.TabIndex = 96;
            this.label137.Text = "Controller Version:";
            // 
            // CB_ISO_V24
            // 
            this.CB_ISO_V24.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CB_ISO_V24.FormattingEnabled = true;
            this.CB_ISO_V24.Items.AddRange(new object[] {
            "True",
            "False"});
            this.CB_ISO_V24.Location = new System.Drawing.Point(114, 101);
            this.CB_ISO_V24.Name = "CB_ISO_V24";
            this.CB_ISO_V24.Size = new System.Drawing.Size(87, 21);
            this.CB_ISO_V24.TabIndex = 104;
            // 
            // TB_ControllerVersion
            // 
            this.TB_ControllerVersion.Location = new System.Drawing.Point(114, 24);
            this.TB_ControllerVersion.Name = "TB_ControllerVersion";
            this.TB_ControllerVersion.Size = new System.Drawing.Size(87, 20);
            this.TB_ControllerVersion.TabIndex = 97;
            this.TB_ControllerVersion.Text = "-";
            this.TB_ControllerVersion.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // GB_ScanModeSettings
            // 
            this.GB_ScanModeSettings.Controls.Add(this.CB_Encoderresolution);
            this.GB_ScanModeSettings.Controls.Add(this.label27);
            this.GB_ScanModeSettings.Controls.Add(this.tbGlobalOffsetRefBr);
            this.GB_ScanModeSettings.Controls.Add(this.label85);
            this.GB_ScanModeSettings.Controls.Add(this.tbGlobalOffsetReflective);
            this.GB_ScanModeSettings.Controls.Add(this.tbCompFactorReflectiveBright);
            this.GB_ScanModeSettings.Controls.Add(this.label132);
            this.GB_ScanModeSettings.Controls.Add(this.tbEncoderOffsetReflectiveBright);
            this.GB_ScanModeSettings.Controls.Add(this.tbGlobalOffsetNormal);
            this.GB_ScanModeSettings.Controls.Add(this.tbAOINormalY);
            this.GB_ScanModeSettings.Controls.Add(this.label39);
            this.GB_ScanModeSettings.Controls.Add(this.tbEncoderOffsetNormal);
            this.GB_ScanModeSettings.Controls.Add(this.tbCompFactorReflective);
            this.GB_ScanModeSettings.Controls.Add(this.label41);
            this.GB_ScanModeSettings.Controls.Add(this.label40);
            this.GB_ScanModeSettings.Controls.Add(this.tbFDNormalCam1);
            this.GB_ScanModeSettings.Controls.Add(this.label43);
            this.GB_ScanModeSettings.Controls.Add(this.tbEncoderOffsetReflective);
            this.GB_ScanModeSettings.Controls.Add(this.label50);
            this.GB_ScanModeSettings.Controls.Add(this.tbCompFactorNormal);
            this.GB_ScanModeSettings.Controls.Add(this.tbAOINormalX);
            this.GB_ScanModeSettings.Controls.Add(this.label44);
            this.GB_ScanModeSettings.Location = new System.Drawing.Point(4, 4);
            this.GB_ScanModeSettings.Name = "GB_ScanModeSettings";
            this.GB_ScanModeSettings.Size = new System.Drawing.Size(381, 160);
            this.GB_ScanModeSettings.TabIndex = 25;
            this.GB_ScanModeSettings.TabStop = false;
            this.GB_ScanModeSettings.Text = "Scan Mode Settings";
            // 
            // CB_Encoderresolution
            // 
            this.CB_Encoderresolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CB_Encoderresolution.FormattingEnabled = true;
            this.CB_Encoderresolution.Items.AddRange(new object[] {
            "0.05555",
            "0.08",
            "0.1111"});
            this.CB_Encoderresolution.Location = new System.Drawing.Point(122, 133);
            this.CB_Encoderresolution.Name = "CB_Encoderresolution";
            this.CB_Encoderresolution.Size = new System.Drawing.Size(79, 21);
            this.CB_Encoderresolution.TabIndex = 96;
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Location = new System.Drawing.Point(6, 136);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(100, 13);
            this.label27.TabIndex = 131;
            this.label27.Text = "Encoder Resolution";
            // 
            // tbGlobalOffsetRefBr
            // 
            this.tbGlobalOffsetRefBr.Location = new System.Drawing.Point(293, 29);
            this.tbGlobalOffsetRefBr.Name = "tbGlobalOffsetRefBr";
            this.tbGlobalOffsetRefBr.Size = new System.Drawing.Size(80, 20);
            this.tbGlobalOffsetRefBr.TabIndex = 88;
            this.tbGlobalOffsetRefBr.Text = "-";
            this.tbGlobalOffsetRefBr.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label85
            // 
            this.label85.AutoSize = true;
            this.label85.Location = new System.Drawing.Point(7, 32);
            this.label85.Name = "label85";
            this.label85.Size = new System.Drawing.Size(101, 13);
            this.label85.TabIndex = 130;
            this.label85.Text = "Global Stripe Offset:";
            // 
            // tbGlobalOffsetReflective
            // 
            this.tbGlobalOffsetReflective.Location = new System.Drawing.Point(207, 29);
            this.tbGlobalOffsetReflective.Name = "tbGlobalOffsetReflective";
            this.tbGlobalOffsetReflective.Size = new System.Drawing.Size(80, 20);
            this.tbGlobalOffsetReflective.TabIndex = 87;
            this.tbGlobalOffsetReflective.Text = "-";
            this.tbGlobalOffsetReflective.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tbCompFactorReflectiveBright
            // 
            this.tbCompFactorReflectiveBright.Location = new System.Drawing.Point(293, 81);
            this.tbCompFactorReflectiveBright.Name = "tbCompFactorReflectiveBright";
            this.tbCompFactorReflectiveBright.Size = new System.Drawing.Size(80, 20);
            this.tbCompFactorReflectiveBright.TabIndex = 88;
            this.tbCompFactorReflectiveBright.Text = "-";
            this.tbCompFactorReflectiveBright.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label132
            // 
            this.label132.AutoSize = true;
            this.label132.BackColor = System.Drawing.Color.Transparent;
            this.label132.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label132.Location = new System.Drawing.Point(293, 13);
            this.label132.Name = "label132";
            this.label132.Size = new System.Drawing.Size(61, 15);
            this.label132.TabIndex = 86;
            this.label132.Text = "Refl. Bright";
            // 
            // tbEncoderOffsetReflectiveBright
            // 
            this.tbEncoderOffsetReflectiveBright.Location = new System.Drawing.Point(293, 55);
            this.tbEncoderOffsetReflectiveBright.Name = "tbEncoderOffsetReflectiveBright";
            this.tbEncoderOffsetReflectiveBright.Size = new System.Drawing.Size(80, 20);
            this.tbEncoderOffsetReflectiveBright.TabIndex = 87;
            this.tbEncoderOffsetReflectiveBright.Text = "-";
            this.tbEncoderOffsetReflectiveBright.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tbGlobalOffsetNormal
            // 
            this.tbGlobalOffsetNormal.Location = new System.Drawing.Point(122, 29);
            this.tbGlobalOffsetNormal.Name = "tbGlobalOffsetNormal";
            this.tbGlobalOffsetNormal.Size = new System.Drawing.Size(79, 20);
            this.tbGlobalOffsetNormal.TabIndex = 86;
            this.tbGlobalOffsetNormal.Text = "-";
            this.tbGlobalOffsetNormal.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tbAOINormalY
            // 
            this.tbAOINormalY.Location = new System.Drawing.Point(335, 107);
            this.tbAOINormalY.Name = "tbAOINormalY";
            this.tbAOINormalY.Size = new System.Drawing.Size(37, 20);
            this.tbAOINormalY.TabIndex = 83;
            this.tbAOINormalY.Text = "-";
            this.tbAOINormalY.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label39
            // 
            this.label39.AutoSize = true;
            this.label39.Location = new System.Drawing.Point(6, 58);
            this.label39.Name = "label39";
            this.label39.Size = new System.Drawing.Size(81, 13);
            this.label39.TabIndex = 8;
            this.label39.Text = "Encoder Offset:";
            // 
            // tbEncoderOffsetNormal
            // 
            this.tbEncoderOffsetNormal.Location = new System.Drawing.Point(122, 55);
            this.tbEncoderOffsetNormal.Name = "tbEncoderOffsetNormal";
            this.tbEncoderOffsetNormal.Size = new System.Drawing.Size(79, 20);
            this.tbEncoderOffsetNormal.TabIndex = 78;
            this.tbEncoderOffsetNormal.Text = "-";
            this.tbEncoderOffsetNormal.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tbCompFactorReflective
            // 
            this.tbCompFactorReflective.Location = new System.Drawing.Point(207, 81);
            this.tbCompFactorReflective.Name = "tbCompFactorReflective";
            this.tbCompFactorReflective.Size = new System.Drawing.Size(80, 20);
            this.tbCompFactorReflective.TabIndex = 81;
            this.tbCompFactorReflective.Text = "-";
            this.tbCompFactorReflective.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label41
            // 
            this.label41.AutoSize = true;
            this.label41.BackColor = System.Drawing.Color.Transparent;
            this.label41.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label41.Location = new System.Drawing.Point(122, 13);
            this.label41.Name = "label41";
            this.label41.Size = new System.Drawing.Size(42, 15);
            this.label41.TabIndex = 11;
            this.label41.Text = "Normal";
            // 
            // label40
            // 
            this.label40.AutoSize = true;
            this.label40.BackColor = System.Drawing.Color.Transparent;
            this.label40.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label40.Location = new System.Drawing.Point(207, 13);
            this.label40.Name = "label40";
            this.label40.Size = new System.Drawing.Size(57, 15);
            this.label40.TabIndex = 18;
            this.label40.Text = "Reflective";
            // 
            // label43
            // 
            this.label43.AutoSize = true;
            this.label43.Location = new System.Drawing.Point(6, 84);
            this.label43.Name = "label43";
            this.label43.Size = new System.Drawing.Size(110, 13);
            this.label43.TabIndex = 13;
            this.label43.Text = "Compensation Factor:";
            // 
            // tbEncoderOffsetReflective
            // 
            this.tbEncoderOffsetReflective.Location = new System.Drawing.Point(207, 55);
            this.tbEncoderOffsetReflective.Name = "tbEncoderOffsetReflective";
            this.tbEncoderOffsetReflective.Size = new System.Drawing.Size(80, 20);
            this.tbEncoderOffsetReflective.TabIndex = 79;
            this.tbEncoderOffsetReflective.Text = "-";
            this.tbEncoderOffsetReflective.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tbCompFactorNormal
            // 
            this.tbCompFactorNormal.Location = new System.Drawing.Point(122, 81);
            this.tbCompFactorNormal.Name = "tbCompFactorNormal";
            this.tbCompFactorNormal.Size = new System.Drawing.Size(79, 20);
            this.tbCompFactorNormal.TabIndex = 80;
            this.tbCompFactorNormal.Text = "-";
            this.tbCompFactorNormal.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tbAOINormalX
            // 
            this.tbAOINormalX.Location = new System.Drawing.Point(292, 107);
            this.tbAOINormalX.Name = "tbAOINormalX";
            this.tbAOINormalX.Size = new System.Drawing.Size(37, 20);
            this.tbAOINormalX.TabIndex = 82;
            this.tbAOINormalX.Text = "-";
            this.tbAOINormalX.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label44
            // 
            this.label44.AutoSize = true;
            this.label44.Location = new System.Drawing.Point(212, 110);
            this.label44.Name = "label44";
            this.label44.Size = new System.Drawing.Size(56, 13);
            this.label44.TabIndex = 15;
            this.label44.Text = "AOI (X/Y):";
            // 
            // GB_AdditionalTS_Settings
            // 
            this.GB_AdditionalTS_Settings.Controls.Add(this.cbHasUVLight);
            this.GB_AdditionalTS_Settings.Controls.Add(this.label119);
            this.GB_AdditionalTS_Settings.Controls.Add(this.label98);
            this.GB_AdditionalTS_Settings.Controls.Add(this.CB_EdgeTolerant);
            this.GB_AdditionalTS_Settings.Controls.Add(this.label118);
            this.GB_AdditionalTS_Settings.Controls.Add(this.label97);
            this.GB_AdditionalTS_Settings.Controls.Add(this.tbFOV);
            this.GB_AdditionalTS_Settings.Controls.Add(this.label115);
            this.GB_AdditionalTS_Settings.Controls.Add(this.label99);
            this.GB_AdditionalTS_Settings.Controls.Add(this.label142);
            this.GB_AdditionalTS_Settings.Controls.Add(this.cbHasMirror);
            this.GB_AdditionalTS_Settings.Controls.Add(this.label141);
            this.GB_AdditionalTS_Settings.Controls.Add(this.cbHasContourLight);
            this.GB_AdditionalTS_Settings.Controls.Add(this.tbSubSamplingVertical);
            this.GB_AdditionalTS_Settings.Controls.Add(this.cbHasBackLight1);
            this.GB_AdditionalTS_Settings.Controls.Add(this.tbTubeScanWidthMM);
            this.GB_AdditionalTS_Settings.Controls.Add(this.label100);
            this.GB_AdditionalTS_Settings.Controls.Add(this.label16);
            this.GB_AdditionalTS_Settings.Controls.Add(this.label120);
            this.GB_AdditionalTS_Settings.Controls.Add(this.tbSubSamplingHorizontal);
            this.GB_AdditionalTS_Settings.Controls.Add(this.label18);
            this.GB_AdditionalTS_Settings.Location = new System.Drawing.Point(614, 3);
            this.GB_AdditionalTS_Settings.Name = "GB_AdditionalTS_Settings";
            this.GB_AdditionalTS_Settings.Size = new System.Drawing.Size(371, 161);
            this.GB_AdditionalTS_Settings.TabIndex = 71;
            this.GB_AdditionalTS_Settings.TabStop = false;
            this.GB_AdditionalTS_Settings.Text = "Additional Settings";
            // 
            // cbHasUVLight
            // 
            this.cbHasUVLight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHasUVLight.FormattingEnabled = true;
            this.cbHasUVLight.Items.AddRange(new object[] {
            "True",
            "False"});
            this.cbHasUVLight.Location = new System.Drawing.Point(82, 105);
            this.cbHasUVLight.Name = "cbHasUVLight";
            this.cbHasUVLight.Size = new System.Drawing.Size(54, 21);
            this.cbHasUVLight.TabIndex = 95;
            // 
            // label119
            // 
            this.label119.AutoSize = true;
            this.label119.Location = new System.Drawing.Point(335, 105);
            this.label119.Name = "label119";
            this.label119.Size = new System.Drawing.Size(23, 13);
            this.label119.TabIndex = 88;
            this.label119.Text = "mm";
            // 
            // label98
            // 
            this.label98.AutoSize = true;
            this.label98.Location = new System.Drawing.Point(6, 78);
            this.label98.Name = "label98";
            this.label98.Size = new System.Drawing.Size(70, 13);
            this.label98.TabIndex = 92;
            this.label98.Text = "Contour Light";
            // 
            // CB_EdgeTolerant
            // 
            this.CB_EdgeTolerant.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CB_EdgeTolerant.FormattingEnabled = true;
            this.CB_EdgeTolerant.Items.AddRange(new object[] {
            "",
            "True",
            "False"});
            this.CB_EdgeTolerant.Location = new System.Drawing.Point(242, 47);
            this.CB_EdgeTolerant.Name = "CB_EdgeTolerant";
            this.CB_EdgeTolerant.Size = new System.Drawing.Size(116, 21);
            this.CB_EdgeTolerant.TabIndex = 89;
            // 
            // label118
            // 
            this.label118.AutoSize = true;
            this.label118.Location = new System.Drawing.Point(335, 79);
            this.label118.Name = "label118";
            this.label118.Size = new System.Drawing.Size(23, 13);
            this.label118.TabIndex = 87;
            this.label118.Text = "mm";
            // 
            // label97
            // 
            this.label97.AutoSize = true;
            this.label97.Location = new System.Drawing.Point(6, 53);
            this.label97.Name = "label97";
            this.label97.Size = new System.Drawing.Size(58, 13);
            this.label97.TabIndex = 90;
            this.label97.Text = "Back Light";
            // 
            // tbFOV
            // 
            this.tbFOV.Location = new System.Drawing.Point(242, 102);
            this.tbFOV.Name = "tbFOV";
            this.tbFOV.Size = new System.Drawing.Size(87, 20);
            this.tbFOV.TabIndex = 22;
            this.tbFOV.TabStop = false;
            this.tbFOV.Text = "-";
            this.tbFOV.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label115
            // 
            this.label115.AutoSize = true;
            this.label115.Location = new System.Drawing.Point(147, 108);
            this.label115.Name = "label115";
            this.label115.Size = new System.Drawing.Size(70, 13);
            this.label115.TabIndex = 23;
            this.label115.Text = "Field of View:";
            // 
            // label99
            // 
            this.label99.AutoSize = true;
            this.label99.Location = new System.Drawing.Point(6, 103);
            this.label99.Name = "label99";
            this.label99.Size = new System.Drawing.Size(48, 13);
            this.label99.TabIndex = 94;
            this.label99.Text = "UV Light";
            // 
            // label142
            // 
            this.label142.AutoSize = true;
            this.label142.Location = new System.Drawing.Point(147, 53);
            this.label142.Name = "label142";
            this.label142.Size = new System.Drawing.Size(77, 13);
            this.label142.TabIndex = 88;
            this.label142.Text = "Edge Tolerant:";
            // 
            // cbHasMirror
            // 
            this.cbHasMirror.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHasMirror.FormattingEnabled = true;
            this.cbHasMirror.Items.AddRange(new object[] {
            "True",
            "False"});
            this.cbHasMirror.Location = new System.Drawing.Point(82, 24);
            this.cbHasMirror.Name = "cbHasMirror";
            this.cbHasMirror.Size = new System.Drawing.Size(54, 21);
            this.cbHasMirror.TabIndex = 89;
            // 
            // label141
            // 
            this.label141.AutoSize = true;
            this.label141.Location = new System.Drawing.Point(147, 27);
            this.label141.Name = "label141";
            this.label141.Size = new System.Drawing.Size(75, 13);
            this.label141.TabIndex = 87;
            this.label141.Text = "Sub Sampling:";
            // 
            // cbHasContourLight
            // 
            this.cbHasContourLight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHasContourLight.FormattingEnabled = true;
            this.cbHasContourLight.Items.AddRange(new object[] {
            "True",
            "False"});
            this.cbHasContourLight.Location = new System.Drawing.Point(82, 78);
            this.cbHasContourLight.Name = "cbHasContourLight";
            this.cbHasContourLight.Size = new System.Drawing.Size(54, 21);
            this.cbHasContourLight.TabIndex = 93;
            // 
            // tbSubSamplingVertical
            // 
            this.tbSubSamplingVertical.Location = new System.Drawing.Point(302, 24);
            this.tbSubSamplingVertical.Name = "tbSubSamplingVertical";
            this.tbSubSamplingVertical.Size = new System.Drawing.Size(56, 20);
            this.tbSubSamplingVertical.TabIndex = 22;
            this.tbSubSamplingVertical.TabStop = false;
            this.tbSubSamplingVertical.Text = "-";
            this.tbSubSamplingVertical.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // cbHasBackLight1
            // 
            this.cbHasBackLight1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHasBackLight1.FormattingEnabled = true;
            this.cbHasBackLight1.Items.AddRange(new object[] {
            "True",
            "False"});
            this.cbHasBackLight1.Location = new System.Drawing.Point(82, 51);
            this.cbHasBackLight1.Name = "cbHasBackLight1";
            this.cbHasBackLight1.Size = new System.Drawing.Size(54, 21);
            this.cbHasBackLight1.TabIndex = 91;
            // 
            // tbTubeScanWidthMM
            // 
            this.tbTubeScanWidthMM.Location = new System.Drawing.Point(242, 76);
            this.tbTubeScanWidthMM.Name = "tbTubeScanWidthMM";
            this.tbTubeScanWidthMM.Size = new System.Drawing.Size(87, 20);
            this.tbTubeScanWidthMM.TabIndex = 86;
            this.tbTubeScanWidthMM.Text = "-";
            this.tbTubeScanWidthMM.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label100
            // 
            this.label100.AutoSize = true;
            this.label100.Location = new System.Drawing.Point(6, 27);
            this.label100.Name = "label100";
            this.label100.Size = new System.Drawing.Size(55, 13);
            this.label100.TabIndex = 88;
            this.label100.Text = "Has Mirror";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.BackColor = System.Drawing.Color.Transparent;
            this.label16.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label16.Location = new System.Drawing.Point(302, 8);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(44, 15);
            this.label16.TabIndex = 23;
            this.label16.Text = "Vertical";
            // 
            // label120
            // 
            this.label120.AutoSize = true;
            this.label120.Location = new System.Drawing.Point(147, 82);
            this.label120.Name = "label120";
            this.label120.Size = new System.Drawing.Size(91, 13);
            this.label120.TabIndex = 11;
            this.label120.Text = "TubeScan Width:";
            // 
            // tbSubSamplingHorizontal
            // 
            this.tbSubSamplingHorizontal.Location = new System.Drawing.Point(242, 24);
            this.tbSubSamplingHorizontal.Name = "tbSubSamplingHorizontal";
            this.tbSubSamplingHorizontal.Size = new System.Drawing.Size(56, 20);
            this.tbSubSamplingHorizontal.TabIndex = 86;
            this.tbSubSamplingHorizontal.Text = "-";
            this.tbSubSamplingHorizontal.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.BackColor = System.Drawing.Color.Transparent;
            this.label18.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label18.Location = new System.Drawing.Point(242, 8);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(56, 15);
            this.label18.TabIndex = 11;
            this.label18.Text = "Horizontal";
            // 
            // groupCamera3
            // 
            this.groupCamera3.Controls.Add(this.btnGetFirmwareCam3);
            this.groupCamera3.Controls.Add(this.groupBox5);
            this.groupCamera3.Controls.Add(this.panel3);
            this.groupCamera3.Controls.Add(this.TB_FirmwareCam3);
            this.groupCamera3.Controls.Add(this.label135);
            this.groupCamera3.Controls.Add(this.cbExtRingCam3);
            this.groupCamera3.Controls.Add(this.cbLensCam3);
            this.groupCamera3.Controls.Add(this.label109);
            this.groupCamera3.Controls.Add(this.label110);
            this.groupCamera3.Controls.Add(this.tbCamModelCam3);
            this.groupCamera3.Controls.Add(this.label64);
            this.groupCamera3.Controls.Add(this.tbCamera3SN);
            this.groupCamera3.Controls.Add(this.label65);
            this.groupCamera3.Controls.Add(this.tbTimerDelayRefBrCam3);
            this.groupCamera3.Controls.Add(this.tbTimerDelayNormalCam3);
            this.groupCamera3.Controls.Add(this.label66);
            this.groupCamera3.Controls.Add(this.tbDigitalGainRefBrCam3);
            this.groupCamera3.Controls.Add(this.tbDigitalGainNormalCam3);
            this.groupCamera3.Controls.Add(this.label69);
            this.groupCamera3.Controls.Add(this.tbAnalogGainRefBrCam3);
            this.groupCamera3.Controls.Add(this.tbAnalogGainNormalCam3);
            this.groupCamera3.Controls.Add(this.label70);
            this.groupCamera3.Controls.Add(this.tbOffsetCam3RefBr);
            this.groupCamera3.Controls.Add(this.label71);
            this.groupCamera3.Controls.Add(this.tbOffsetCam3Normal);
            this.groupCamera3.Controls.Add(this.label75);
            this.groupCamera3.Controls.Add(this.label77);
            this.groupCamera3.Controls.Add(this.tbStripeOffsetCam3);
            this.groupCamera3.Controls.Add(this.label78);
            this.groupCamera3.Location = new System.Drawing.Point(607, 37);
            this.groupCamera3.Name = "groupCamera3";
            this.groupCamera3.Size = new System.Drawing.Size(292, 492);
            this.groupCamera3.TabIndex = 68;
            this.groupCamera3.TabStop = false;
            // 
            // btnGetFirmwareCam3
            // 
            this.btnGetFirmwareCam3.Location = new System.Drawing.Point(237, 91);
            this.btnGetFirmwareCam3.Name = "btnGetFirmwareCam3";
            this.btnGetFirmwareCam3.Size = new System.Drawing.Size(40, 21);
            this.btnGetFirmwareCam3.TabIndex = 208;
            this.btnGetFirmwareCam3.TabStop = false;
            this.btnGetFirmwareCam3.Text = "Get";
            this.btnGetFirmwareCam3.UseVisualStyleBackColor = true;
            this.btnGetFirmwareCam3.Click += new System.EventHandler(this.btnGetFirmwareCam3_Click);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.label74);
            this.groupBox5.Controls.Add(this.label84);
            this.groupBox5.Controls.Add(this.tbPaddingRightCam3);
        }
    }
}
