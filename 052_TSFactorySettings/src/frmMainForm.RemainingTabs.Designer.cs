using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using NLog;

namespace TS_Factory_Settings
{
    public partial class frmMainForm
    {
        private void InitializeComponentPart4()
        {
            // TB_SharpnessControlledBy
            // 
            this.TB_SharpnessControlledBy.Location = new System.Drawing.Point(132, 12);
            this.TB_SharpnessControlledBy.Name = "TB_SharpnessControlledBy";
            this.TB_SharpnessControlledBy.Size = new System.Drawing.Size(140, 20);
            this.TB_SharpnessControlledBy.TabIndex = 154;
            this.TB_SharpnessControlledBy.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label80
            // 
            this.label80.AutoSize = true;
            this.label80.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label80.Location = new System.Drawing.Point(3, 15);
            this.label80.Name = "label80";
            this.label80.Size = new System.Drawing.Size(123, 13);
            this.label80.TabIndex = 34;
            this.label80.Text = "Sharpness controlled by:";
            this.label80.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cbInspectionTested
            // 
            this.cbInspectionTested.AutoSize = true;
            this.cbInspectionTested.Location = new System.Drawing.Point(6, 282);
            this.cbInspectionTested.Name = "cbInspectionTested";
            this.cbInspectionTested.Size = new System.Drawing.Size(107, 17);
            this.cbInspectionTested.TabIndex = 133;
            this.cbInspectionTested.Text = "Inspection tested";
            this.cbInspectionTested.UseVisualStyleBackColor = true;
            // 
            // btnReloadFFC
            // 
            this.btnReloadFFC.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnReloadFFC.Location = new System.Drawing.Point(162, 95);
            this.btnReloadFFC.Name = "btnReloadFFC";
            this.btnReloadFFC.Size = new System.Drawing.Size(122, 20);
            this.btnReloadFFC.TabIndex = 25;
            this.btnReloadFFC.TabStop = false;
            this.btnReloadFFC.Text = "Reload FFC Data";
            this.btnReloadFFC.UseVisualStyleBackColor = true;
            this.btnReloadFFC.Click += new System.EventHandler(this.btnReloadFFC_Click);
            // 
            // cbFFCCreated
            // 
            this.cbFFCCreated.AutoSize = true;
            this.cbFFCCreated.Location = new System.Drawing.Point(6, 98);
            this.cbFFCCreated.Name = "cbFFCCreated";
            this.cbFFCCreated.Size = new System.Drawing.Size(155, 17);
            this.cbFFCCreated.TabIndex = 125;
            this.cbFFCCreated.Text = "FFC/Whitebalance created";
            this.cbFFCCreated.UseVisualStyleBackColor = true;
            // 
            // cbIO_Test_Ok
            // 
            this.cbIO_Test_Ok.AutoSize = true;
            this.cbIO_Test_Ok.Location = new System.Drawing.Point(6, 29);
            this.cbIO_Test_Ok.Name = "cbIO_Test_Ok";
            this.cbIO_Test_Ok.Size = new System.Drawing.Size(84, 17);
            this.cbIO_Test_Ok.TabIndex = 122;
            this.cbIO_Test_Ok.Text = "I/O Test OK";
            this.cbIO_Test_Ok.UseVisualStyleBackColor = true;
            // 
            // cbTabPlacementAdjusted
            // 
            this.cbTabPlacementAdjusted.AutoSize = true;
            this.cbTabPlacementAdjusted.Location = new System.Drawing.Point(6, 259);
            this.cbTabPlacementAdjusted.Name = "cbTabPlacementAdjusted";
            this.cbTabPlacementAdjusted.Size = new System.Drawing.Size(145, 17);
            this.cbTabPlacementAdjusted.TabIndex = 132;
            this.cbTabPlacementAdjusted.Text = "Tab 'Placement' adjusted";
            this.cbTabPlacementAdjusted.UseVisualStyleBackColor = true;
            // 
            // cbOffsetAdjusted
            // 
            this.cbOffsetAdjusted.AutoSize = true;
            this.cbOffsetAdjusted.Location = new System.Drawing.Point(6, 52);
            this.cbOffsetAdjusted.Name = "cbOffsetAdjusted";
            this.cbOffsetAdjusted.Size = new System.Drawing.Size(97, 17);
            this.cbOffsetAdjusted.TabIndex = 123;
            this.cbOffsetAdjusted.Text = "Offset adjusted";
            this.cbOffsetAdjusted.UseVisualStyleBackColor = true;
            // 
            // cbReverseModeTested
            // 
            this.cbReverseModeTested.AutoSize = true;
            this.cbReverseModeTested.Location = new System.Drawing.Point(6, 236);
            this.cbReverseModeTested.Name = "cbReverseModeTested";
            this.cbReverseModeTested.Size = new System.Drawing.Size(188, 17);
            this.cbReverseModeTested.TabIndex = 131;
            this.cbReverseModeTested.Text = "Reverse mode tested/deactivated";
            this.cbReverseModeTested.UseVisualStyleBackColor = true;
            // 
            // cbPaddingDetermined
            // 
            this.cbPaddingDetermined.AutoSize = true;
            this.cbPaddingDetermined.Location = new System.Drawing.Point(6, 190);
            this.cbPaddingDetermined.Name = "cbPaddingDetermined";
            this.cbPaddingDetermined.Size = new System.Drawing.Size(120, 17);
            this.cbPaddingDetermined.TabIndex = 129;
            this.cbPaddingDetermined.Text = "Padding determined";
            this.cbPaddingDetermined.UseVisualStyleBackColor = true;
            // 
            // cbGlobalOffsetAdjusted
            // 
            this.cbGlobalOffsetAdjusted.AutoSize = true;
            this.cbGlobalOffsetAdjusted.Location = new System.Drawing.Point(6, 213);
            this.cbGlobalOffsetAdjusted.Name = "cbGlobalOffsetAdjusted";
            this.cbGlobalOffsetAdjusted.Size = new System.Drawing.Size(205, 17);
            this.cbGlobalOffsetAdjusted.TabIndex = 130;
            this.cbGlobalOffsetAdjusted.Text = "Global Offset adjusted for \'Ref. Bright\'.";
            this.cbGlobalOffsetAdjusted.UseVisualStyleBackColor = true;
            // 
            // cbSharpnessAdjusted
            // 
            this.cbSharpnessAdjusted.AutoSize = true;
            this.cbSharpnessAdjusted.Location = new System.Drawing.Point(6, 75);
            this.cbSharpnessAdjusted.Name = "cbSharpnessAdjusted";
            this.cbSharpnessAdjusted.Size = new System.Drawing.Size(119, 17);
            this.cbSharpnessAdjusted.TabIndex = 124;
            this.cbSharpnessAdjusted.Text = "Sharpness adjusted";
            this.cbSharpnessAdjusted.UseVisualStyleBackColor = true;
            // 
            // cbGainAdjusted
            // 
            this.cbGainAdjusted.AutoSize = true;
            this.cbGainAdjusted.Location = new System.Drawing.Point(6, 121);
            this.cbGainAdjusted.Name = "cbGainAdjusted";
            this.cbGainAdjusted.Size = new System.Drawing.Size(202, 17);
            this.cbGainAdjusted.TabIndex = 126;
            this.cbGainAdjusted.Text = "Gain/FlashDuration entered/adjusted";
            this.cbGainAdjusted.UseVisualStyleBackColor = true;
            // 
            // cbENCOffsetAdjusted
            // 
            this.cbENCOffsetAdjusted.AutoSize = true;
            this.cbENCOffsetAdjusted.Location = new System.Drawing.Point(6, 144);
            this.cbENCOffsetAdjusted.Name = "cbENCOffsetAdjusted";
            this.cbENCOffsetAdjusted.Size = new System.Drawing.Size(237, 17);
            this.cbENCOffsetAdjusted.TabIndex = 127;
            this.cbENCOffsetAdjusted.Text = "ENC offset and Comp. factor are determined ";
            this.cbENCOffsetAdjusted.UseVisualStyleBackColor = true;
            // 
            // cbAOIAdjusted
            // 
            this.cbAOIAdjusted.AutoSize = true;
            this.cbAOIAdjusted.Location = new System.Drawing.Point(6, 167);
            this.cbAOIAdjusted.Name = "cbAOIAdjusted";
            this.cbAOIAdjusted.Size = new System.Drawing.Size(87, 17);
            this.cbAOIAdjusted.TabIndex = 128;
            this.cbAOIAdjusted.Text = "AOI adjusted";
            this.cbAOIAdjusted.UseVisualStyleBackColor = true;
            // 
            // tabVisualControl
            // 
            this.tabVisualControl.Controls.Add(this.groupChecklistVisualControl);
            this.tabVisualControl.Location = new System.Drawing.Point(4, 22);
            this.tabVisualControl.Name = "tabVisualControl";
            this.tabVisualControl.Padding = new System.Windows.Forms.Padding(3);
            this.tabVisualControl.Size = new System.Drawing.Size(1573, 746);
            this.tabVisualControl.TabIndex = 3;
            this.tabVisualControl.Text = "Visual Control";
            this.tabVisualControl.UseVisualStyleBackColor = true;
            // 
            // groupChecklistVisualControl
            // 
            this.groupChecklistVisualControl.BackColor = System.Drawing.Color.WhiteSmoke;
            this.groupChecklistVisualControl.Controls.Add(this.panel4);
            this.groupChecklistVisualControl.Controls.Add(this.cbScrewsControlled);
            this.groupChecklistVisualControl.Controls.Add(this.cbCoverScrewed);
            this.groupChecklistVisualControl.Controls.Add(this.cbCoverLabelled);
            this.groupChecklistVisualControl.Controls.Add(this.cbTubeScanLabeled);
            this.groupChecklistVisualControl.Controls.Add(this.cbNameplatesCreated);
            this.groupChecklistVisualControl.Controls.Add(this.cbPCLabeled);
            this.groupChecklistVisualControl.Location = new System.Drawing.Point(6, 6);
            this.groupChecklistVisualControl.Name = "groupChecklistVisualControl";
            this.groupChecklistVisualControl.Size = new System.Drawing.Size(265, 245);
            this.groupChecklistVisualControl.TabIndex = 13;
            this.groupChecklistVisualControl.TabStop = false;
            this.groupChecklistVisualControl.Text = "Checklist";
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.Color.LightGray;
            this.panel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel4.Controls.Add(this.label79);
            this.panel4.Controls.Add(this.tbVisualControlBy);
            this.panel4.Location = new System.Drawing.Point(6, 190);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(253, 46);
            this.panel4.TabIndex = 135;
            // 
            // label79
            // 
            this.label79.AutoSize = true;
            this.label79.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label79.Location = new System.Drawing.Point(3, 15);
            this.label79.Name = "label79";
            this.label79.Size = new System.Drawing.Size(87, 13);
            this.label79.TabIndex = 34;
            this.label79.Text = "Visual control by:";
            // 
            // tbVisualControlBy
            // 
            this.tbVisualControlBy.Location = new System.Drawing.Point(96, 12);
            this.tbVisualControlBy.Name = "tbVisualControlBy";
            this.tbVisualControlBy.Size = new System.Drawing.Size(135, 20);
            this.tbVisualControlBy.TabIndex = 144;
            this.tbVisualControlBy.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // cbScrewsControlled
            // 
            this.cbScrewsControlled.AutoSize = true;
            this.cbScrewsControlled.Location = new System.Drawing.Point(6, 120);
            this.cbScrewsControlled.Name = "cbScrewsControlled";
            this.cbScrewsControlled.Size = new System.Drawing.Size(110, 17);
            this.cbScrewsControlled.TabIndex = 142;
            this.cbScrewsControlled.Text = "Screws controlled";
            this.cbScrewsControlled.UseVisualStyleBackColor = true;
            // 
            // cbCoverScrewed
            // 
            this.cbCoverScrewed.AutoSize = true;
            this.cbCoverScrewed.Location = new System.Drawing.Point(6, 143);
            this.cbCoverScrewed.Name = "cbCoverScrewed";
            this.cbCoverScrewed.Size = new System.Drawing.Size(112, 17);
            this.cbCoverScrewed.TabIndex = 143;
            this.cbCoverScrewed.Text = "Cover screwed on";
            this.cbCoverScrewed.UseVisualStyleBackColor = true;
            // 
            // cbCoverLabelled
            // 
            this.cbCoverLabelled.AutoSize = true;
            this.cbCoverLabelled.Location = new System.Drawing.Point(6, 74);
            this.cbCoverLabelled.Name = "cbCoverLabelled";
            this.cbCoverLabelled.Size = new System.Drawing.Size(93, 17);
            this.cbCoverLabelled.TabIndex = 139;
            this.cbCoverLabelled.Text = "Cover labelled";
            this.cbCoverLabelled.UseVisualStyleBackColor = true;
            // 
            // cbTubeScanLabeled
            // 
            this.cbTubeScanLabeled.AutoSize = true;
            this.cbTubeScanLabeled.Location = new System.Drawing.Point(6, 97);
            this.cbTubeScanLabeled.Name = "cbTubeScanLabeled";
            this.cbTubeScanLabeled.Size = new System.Drawing.Size(115, 17);
            this.cbTubeScanLabeled.TabIndex = 140;
            this.cbTubeScanLabeled.Text = "TubeScan labelled";
            this.cbTubeScanLabeled.UseVisualStyleBackColor = true;
            // 
            // cbNameplatesCreated
            // 
            this.cbNameplatesCreated.AutoSize = true;
            this.cbNameplatesCreated.Location = new System.Drawing.Point(6, 51);
            this.cbNameplatesCreated.Name = "cbNameplatesCreated";
            this.cbNameplatesCreated.Size = new System.Drawing.Size(121, 17);
            this.cbNameplatesCreated.TabIndex = 138;
            this.cbNameplatesCreated.Text = "Nameplates created";
            this.cbNameplatesCreated.UseVisualStyleBackColor = true;
            // 
            // cbPCLabeled
            // 
            this.cbPCLabeled.AutoSize = true;
            this.cbPCLabeled.Location = new System.Drawing.Point(6, 28);
            this.cbPCLabeled.Name = "cbPCLabeled";
            this.cbPCLabeled.Size = new System.Drawing.Size(79, 17);
            this.cbPCLabeled.TabIndex = 137;
            this.cbPCLabeled.Text = "PC labelled";
            this.cbPCLabeled.UseVisualStyleBackColor = true;
            // 
            // tabComments
            // 
            this.tabComments.Controls.Add(this.tbComments);
            this.tabComments.Controls.Add(this.statusStrip2);
            this.tabComments.Controls.Add(this.PanelComments);
            this.tabComments.Location = new System.Drawing.Point(4, 22);
            this.tabComments.Name = "tabComments";
            this.tabComments.Padding = new System.Windows.Forms.Padding(3);
            this.tabComments.Size = new System.Drawing.Size(1573, 746);
            this.tabComments.TabIndex = 5;
            this.tabComments.Text = "Comments";
            this.tabComments.UseVisualStyleBackColor = true;
            // 
            // tbComments
            // 
            this.tbComments.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbComments.Location = new System.Drawing.Point(33, 27);
            this.tbComments.MaxLength = 5000;
            this.tbComments.Name = "tbComments";
            this.tbComments.Size = new System.Drawing.Size(1537, 716);
            this.tbComments.TabIndex = 206;
            this.tbComments.Text = "";
            this.tbComments.TextChanged += new System.EventHandler(this.tbComments_TextChanged);
            // 
            // statusStrip2
            // 
            this.statusStrip2.Dock = System.Windows.Forms.DockStyle.Top;
            this.statusStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelStatusComments,
            this.lbUndoComments,
            this.lbRedoComments});
            this.statusStrip2.Location = new System.Drawing.Point(33, 3);
            this.statusStrip2.Name = "statusStrip2";
            this.statusStrip2.Size = new System.Drawing.Size(1537, 24);
            this.statusStrip2.TabIndex = 205;
            this.statusStrip2.Text = "statusStrip2";
            // 
            // labelStatusComments
            // 
            this.labelStatusComments.Name = "labelStatusComments";
            this.labelStatusComments.Size = new System.Drawing.Size(42, 19);
            this.labelStatusComments.Text = "0/5000";
            // 
            // lbUndoComments
            // 
            this.lbUndoComments.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.lbUndoComments.Name = "lbUndoComments";
            this.lbUndoComments.Size = new System.Drawing.Size(40, 19);
            this.lbUndoComments.Text = "Undo";
            this.lbUndoComments.Click += new System.EventHandler(this.lbUndoComments_Click_1);
            // 
            // lbRedoComments
            // 
            this.lbRedoComments.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.lbRedoComments.Name = "lbRedoComments";
            this.lbRedoComments.Size = new System.Drawing.Size(38, 19);
            this.lbRedoComments.Text = "Redo";
            this.lbRedoComments.Click += new System.EventHandler(this.lbRedoComments_Click);
            // 
            // PanelComments
            // 
            this.PanelComments.AutoScroll = true;
            this.PanelComments.Controls.Add(this.TB_CommentsLine);
            this.PanelComments.Controls.Add(this.TB_ComentsHidden);
            this.PanelComments.Dock = System.Windows.Forms.DockStyle.Left;
            this.PanelComments.Location = new System.Drawing.Point(3, 3);
            this.PanelComments.Name = "PanelComments";
            this.PanelComments.Size = new System.Drawing.Size(30, 740);
            this.PanelComments.TabIndex = 204;
            // 
            // TB_CommentsLine
            // 
            this.TB_CommentsLine.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_CommentsLine.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TB_CommentsLine.Location = new System.Drawing.Point(0, 26);
            this.TB_CommentsLine.Multiline = true;
            this.TB_CommentsLine.Name = "TB_CommentsLine";
            this.TB_CommentsLine.ReadOnly = true;
            this.TB_CommentsLine.Size = new System.Drawing.Size(30, 714);
            this.TB_CommentsLine.TabIndex = 1;
            this.TB_CommentsLine.Text = "1";
            // 
            // TB_ComentsHidden
            // 
            this.TB_ComentsHidden.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TB_ComentsHidden.Dock = System.Windows.Forms.DockStyle.Top;
            this.TB_ComentsHidden.Location = new System.Drawing.Point(0, 0);
            this.TB_ComentsHidden.Multiline = true;
            this.TB_ComentsHidden.Name = "TB_ComentsHidden";
            this.TB_ComentsHidden.ReadOnly = true;
            this.TB_ComentsHidden.Size = new System.Drawing.Size(30, 26);
            this.TB_ComentsHidden.TabIndex = 0;
            // 
            // tabTestData
            // 
            this.tabTestData.Controls.Add(this.label76);
            this.tabTestData.Controls.Add(this.cbSourceTrigger);
            this.tabTestData.Controls.Add(this.cbTestRun);
            this.tabTestData.Controls.Add(this.tbTS_Errors);
            this.tabTestData.Controls.Add(this.button11);
            this.tabTestData.Controls.Add(this.btnRefresh);
            this.tabTestData.Controls.Add(this.btnGetInformation);
            this.tabTestData.Controls.Add(this.label46);
            this.tabTestData.Controls.Add(this.label95);
            this.tabTestData.Controls.Add(this.lvTestRun);
            this.tabTestData.Location = new System.Drawing.Point(4, 22);
            this.tabTestData.Name = "tabTestData";
            this.tabTestData.Padding = new System.Windows.Forms.Padding(3);
            this.tabTestData.Size = new System.Drawing.Size(1573, 746);
            this.tabTestData.TabIndex = 7;
            this.tabTestData.Text = "Test Data";
            this.tabTestData.UseVisualStyleBackColor = true;
            // 
            // label76
            // 
            this.label76.AutoSize = true;
            this.label76.Location = new System.Drawing.Point(404, 601);
            this.label76.Name = "label76";
            this.label76.Size = new System.Drawing.Size(78, 13);
            this.label76.TabIndex = 218;
            this.label76.Text = "Trigger source:";
            // 
            // cbSourceTrigger
            // 
            this.cbSourceTrigger.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSourceTrigger.FormattingEnabled = true;
            this.cbSourceTrigger.Items.AddRange(new object[] {
            "Hardware",
            "Software"});
            this.cbSourceTrigger.Location = new System.Drawing.Point(488, 598);
            this.cbSourceTrigger.Name = "cbSourceTrigger";
            this.cbSourceTrigger.Size = new System.Drawing.Size(170, 21);
            this.cbSourceTrigger.TabIndex = 217;
            // 
            // cbTestRun
            // 
            this.cbTestRun.AutoSize = true;
            this.cbTestRun.Location = new System.Drawing.Point(664, 249);
            this.cbTestRun.Name = "cbTestRun";
            this.cbTestRun.Size = new System.Drawing.Size(212, 17);
            this.cbTestRun.TabIndex = 216;
            this.cbTestRun.TabStop = false;
            this.cbTestRun.Text = "Test run at max. possible speed passed";
            this.cbTestRun.UseVisualStyleBackColor = true;
            // 
            // tbTS_Errors
            // 
            this.tbTS_Errors.Location = new System.Drawing.Point(664, 28);
            this.tbTS_Errors.Multiline = true;
            this.tbTS_Errors.Name = "tbTS_Errors";
            this.tbTS_Errors.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbTS_Errors.Size = new System.Drawing.Size(254, 215);
            this.tbTS_Errors.TabIndex = 151;
            // 
            // button11
            // 
            this.button11.Enabled = false;
            this.button11.Location = new System.Drawing.Point(90, 598);
            this.button11.Name = "button11";
            this.button11.Size = new System.Drawing.Size(75, 23);
            this.button11.TabIndex = 215;
            this.button11.Text = "Clear";
            this.button11.UseVisualStyleBackColor = true;
            this.button11.Visible = false;
            this.button11.Click += new System.EventHandler(this.button11_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(9, 598);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(75, 23);
            this.btnRefresh.TabIndex = 213;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // btnGetInformation
            // 
            this.btnGetInformation.Location = new System.Drawing.Point(664, 272);
            this.btnGetInformation.Name = "btnGetInformation";
            this.btnGetInformation.Size = new System.Drawing.Size(254, 40);
            this.btnGetInformation.TabIndex = 212;
            this.btnGetInformation.Text = "Start";
            this.btnGetInformation.UseVisualStyleBackColor = true;
            this.btnGetInformation.Click += new System.EventHandler(this.btnGetTemp_Click);
            // 
            // label46
            // 
            this.label46.AutoSize = true;
            this.label46.Location = new System.Drawing.Point(6, 12);
            this.label46.Name = "label46";
            this.label46.Size = new System.Drawing.Size(87, 13);
            this.label46.TabIndex = 211;
            this.label46.Text = "Test informations";
            // 
            // label95
            // 
            this.label95.AutoSize = true;
            this.label95.Location = new System.Drawing.Point(661, 12);
            this.label95.Name = "label95";
            this.label95.Size = new System.Drawing.Size(96, 13);
            this.label95.TabIndex = 30;
            this.label95.Text = "Errors / comments:";
            // 
            // lvTestRun
            // 
            this.lvTestRun.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.lvTestRun.HideSelection = false;
            this.lvTestRun.Location = new System.Drawing.Point(9, 28);
            this.lvTestRun.Name = "lvTestRun";
            this.lvTestRun.Size = new System.Drawing.Size(649, 564);
            this.lvTestRun.TabIndex = 210;
            this.lvTestRun.UseCompatibleStateImageBehavior = false;
            this.lvTestRun.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 210;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Value/Min";
            this.columnHeader2.Width = 184;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Average";
            this.columnHeader3.Width = 118;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Max";
            this.columnHeader4.Width = 124;
            // 
            // tabAttachments
            // 
            this.tabAttachments.Controls.Add(this.groupBox7);
            this.tabAttachments.Controls.Add(this.GB_AttachmentsEl);
            this.tabAttachments.Controls.Add(this.button3);
            this.tabAttachments.Location = new System.Drawing.Point(4, 22);
            this.tabAttachments.Name = "tabAttachments";
            this.tabAttachments.Size = new System.Drawing.Size(1573, 746);
            this.tabAttachments.TabIndex = 8;
            this.tabAttachments.Text = "Attachments";
            this.tabAttachments.UseVisualStyleBackColor = true;
            this.tabAttachments.Click += new System.EventHandler(this.tabAttachments_Click);
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.button15);
            this.groupBox7.Controls.Add(this.cbAttachementsListMech);
            this.groupBox7.Controls.Add(this.button7);
            this.groupBox7.Controls.Add(this.button12);
            this.groupBox7.Controls.Add(this.listAttachmentsMech);
            this.groupBox7.Location = new System.Drawing.Point(265, 13);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(250, 346);
            this.groupBox7.TabIndex = 5;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Mechanical attachments";
            // 
            // button15
            // 
            this.button15.Location = new System.Drawing.Point(203, 17);
            this.button15.Name = "button15";
            this.button15.Size = new System.Drawing.Size(41, 23);
            this.button15.TabIndex = 8;
            this.button15.TabStop = false;
            this.button15.Text = "+ +";
            this.button15.UseVisualStyleBackColor = true;
            this.button15.Click += new System.EventHandler(this.button15_Click);
            // 
            // cbAttachementsListMech
            // 
            this.cbAttachementsListMech.FormattingEnabled = true;
            this.cbAttachementsListMech.Location = new System.Drawing.Point(6, 18);
            this.cbAttachementsListMech.Name = "cbAttachementsListMech";
            this.cbAttachementsListMech.Size = new System.Drawing.Size(191, 21);
            this.cbAttachementsListMech.TabIndex = 7;
            this.cbAttachementsListMech.TabStop = false;
            // 
            // button7
            // 
            this.button7.Location = new System.Drawing.Point(195, 315);
            this.button7.Name = "button7";
            this.button7.Size = new System.Drawing.Size(49, 23);
            this.button7.TabIndex = 4;
            this.button7.Text = "Clear";
            this.button7.UseVisualStyleBackColor = true;
            this.button7.Click += new System.EventHandler(this.button7_Click);
            // 
            // button12
            // 
            this.button12.Location = new System.Drawing.Point(6, 315);
            this.button12.Name = "button12";
            this.button12.Size = new System.Drawing.Size(101, 23);
            this.button12.TabIndex = 2;
            this.button12.Text = "Remove selected";
            this.button12.UseVisualStyleBackColor = true;
            this.button12.Click += new System.EventHandler(this.button12_Click_1);
            // 
            // listAttachmentsMech
            // 
            this.listAttachmentsMech.FormattingEnabled = true;
            this.listAttachmentsMech.HorizontalScrollbar = true;
            this.listAttachmentsMech.Location = new System.Drawing.Point(6, 45);
            this.listAttachmentsMech.Name = "listAttachmentsMech";
            this.listAttachmentsMech.ScrollAlwaysVisible = true;
            this.listAttachmentsMech.Size = new System.Drawing.Size(238, 264);
            this.listAttachmentsMech.TabIndex = 0;
            // 
            // GB_AttachmentsEl
            // 
            this.GB_AttachmentsEl.Controls.Add(this.button14);
            this.GB_AttachmentsEl.Controls.Add(this.cbAttachementsListEl);
            this.GB_AttachmentsEl.Controls.Add(this.button6);
            this.GB_AttachmentsEl.Controls.Add(this.button2);
            this.GB_AttachmentsEl.Controls.Add(this.listAttachmentsEl);
            this.GB_AttachmentsEl.Location = new System.Drawing.Point(9, 13);
            this.GB_AttachmentsEl.Name = "GB_AttachmentsEl";
            this.GB_AttachmentsEl.Size = new System.Drawing.Size(250, 346);
            this.GB_AttachmentsEl.TabIndex = 0;
            this.GB_AttachmentsEl.TabStop = false;
            this.GB_AttachmentsEl.Text = "Electrical attachments";
            this.GB_AttachmentsEl.Enter += new System.EventHandler(this.GB_AttachmentsEl_Enter);
            // 
            // button14
            // 
            this.button14.Location = new System.Drawing.Point(203, 17);
            this.button14.Name = "button14";
            this.button14.Size = new System.Drawing.Size(41, 23);
            this.button14.TabIndex = 6;
            this.button14.TabStop = false;
            this.button14.Text = "+ +";
            this.button14.UseVisualStyleBackColor = true;
            this.button14.Click += new System.EventHandler(this.button14_Click);
            // 
            // cbAttachementsListEl
            // 
            this.cbAttachementsListEl.FormattingEnabled = true;
            this.cbAttachementsListEl.Location = new System.Drawing.Point(6, 18);
            this.cbAttachementsListEl.Name = "cbAttachementsListEl";
            this.cbAttachementsListEl.Size = new System.Drawing.Size(191, 21);
            this.cbAttachementsListEl.TabIndex = 5;
            this.cbAttachementsListEl.TabStop = false;
            // 
            // button6
            // 
            this.button6.Location = new System.Drawing.Point(194, 315);
            this.button6.Name = "button6";
            this.button6.Size = new System.Drawing.Size(49, 23);
            this.button6.TabIndex = 4;
            this.button6.Text = "Clear";
            this.button6.UseVisualStyleBackColor = true;
            this.button6.Click += new System.EventHandler(this.button6_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(6, 315);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(101, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "Remove selected";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // listAttachmentsEl
            // 
            this.listAttachmentsEl.FormattingEnabled = true;
            this.listAttachmentsEl.HorizontalScrollbar = true;
            this.listAttachmentsEl.Location = new System.Drawing.Point(6, 45);
            this.listAttachmentsEl.Name = "listAttachmentsEl";
            this.listAttachmentsEl.ScrollAlwaysVisible = true;
            this.listAttachmentsEl.Size = new System.Drawing.Size(238, 264);
            this.listAttachmentsEl.TabIndex = 0;
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(521, 18);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(190, 34);
            this.button3.TabIndex = 3;
            this.button3.Text = "Reload from PDF Order";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // tabtFinalCheck
            // 
            this.tabtFinalCheck.Controls.Add(this.groupChecklistFinalCheck);
            this.tabtFinalCheck.Location = new System.Drawing.Point(4, 22);
            this.tabtFinalCheck.Name = "tabtFinalCheck";
            this.tabtFinalCheck.Padding = new System.Windows.Forms.Padding(3);
            this.tabtFinalCheck.Size = new System.Drawing.Size(1573, 746);
            this.tabtFinalCheck.TabIndex = 4;
            this.tabtFinalCheck.Text = "Final Check";
            this.tabtFinalCheck.UseVisualStyleBackColor = true;
            // 
            // groupChecklistFinalCheck
            // 
            this.groupChecklistFinalCheck.BackColor = System.Drawing.Color.WhiteSmoke;
            this.groupChecklistFinalCheck.Controls.Add(this.button19);
            this.groupChecklistFinalCheck.Controls.Add(this.btnFinalize);
            this.groupChecklistFinalCheck.Controls.Add(this.groupComponentsTested);
            this.groupChecklistFinalCheck.Controls.Add(this.cbESDMeasurement);
            this.groupChecklistFinalCheck.Controls.Add(this.cbConfigProgSaved);
            this.groupChecklistFinalCheck.Controls.Add(this.cbCalibrationReportCreated);
            this.groupChecklistFinalCheck.Controls.Add(this.cbProjectSaved);
            this.groupChecklistFinalCheck.Controls.Add(this.cbFolderCleaned);
            this.groupChecklistFinalCheck.Controls.Add(this.groupBox14);
            this.groupChecklistFinalCheck.Controls.Add(this.btnOpenPDFImage);
            this.groupChecklistFinalCheck.Controls.Add(this.groupLicensesTested);
            this.groupChecklistFinalCheck.Controls.Add(this.cbPDFCalibrationCompleted);
            this.groupChecklistFinalCheck.Location = new System.Drawing.Point(6, 6);
            this.groupChecklistFinalCheck.Name = "groupChecklistFinalCheck";
            this.groupChecklistFinalCheck.Size = new System.Drawing.Size(1012, 525);
            this.groupChecklistFinalCheck.TabIndex = 14;
            this.groupChecklistFinalCheck.TabStop = false;
            this.groupChecklistFinalCheck.Text = "Checklist";
            // 
            // button19
            // 
            this.button19.Location = new System.Drawing.Point(618, 19);
            this.button19.Name = "button19";
            this.button19.Size = new System.Drawing.Size(140, 24);
            this.button19.TabIndex = 205;
            this.button19.TabStop = false;
            this.button19.Text = "Cleanup System";
            this.button19.UseVisualStyleBackColor = true;
            this.button19.Click += new System.EventHandler(this.button19_Click);
            // 
            // btnFinalize
            // 
            this.btnFinalize.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnFinalize.Location = new System.Drawing.Point(618, 49);
            this.btnFinalize.Name = "btnFinalize";
            this.btnFinalize.Size = new System.Drawing.Size(140, 35);
            this.btnFinalize.TabIndex = 204;
            this.btnFinalize.Text = "Finalize project";
            this.btnFinalize.UseVisualStyleBackColor = true;
            this.btnFinalize.Click += new System.EventHandler(this.btnFinalize_Click);
            // 
            // groupComponentsTested
            // 
            this.groupComponentsTested.Controls.Add(this.button23);
            this.groupComponentsTested.Controls.Add(this.chkListAttachmentsTested);
            this.groupComponentsTested.Controls.Add(this.button13);
            this.groupComponentsTested.Controls.Add(this.button1);
            this.groupComponentsTested.Controls.Add(this.button9);
            this.groupComponentsTested.Controls.Add(this.cbComponentsTested);
            this.groupComponentsTested.Location = new System.Drawing.Point(312, 19);
            this.groupComponentsTested.Name = "groupComponentsTested";
            this.groupComponentsTested.Size = new System.Drawing.Size(300, 278);
            this.groupComponentsTested.TabIndex = 28;
            this.groupComponentsTested.TabStop = false;
            this.groupComponentsTested.Text = "Attachments tested:";
            // 
            // button23
            // 
            this.button23.Location = new System.Drawing.Point(53, 248);
            this.button23.Name = "button23";
            this.button23.Size = new System.Drawing.Size(101, 24);
            this.button23.TabIndex = 160;
            this.button23.Text = "Remove selected";
            this.button23.UseVisualStyleBackColor = true;
            this.button23.Click += new System.EventHandler(this.button23_Click);
            // 
            // chkListAttachmentsTested
            // 
            this.chkListAttachmentsTested.FormattingEnabled = true;
            this.chkListAttachmentsTested.Location = new System.Drawing.Point(6, 43);
            this.chkListAttachmentsTested.Name = "chkListAttachmentsTested";
            this.chkListAttachmentsTested.Size = new System.Drawing.Size(288, 199);
            this.chkListAttachmentsTested.TabIndex = 159;
            // 
            // button13
            // 
            this.button13.Location = new System.Drawing.Point(194, 248);
            this.button13.Name = "button13";
            this.button13.Size = new System.Drawing.Size(100, 24);
            this.button13.TabIndex = 155;
            this.button13.TabStop = false;
            this.button13.Text = "Load List";
            this.button13.UseVisualStyleBackColor = true;
            this.button13.Click += new System.EventHandler(this.button13_Click_1);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(6, 248);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(41, 24);
            this.button1.TabIndex = 154;
            this.button1.TabStop = false;
            this.button1.Text = "Clear";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click_2);
            // 
            // button9
            // 
            this.button9.Location = new System.Drawing.Point(253, 15);
            this.button9.Name = "button9";
            this.button9.Size = new System.Drawing.Size(41, 23);
            this.button9.TabIndex = 4;
            this.button9.TabStop = false;
            this.button9.Text = "+ +";
            this.button9.UseVisualStyleBackColor = true;
            this.button9.Click += new System.EventHandler(this.button9_Click);
            // 
            // cbComponentsTested
            // 
            this.cbComponentsTested.FormattingEnabled = true;
            this.cbComponentsTested.Location = new System.Drawing.Point(6, 16);
            this.cbComponentsTested.Name = "cbComponentsTested";
            this.cbComponentsTested.Size = new System.Drawing.Size(241, 21);
            this.cbComponentsTested.TabIndex = 2;
            this.cbComponentsTested.TabStop = false;
            // 
            // cbESDMeasurement
            // 
            this.cbESDMeasurement.AutoSize = true;
            this.cbESDMeasurement.Location = new System.Drawing.Point(6, 303);
            this.cbESDMeasurement.Name = "cbESDMeasurement";
            this.cbESDMeasurement.Size = new System.Drawing.Size(208, 17);
            this.cbESDMeasurement.TabIndex = 202;
            this.cbESDMeasurement.Text = "ESD Measurement performed on USB ";
            this.cbESDMeasurement.UseVisualStyleBackColor = true;
            // 
            // cbConfigProgSaved
            // 
            this.cbConfigProgSaved.AutoSize = true;
            this.cbConfigProgSaved.Enabled = false;
            this.cbConfigProgSaved.Location = new System.Drawing.Point(618, 168);
            this.cbConfigProgSaved.Name = "cbConfigProgSaved";
            this.cbConfigProgSaved.Size = new System.Drawing.Size(224, 17);
            this.cbConfigProgSaved.TabIndex = 161;
            this.cbConfigProgSaved.Text = "Config and Prog saved to RENLATIXBackup";
            this.cbConfigProgSaved.UseVisualStyleBackColor = true;
            this.cbConfigProgSaved.Visible = false;
            // 
            // cbCalibrationReportCreated
            // 
            this.cbCalibrationReportCreated.AutoSize = true;
            this.cbCalibrationReportCreated.Enabled = false;
            this.cbCalibrationReportCreated.Location = new System.Drawing.Point(618, 145);
            this.cbCalibrationReportCreated.Name = "cbCalibrationReportCreated";
            this.cbCalibrationReportCreated.Size = new System.Drawing.Size(171, 17);
            this.cbCalibrationReportCreated.TabIndex = 159;
            this.cbCalibrationReportCreated.Text = "Calibration Report with created";
            this.cbCalibrationReportCreated.UseVisualStyleBackColor = true;
            this.cbCalibrationReportCreated.Visible = false;
            // 
            // cbProjectSaved
            // 
            this.cbProjectSaved.AutoSize = true;
            this.cbProjectSaved.Enabled = false;
            this.cbProjectSaved.Location = new System.Drawing.Point(618, 122);
            this.cbProjectSaved.Name = "cbProjectSaved";
            this.cbProjectSaved.Size = new System.Drawing.Size(181, 17);
            this.cbProjectSaved.TabIndex = 157;
            this.cbProjectSaved.Text = "Project saved to RENLATIXBackup";
            this.cbProjectSaved.UseVisualStyleBackColor = true;
            this.cbProjectSaved.Visible = false;
            // 
            // cbFolderCleaned
            // 
            this.cbFolderCleaned.AutoSize = true;
            this.cbFolderCleaned.Enabled = false;
            this.cbFolderCleaned.Location = new System.Drawing.Point(618, 99);
            this.cbFolderCleaned.Name = "cbFolderCleaned";
            this.cbFolderCleaned.Size = new System.Drawing.Size(201, 17);
            this.cbFolderCleaned.TabIndex = 155;
            this.cbFolderCleaned.Text = "Folder structure/Recycle bin cleaned";
            this.cbFolderCleaned.UseVisualStyleBackColor = true;
            this.cbFolderCleaned.Visible = false;
            // 
            // groupBox14
            // 
            this.groupBox14.Controls.Add(this.label96);
            this.groupBox14.Controls.Add(this.tbInspectionControlledBy);
            this.groupBox14.Location = new System.Drawing.Point(312, 303);
            this.groupBox14.Name = "groupBox14";
            this.groupBox14.Size = new System.Drawing.Size(300, 57);
            this.groupBox14.TabIndex = 35;
            this.groupBox14.TabStop = false;
            // 
            // label96
            // 
            this.label96.AutoSize = true;
            this.label96.Location = new System.Drawing.Point(6, 23);
            this.label96.Name = "label96";
            this.label96.Size = new System.Drawing.Size(123, 13);
            this.label96.TabIndex = 34;
            this.label96.Text = "TubeScan controlled by:";
            // 
            // tbInspectionControlledBy
            // 
            this.tbInspectionControlledBy.Location = new System.Drawing.Point(152, 20);
            this.tbInspectionControlledBy.Name = "tbInspectionControlledBy";
            this.tbInspectionControlledBy.Size = new System.Drawing.Size(142, 20);
            this.tbInspectionControlledBy.TabIndex = 154;
            this.tbInspectionControlledBy.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btnOpenPDFImage
            // 
            this.btnOpenPDFImage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnOpenPDFImage.Location = new System.Drawing.Point(6, 348);
            this.btnOpenPDFImage.Name = "btnOpenPDFImage";
            this.btnOpenPDFImage.Size = new System.Drawing.Size(151, 21);
            this.btnOpenPDFImage.TabIndex = 201;
            this.btnOpenPDFImage.TabStop = false;
            this.btnOpenPDFImage.Text = "Open PDF Images";
            this.btnOpenPDFImage.UseVisualStyleBackColor = true;
            this.btnOpenPDFImage.Click += new System.EventHandler(this.btnOpenPDFImage_Click);
            // 
            // groupLicensesTested
            // 
            this.groupLicensesTested.Controls.Add(this.button22);
            this.groupLicensesTested.Controls.Add(this.chkListLicensesTested);
            this.groupLicensesTested.Controls.Add(this.button16);
            this.groupLicensesTested.Controls.Add(this.button17);
            this.groupLicensesTested.Controls.Add(this.button10);
            this.groupLicensesTested.Controls.Add(this.cbLicensesTested);
            this.groupLicensesTested.Location = new System.Drawing.Point(6, 19);
            this.groupLicensesTested.Name = "groupLicensesTested";
            this.groupLicensesTested.Size = new System.Drawing.Size(300, 278);
            this.groupLicensesTested.TabIndex = 27;
            this.groupLicensesTested.TabStop = false;
            this.groupLicensesTested.Text = "Licenses tested:";
            // 
            // button22
            // 
            this.button22.Location = new System.Drawing.Point(50, 248);
            this.button22.Name = "button22";
            this.button22.Size = new System.Drawing.Size(101, 24);
            this.button22.TabIndex = 159;
            this.button22.Text = "Remove selected";
            this.button22.UseVisualStyleBackColor = true;
            this.button22.Click += new System.EventHandler(this.button22_Click);
            // 
            // chkListLicensesTested
            // 
            this.chkListLicensesTested.FormattingEnabled = true;
            this.chkListLicensesTested.Location = new System.Drawing.Point(6, 43);
            this.chkListLicensesTested.Name = "chkListLicensesTested";
            this.chkListLicensesTested.Size = new System.Drawing.Size(288, 199);
            this.chkListLicensesTested.TabIndex = 158;
            // 
            // button16
            // 
            this.button16.Location = new System.Drawing.Point(194, 248);
            this.button16.Name = "button16";
            this.button16.Size = new System.Drawing.Size(100, 24);
            this.button16.TabIndex = 157;
            this.button16.TabStop = false;
            this.button16.Text = "Load List";
            this.button16.UseVisualStyleBackColor = true;
            this.button16.Click += new System.EventHandler(this.button16_Click);
            // 
            // button17
            // 
            this.button17.Location = new System.Drawing.Point(6, 248);
            this.button17.Name = "button17";
            this.button17.Size = new System.Drawing.Size(41, 24);
            this.button17.TabIndex = 156;
            this.button17.TabStop = false;
            this.button17.Text = "Clear";
            this.button17.UseVisualStyleBackColor = true;
            this.button17.Click += new System.EventHandler(this.button17_Click);
            // 
            // button10
            // 
            this.button10.Location = new System.Drawing.Point(253, 15);
            this.button10.Name = "button10";
            this.button10.Size = new System.Drawing.Size(41, 23);
            this.button10.TabIndex = 4;
            this.button10.TabStop = false;
            this.button10.Text = "+ +";
            this.button10.UseVisualStyleBackColor = true;
            this.button10.Click += new System.EventHandler(this.button10_Click);
            // 
            // cbLicensesTested
            // 
            this.cbLicensesTested.FormattingEnabled = true;
            this.cbLicensesTested.Location = new System.Drawing.Point(6, 16);
            this.cbLicensesTested.Name = "cbLicensesTested";
            this.cbLicensesTested.Size = new System.Drawing.Size(241, 21);
            this.cbLicensesTested.TabIndex = 2;
            this.cbLicensesTested.TabStop = false;
            // 
            // cbPDFCalibrationCompleted
            // 
            this.cbPDFCalibrationCompleted.AutoSize = true;
            this.cbPDFCalibrationCompleted.Location = new System.Drawing.Point(6, 325);
            this.cbPDFCalibrationCompleted.Name = "cbPDFCalibrationCompleted";
            this.cbPDFCalibrationCompleted.Size = new System.Drawing.Size(151, 17);
            this.cbPDFCalibrationCompleted.TabIndex = 145;
            this.cbPDFCalibrationCompleted.Text = "PDF-Calibration completed";
            this.cbPDFCalibrationCompleted.UseVisualStyleBackColor = true;
            // 
            // tbTS_SN
            // 
            this.tbTS_SN.Location = new System.Drawing.Point(93, 65);
            this.tbTS_SN.Name = "tbTS_SN";
            this.tbTS_SN.Size = new System.Drawing.Size(121, 20);
            this.tbTS_SN.TabIndex = 4;
            this.tbTS_SN.TabStop = false;
            this.tbTS_SN.Text = "-";
            this.tbTS_SN.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(6, 68);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(74, 13);
            this.label21.TabIndex = 19;
            this.label21.Text = "Serial number:";
            // 
            // cbResolution
            // 
            this.cbResolution.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbResolution.FormattingEnabled = true;
            this.cbResolution.Location = new System.Drawing.Point(470, 39);
            this.cbResolution.Name = "cbResolution";
            this.cbResolution.Size = new System.Drawing.Size(121, 21);
            this.cbResolution.TabIndex = 5;
            this.cbResolution.TabStop = false;
            this.cbResolution.SelectedIndexChanged += new System.EventHandler(this.cbResolution_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(404, 42);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(60, 13);
            this.label4.TabIndex = 17;
            this.label4.Text = "Resolution:";
            // 
            // cbTS_Type
            // 
            this.cbTS_Type.FormattingEnabled = true;
            this.cbTS_Type.ItemHeight = 13;
            this.cbTS_Type.Location = new System.Drawing.Point(470, 12);
            this.cbTS_Type.Name = "cbTS_Type";
            this.cbTS_Type.Size = new System.Drawing.Size(95, 21);
            this.cbTS_Type.TabIndex = 3;
            this.cbTS_Type.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(404, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(51, 13);
            this.label3.TabIndex = 15;
            this.label3.Text = "TS-Type:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "Customer:";
            // 
            // tbCustomer
            // 
            this.tbCustomer.Location = new System.Drawing.Point(93, 39);
            this.tbCustomer.Name = "tbCustomer";
            this.tbCustomer.Size = new System.Drawing.Size(121, 20);
            this.tbCustomer.TabIndex = 2;
            this.tbCustomer.TabStop = false;
            this.tbCustomer.Text = "-";
            this.tbCustomer.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "Project number:";
            // 
            // tbProjectNumber
            // 
            this.tbProjectNumber.Location = new System.Drawing.Point(93, 13);
            this.tbProjectNumber.Name = "tbProjectNumber";
            this.tbProjectNumber.Size = new System.Drawing.Size(121, 20);
            this.tbProjectNumber.TabIndex = 1;
            this.tbProjectNumber.TabStop = false;
            this.tbProjectNumber.Text = "-";
            this.tbProjectNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbProjectNumber.TextChanged += new System.EventHandler(this.tbProjectNumber_TextChanged);
            // 
            // tabHeader
            // 
            this.tabHeader.Controls.Add(this.tabProjectInformation);
            this.tabHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabHeader.Location = new System.Drawing.Point(0, 24);
            this.tabHeader.Name = "tabHeader";
            this.tabHeader.SelectedIndex = 0;
            this.tabHeader.Size = new System.Drawing.Size(1581, 117);
            this.tabHeader.TabIndex = 0;
            this.tabHeader.TabStop = false;
            // 
            // tabProjectInformation
            // 
            this.tabProjectInformation.Controls.Add(this.button24);
            this.tabProjectInformation.Controls.Add(this.button20);
            this.tabProjectInformation.Controls.Add(this.button21);
            this.tabProjectInformation.Controls.Add(this.label136);
            this.tabProjectInformation.Controls.Add(this.TB_DestinationCountry);
            this.tabProjectInformation.Controls.Add(this.label134);
            this.tabProjectInformation.Controls.Add(this.TB_APO_Nr);
            this.tabProjectInformation.Controls.Add(this.label133);
            this.tabProjectInformation.Controls.Add(this.btnTypenschild);
            this.tabProjectInformation.Controls.Add(this.btnCreateProject);
            this.tabProjectInformation.Controls.Add(this.TB_ASO_Nr);
            this.tabProjectInformation.Controls.Add(this.btnSelectTSType);
            this.tabProjectInformation.Controls.Add(this.btnCheckAllFields);
            this.tabProjectInformation.Controls.Add(this.btnLoadProject);
            this.tabProjectInformation.Controls.Add(this.btnSaveToRENLATIXConfig);
            this.tabProjectInformation.Controls.Add(this.tbEditor);
            this.tabProjectInformation.Controls.Add(this.btnSaveDataToFile);
            this.tabProjectInformation.Controls.Add(this.label101);
            this.tabProjectInformation.Controls.Add(this.tbTS_SN);
            this.tabProjectInformation.Controls.Add(this.label21);
            this.tabProjectInformation.Controls.Add(this.label2);
            this.tabProjectInformation.Controls.Add(this.cbResolution);
            this.tabProjectInformation.Controls.Add(this.tbProjectNumber);
            this.tabProjectInformation.Controls.Add(this.label4);
            this.tabProjectInformation.Controls.Add(this.label1);
            this.tabProjectInformation.Controls.Add(this.cbTS_Type);
            this.tabProjectInformation.Controls.Add(this.tbCustomer);
            this.tabProjectInformation.Controls.Add(this.label3);
            this.tabProjectInformation.Location = new System.Drawing.Point(4, 22);
            this.tabProjectInformation.Name = "tabProjectInformation";
            this.tabProjectInformation.Padding = new System.Windows.Forms.Padding(3);
            this.tabProjectInformation.Size = new System.Drawing.Size(1573, 91);
            this.tabProjectInformation.TabIndex = 0;
            this.tabProjectInformation.Text = "Project information";
            this.tabProjectInformation.UseVisualStyleBackColor = true;
            // 
            // button24
            // 
            this.button24.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.button24.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.button24.Location = new System.Drawing.Point(1071, 12);
            this.button24.Name = "button24";
            this.button24.Size = new System.Drawing.Size(150, 40);
            this.button24.TabIndex = 10015;
            this.button24.TabStop = false;
            this.button24.Text = "Export";
            this.button24.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button24.UseVisualStyleBackColor = true;
            this.button24.Click += new System.EventHandler(this.button24_Click);
            // 
            // button20
            // 
            this.button20.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.button20.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.button20.Location = new System.Drawing.Point(1071, 58);
            this.button20.Name = "button20";
            this.button20.Size = new System.Drawing.Size(150, 26);
            this.button20.TabIndex = 10014;
            this.button20.TabStop = false;
            this.button20.Text = "TubeScan";
            this.button20.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button20.UseVisualStyleBackColor = true;
            this.button20.Click += new System.EventHandler(this.button20_Click);
            // 
            // button21
            // 
            this.button21.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.button21.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.button21.Location = new System.Drawing.Point(1227, 58);
            this.button21.Name = "button21";
            this.button21.Size = new System.Drawing.Size(150, 26);
            this.button21.TabIndex = 10013;
            this.button21.TabStop = false;
            this.button21.Text = "Calibration Tool";
            this.button21.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button21.UseVisualStyleBackColor = true;
            this.button21.Click += new System.EventHandler(this.button21_Click);
            // 
            // label136
            // 
            this.label136.AutoSize = true;
            this.label136.Location = new System.Drawing.Point(220, 69);
            this.label136.Name = "label136";
            this.label136.Size = new System.Drawing.Size(46, 13);
            this.label136.TabIndex = 10012;
            this.label136.Text = "Country:";
            // 
            // TB_DestinationCountry
            // 
            this.TB_DestinationCountry.Location = new System.Drawing.Point(277, 65);
            this.TB_DestinationCountry.Name = "TB_DestinationCountry";
            this.TB_DestinationCountry.Size = new System.Drawing.Size(121, 20);
            this.TB_DestinationCountry.TabIndex = 10011;
            this.TB_DestinationCountry.TabStop = false;
            this.TB_DestinationCountry.Text = "-";
            this.TB_DestinationCountry.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label134
            // 
            this.label134.AutoSize = true;
            this.label134.Location = new System.Drawing.Point(220, 17);
            this.label134.Name = "label134";
            this.label134.Size = new System.Drawing.Size(32, 13);
            this.label134.TabIndex = 10010;
            this.label134.Text = "APO:";
            // 
            // TB_APO_Nr
            // 
            this.TB_APO_Nr.Location = new System.Drawing.Point(277, 13);
            this.TB_APO_Nr.Name = "TB_APO_Nr";
            this.TB_APO_Nr.Size = new System.Drawing.Size(121, 20);
            this.TB_APO_Nr.TabIndex = 10009;
            this.TB_APO_Nr.TabStop = false;
            this.TB_APO_Nr.Text = "-";
            this.TB_APO_Nr.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label133
            // 
            this.label133.AutoSize = true;
            this.label133.Location = new System.Drawing.Point(220, 43);
            this.label133.Name = "label133";
            this.label133.Size = new System.Drawing.Size(32, 13);
            this.label133.TabIndex = 10008;
            this.label133.Text = "ASO:";
            // 
            // btnTypenschild
            // 
            this.btnTypenschild.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnTypenschild.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnTypenschild.Location = new System.Drawing.Point(603, 58);
            this.btnTypenschild.Name = "btnTypenschild";
            this.btnTypenschild.Size = new System.Drawing.Size(150, 27);
            this.btnTypenschild.TabIndex = 10006;
            this.btnTypenschild.TabStop = false;
            this.btnTypenschild.Text = "Print Label";
            this.btnTypenschild.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTypenschild.UseVisualStyleBackColor = true;
            this.btnTypenschild.Click += new System.EventHandler(this.btnTypenschild_Click);
            // 
            // btnCreateProject
            // 
            this.btnCreateProject.Location = new System.Drawing.Point(603, 12);
            this.btnCreateProject.Name = "btnCreateProject";
            this.btnCreateProject.Size = new System.Drawing.Size(150, 40);
            this.btnCreateProject.TabIndex = 10005;
            this.btnCreateProject.Text = "Create Project";
            this.btnCreateProject.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCreateProject.UseVisualStyleBackColor = true;
            this.btnCreateProject.Click += new System.EventHandler(this.btnCreateProject_Click);
            // 
            // TB_ASO_Nr
            // 
            this.TB_ASO_Nr.Location = new System.Drawing.Point(277, 39);
            this.TB_ASO_Nr.Name = "TB_ASO_Nr";
            this.TB_ASO_Nr.Size = new System.Drawing.Size(121, 20);
            this.TB_ASO_Nr.TabIndex = 10007;
            this.TB_ASO_Nr.TabStop = false;
            this.TB_ASO_Nr.Text = "-";
            this.TB_ASO_Nr.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btnSelectTSType
            // 
            this.btnSelectTSType.Location = new System.Drawing.Point(571, 12);
            this.btnSelectTSType.Name = "btnSelectTSType";
            this.btnSelectTSType.Size = new System.Drawing.Size(20, 20);
            this.btnSelectTSType.TabIndex = 205;
            this.btnSelectTSType.TabStop = false;
            this.btnSelectTSType.Text = "<";
            this.btnSelectTSType.UseVisualStyleBackColor = true;
            this.btnSelectTSType.Click += new System.EventHandler(this.button4_Click);
            // 
            // btnCheckAllFields
            // 
            this.btnCheckAllFields.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnCheckAllFields.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnCheckAllFields.Location = new System.Drawing.Point(759, 58);
            this.btnCheckAllFields.Name = "btnCheckAllFields";
            this.btnCheckAllFields.Size = new System.Drawing.Size(150, 26);
            this.btnCheckAllFields.TabIndex = 11;
            this.btnCheckAllFields.TabStop = false;
            this.btnCheckAllFields.Text = "Check fields";
            this.btnCheckAllFields.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCheckAllFields.UseVisualStyleBackColor = true;
            this.btnCheckAllFields.Click += new System.EventHandler(this.button1_Click);
            // 
            // btnLoadProject
            // 
            this.btnLoadProject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnLoadProject.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnLoadProject.Location = new System.Drawing.Point(759, 12);
            this.btnLoadProject.Name = "btnLoadProject";
            this.btnLoadProject.Size = new System.Drawing.Size(150, 40);
            this.btnLoadProject.TabIndex = 10;
            this.btnLoadProject.TabStop = false;
            this.btnLoadProject.Text = "Load Project";
            this.btnLoadProject.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnLoadProject.UseVisualStyleBackColor = true;
            this.btnLoadProject.Click += new System.EventHandler(this.btnLoadProject_Click);
            // 
            // btnSaveToRENLATIXConfig
            // 
            this.btnSaveToRENLATIXConfig.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnSaveToRENLATIXConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnSaveToRENLATIXConfig.Location = new System.Drawing.Point(915, 58);
            this.btnSaveToRENLATIXConfig.Name = "btnSaveToRENLATIXConfig";
            this.btnSaveToRENLATIXConfig.Size = new System.Drawing.Size(150, 26);
            this.btnSaveToRENLATIXConfig.TabIndex = 8;
            this.btnSaveToRENLATIXConfig.TabStop = false;
            this.btnSaveToRENLATIXConfig.Text = "Save to RENLATIXConfig";
            this.btnSaveToRENLATIXConfig.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSaveToRENLATIXConfig.UseVisualStyleBackColor = true;
            this.btnSaveToRENLATIXConfig.Click += new System.EventHandler(this.btnSaveToRENLATIXConfig_Click);
            // 
            // tbEditor
            // 
            this.tbEditor.Location = new System.Drawing.Point(470, 65);
            this.tbEditor.Name = "tbEditor";
            this.tbEditor.Size = new System.Drawing.Size(121, 20);
            this.tbEditor.TabIndex = 6;
            this.tbEditor.TabStop = false;
            this.tbEditor.Text = "-";
            this.tbEditor.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btnSaveDataToFile
            // 
            this.btnSaveDataToFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnSaveDataToFile.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnSaveDataToFile.Location = new System.Drawing.Point(915, 12);
            this.btnSaveDataToFile.Name = "btnSaveDataToFile";
            this.btnSaveDataToFile.Size = new System.Drawing.Size(150, 40);
            this.btnSaveDataToFile.TabIndex = 9;
            this.btnSaveDataToFile.TabStop = false;
            this.btnSaveDataToFile.Text = "Save Project";
            this.btnSaveDataToFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSaveDataToFile.UseVisualStyleBackColor = true;
            this.btnSaveDataToFile.Click += new System.EventHandler(this.btnSaveDataToFile_Click);
            // 
            // label101
            // 
            this.label101.AutoSize = true;
            this.label101.Location = new System.Drawing.Point(404, 68);
            this.label101.Name = "label101";
            this.label101.Size = new System.Drawing.Size(37, 13);
            this.label101.TabIndex = 21;
            this.label101.Text = "Editor:";
            // 
            // frmMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1581, 937);
            this.Controls.Add(this.tabBody);
            this.Controls.Add(this.tabHeader);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "frmMainForm";
            this.Text = "TS Factory Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMainForm_FormClosing);
            this.Load += new System.EventHandler(this.frmMainForm_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.tabBody.ResumeLayout(false);
            this.tabHardwareInformation.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.GB_USB_Dongle.ResumeLayout(false);
            this.GB_USB_Dongle.PerformLayout();
            this.GB_QLINKNAS.ResumeLayout(false);
            this.GB_QLINKNAS.PerformLayout();
            this.GB_UPS.ResumeLayout(false);
            this.GB_UPS.PerformLayout();
            this.GB_Monitors.ResumeLayout(false);
            this.GB_Monitor2.ResumeLayout(false);
            this.GB_Monitor2.PerformLayout();
            this.GB_Monitor1.ResumeLayout(false);
            this.GB_Monitor1.PerformLayout();
            this.GB_TouchMonitor.ResumeLayout(false);
            this.GB_TouchMonitor.PerformLayout();
            this.groupChecklistHardwareInformation.ResumeLayout(false);
            this.groupChecklistHardwareInformation.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.GB_PC_Information.ResumeLayout(false);
            this.GB_PC_Information.PerformLayout();
            this.tabSoftwareInformation.ResumeLayout(false);
            this.groupChecklistSoftwareInformation.ResumeLayout(false);
            this.groupChecklistSoftwareInformation.PerformLayout();
            this.GB_InstalledSoftware.ResumeLayout(false);
            this.GB_InstalledSoftware.PerformLayout();
            this.tabLicenses.ResumeLayout(false);
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.GB_SelectededLicenses.ResumeLayout(false);
            this.groupExpiryDate.ResumeLayout(false);
            this.groupExpiryDate.PerformLayout();
            this.tabTubeScanCalibration.ResumeLayout(false);
            this.tabTubeScanCalibration.PerformLayout();
            this.panel_TSMainSettings.ResumeLayout(false);
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.GB_ScanModeSettings.ResumeLayout(false);
            this.GB_ScanModeSettings.PerformLayout();
            this.GB_AdditionalTS_Settings.ResumeLayout(false);
            this.GB_AdditionalTS_Settings.PerformLayout();
            this.groupCamera3.ResumeLayout(false);
            this.groupCamera3.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.groupCamera2.ResumeLayout(false);
            this.groupCamera2.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupCamera1.ResumeLayout(false);
            this.groupCamera1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.groupChecklistTubeScanCalibration.ResumeLayout(false);
            this.groupChecklistTubeScanCalibration.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.tabVisualControl.ResumeLayout(false);
            this.groupChecklistVisualControl.ResumeLayout(false);
            this.groupChecklistVisualControl.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.tabComments.ResumeLayout(false);
            this.tabComments.PerformLayout();
            this.statusStrip2.ResumeLayout(false);
            this.statusStrip2.PerformLayout();
            this.PanelComments.ResumeLayout(false);
            this.PanelComments.PerformLayout();
            this.tabTestData.ResumeLayout(false);
            this.tabTestData.PerformLayout();
            this.tabAttachments.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.GB_AttachmentsEl.ResumeLayout(false);
            this.tabtFinalCheck.ResumeLayout(false);
            this.groupChecklistFinalCheck.ResumeLayout(false);
            this.groupChecklistFinalCheck.PerformLayout();
            this.groupComponentsTested.ResumeLayout(false);
            this.groupBox14.ResumeLayout(false);
            this.groupBox14.PerformLayout();
            this.groupLicensesTested.ResumeLayout(false);
            this.tabHeader.ResumeLayout(false);
            this.tabProjectInformation.ResumeLayout(false);
            this.tabProjectInformation.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
