using AuxiliaryFunctions;
using mv.impact.acquire;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using TubeContracts;
using System.Runtime.CompilerServices;

namespace TS_Factory_Settings
{
    public partial class frmMainForm : Form
    {
        /// <summary>
        /// Lays out the camera 1–3 settings groups and the checklist box; cbCameraCount offers only
        /// 1 to 3 and calls its handler on TextChanged.
        /// </summary>
        private void InitializeComponentPart3()
        {
            groupBox5.Controls.Add(tbPaddingLeftCam3);
            groupBox5.Controls.Add(TB_TubeScanPaddingRightCam3MM);
            groupBox5.Controls.Add(label86);
            groupBox5.Controls.Add(tbPaddingLeftReflBrightCam3);
            groupBox5.Controls.Add(tbPaddingRightReflBrightCam3);
            groupBox5.Controls.Add(TB_TubeScanPaddingLeftCam3MM);
            groupBox5.Controls.Add(tbPaddingLeftReflectiveCam3);
            groupBox5.Controls.Add(tbPaddingRightReflectiveCam3);
            groupBox5.Controls.Add(label88);
            groupBox5.Controls.Add(label89);
            groupBox5.Controls.Add(label90);
            groupBox5.Controls.Add(label111);
            groupBox5.Controls.Add(label112);
            groupBox5.Location = new System.Drawing.Point(9, 347);
            groupBox5.Name = "groupBox5";
            groupBox5.Size = new System.Drawing.Size(277, 140);
            groupBox5.TabIndex = 153;
            groupBox5.TabStop = false;
            //
            // label74
            //
            label74.AutoSize = true;
            label74.Location = new System.Drawing.Point(6, 86);
            label74.Name = "label74";
            label74.Size = new System.Drawing.Size(62, 13);
            label74.TabIndex = 151;
            label74.Text = "Refl. Bright:";
            //
            // label84
            //
            label84.AutoSize = true;
            label84.Location = new System.Drawing.Point(6, 60);
            label84.Name = "label84";
            label84.Size = new System.Drawing.Size(58, 13);
            label84.TabIndex = 150;
            label84.Text = "Reflective:";
            //
            // tbPaddingRightCam3
            //
            tbPaddingRightCam3.Location = new System.Drawing.Point(190, 31);
            tbPaddingRightCam3.Name = "tbPaddingRightCam3";
            tbPaddingRightCam3.Size = new System.Drawing.Size(81, 20);
            tbPaddingRightCam3.TabIndex = 109;
            tbPaddingRightCam3.Text = "-";
            tbPaddingRightCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbPaddingLeftCam3
            //
            tbPaddingLeftCam3.Location = new System.Drawing.Point(94, 31);
            tbPaddingLeftCam3.Name = "tbPaddingLeftCam3";
            tbPaddingLeftCam3.Size = new System.Drawing.Size(82, 20);
            tbPaddingLeftCam3.TabIndex = 108;
            tbPaddingLeftCam3.Text = "-";
            tbPaddingLeftCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // TB_TubeScanPaddingRightCam3MM
            //
            TB_TubeScanPaddingRightCam3MM.Location = new System.Drawing.Point(190, 108);
            TB_TubeScanPaddingRightCam3MM.Name = "TB_TubeScanPaddingRightCam3MM";
            TB_TubeScanPaddingRightCam3MM.ReadOnly = true;
            TB_TubeScanPaddingRightCam3MM.Size = new System.Drawing.Size(44, 20);
            TB_TubeScanPaddingRightCam3MM.TabIndex = 147;
            TB_TubeScanPaddingRightCam3MM.Text = "0";
            TB_TubeScanPaddingRightCam3MM.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label86
            //
            label86.AutoSize = true;
            label86.Location = new System.Drawing.Point(6, 35);
            label86.Name = "label86";
            label86.Size = new System.Drawing.Size(43, 13);
            label86.TabIndex = 149;
            label86.Text = "Normal:";
            //
            // tbPaddingLeftReflBrightCam3
            //
            tbPaddingLeftReflBrightCam3.Location = new System.Drawing.Point(94, 81);
            tbPaddingLeftReflBrightCam3.Name = "tbPaddingLeftReflBrightCam3";
            tbPaddingLeftReflBrightCam3.Size = new System.Drawing.Size(82, 20);
            tbPaddingLeftReflBrightCam3.TabIndex = 147;
            tbPaddingLeftReflBrightCam3.Text = "-";
            tbPaddingLeftReflBrightCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbPaddingRightReflBrightCam3
            //
            tbPaddingRightReflBrightCam3.Location = new System.Drawing.Point(190, 81);
            tbPaddingRightReflBrightCam3.Name = "tbPaddingRightReflBrightCam3";
            tbPaddingRightReflBrightCam3.Size = new System.Drawing.Size(81, 20);
            tbPaddingRightReflBrightCam3.TabIndex = 148;
            tbPaddingRightReflBrightCam3.Text = "-";
            tbPaddingRightReflBrightCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // TB_TubeScanPaddingLeftCam3MM
            //
            TB_TubeScanPaddingLeftCam3MM.Location = new System.Drawing.Point(94, 107);
            TB_TubeScanPaddingLeftCam3MM.Name = "TB_TubeScanPaddingLeftCam3MM";
            TB_TubeScanPaddingLeftCam3MM.ReadOnly = true;
            TB_TubeScanPaddingLeftCam3MM.Size = new System.Drawing.Size(44, 20);
            TB_TubeScanPaddingLeftCam3MM.TabIndex = 145;
            TB_TubeScanPaddingLeftCam3MM.Text = "0";
            TB_TubeScanPaddingLeftCam3MM.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbPaddingLeftReflectiveCam3
            //
            tbPaddingLeftReflectiveCam3.Location = new System.Drawing.Point(94, 55);
            tbPaddingLeftReflectiveCam3.Name = "tbPaddingLeftReflectiveCam3";
            tbPaddingLeftReflectiveCam3.Size = new System.Drawing.Size(82, 20);
            tbPaddingLeftReflectiveCam3.TabIndex = 145;
            tbPaddingLeftReflectiveCam3.Text = "-";
            tbPaddingLeftReflectiveCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbPaddingRightReflectiveCam3
            //
            tbPaddingRightReflectiveCam3.Location = new System.Drawing.Point(190, 55);
            tbPaddingRightReflectiveCam3.Name = "tbPaddingRightReflectiveCam3";
            tbPaddingRightReflectiveCam3.Size = new System.Drawing.Size(81, 20);
            tbPaddingRightReflectiveCam3.TabIndex = 146;
            tbPaddingRightReflectiveCam3.Text = "-";
            tbPaddingRightReflectiveCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label88
            //
            label88.AutoSize = true;
            label88.Location = new System.Drawing.Point(243, 110);
            label88.Name = "label88";
            label88.Size = new System.Drawing.Size(29, 13);
            label88.TabIndex = 144;
            label88.Text = "(mm)";
            //
            // label89
            //
            label89.AutoSize = true;
            label89.Location = new System.Drawing.Point(3, 13);
            label89.Name = "label89";
            label89.Size = new System.Drawing.Size(52, 13);
            label89.TabIndex = 36;
            label89.Text = "[Padding]";
            //
            // label90
            //
            label90.AutoSize = true;
            label90.Location = new System.Drawing.Point(147, 112);
            label90.Name = "label90";
            label90.Size = new System.Drawing.Size(29, 13);
            label90.TabIndex = 142;
            label90.Text = "(mm)";
            //
            // label111
            //
            label111.AutoSize = true;
            label111.BackColor = System.Drawing.Color.Transparent;
            label111.BorderStyle = BorderStyle.FixedSingle;
            label111.Location = new System.Drawing.Point(94, 13);
            label111.Name = "label111";
            label111.Size = new System.Drawing.Size(27, 15);
            label111.TabIndex = 38;
            label111.Text = "Left";
            //
            // label112
            //
            label112.AutoSize = true;
            label112.BackColor = System.Drawing.Color.Transparent;
            label112.BorderStyle = BorderStyle.FixedSingle;
            label112.Location = new System.Drawing.Point(190, 13);
            label112.Name = "label112";
            label112.Size = new System.Drawing.Size(34, 15);
            label112.TabIndex = 39;
            label112.Text = "Right";
            //
            // panel3
            //
            panel3.BackColor = System.Drawing.Color.LightGray;
            panel3.BorderStyle = BorderStyle.FixedSingle;
            panel3.Controls.Add(label139);
            panel3.Location = new System.Drawing.Point(6, 11);
            panel3.Name = "panel3";
            panel3.Size = new System.Drawing.Size(81, 21);
            panel3.TabIndex = 152;
            //
            // label139
            //
            label139.AutoSize = true;
            label139.BackColor = System.Drawing.Color.LightGray;
            label139.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            label139.Location = new System.Drawing.Point(3, 1);
            label139.Name = "label139";
            label139.Size = new System.Drawing.Size(73, 16);
            label139.TabIndex = 0;
            label139.Text = "Camera 3";
            //
            // TB_FirmwareCam3
            //
            TB_FirmwareCam3.Location = new System.Drawing.Point(100, 91);
            TB_FirmwareCam3.Name = "TB_FirmwareCam3";
            TB_FirmwareCam3.Size = new System.Drawing.Size(131, 20);
            TB_FirmwareCam3.TabIndex = 150;
            TB_FirmwareCam3.Text = "-";
            TB_FirmwareCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label135
            //
            label135.AutoSize = true;
            label135.Location = new System.Drawing.Point(6, 92);
            label135.Name = "label135";
            label135.Size = new System.Drawing.Size(52, 13);
            label135.TabIndex = 149;
            label135.Text = "Firmware:";
            //
            // cbExtRingCam3
            //
            cbExtRingCam3.FormattingEnabled = true;
            cbExtRingCam3.Location = new System.Drawing.Point(100, 143);
            cbExtRingCam3.Name = "cbExtRingCam3";
            cbExtRingCam3.Size = new System.Drawing.Size(177, 21);
            cbExtRingCam3.TabIndex = 103;
            //
            // cbLensCam3
            //
            cbLensCam3.FormattingEnabled = true;
            cbLensCam3.Location = new System.Drawing.Point(100, 116);
            cbLensCam3.Name = "cbLensCam3";
            cbLensCam3.Size = new System.Drawing.Size(177, 21);
            cbLensCam3.TabIndex = 102;
            //
            // label109
            //
            label109.AutoSize = true;
            label109.Location = new System.Drawing.Point(6, 146);
            label109.Name = "label109";
            label109.Size = new System.Drawing.Size(76, 13);
            label109.TabIndex = 73;
            label109.Text = "Extension ring:";
            //
            // label110
            //
            label110.AutoSize = true;
            label110.Location = new System.Drawing.Point(6, 119);
            label110.Name = "label110";
            label110.Size = new System.Drawing.Size(33, 13);
            label110.TabIndex = 72;
            label110.Text = "Lens:";
            //
            // tbCamModelCam3
            //
            tbCamModelCam3.Location = new System.Drawing.Point(100, 65);
            tbCamModelCam3.Name = "tbCamModelCam3";
            tbCamModelCam3.Size = new System.Drawing.Size(177, 20);
            tbCamModelCam3.TabIndex = 101;
            tbCamModelCam3.Text = "-";
            tbCamModelCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label64
            //
            label64.AutoSize = true;
            label64.Location = new System.Drawing.Point(6, 66);
            label64.Name = "label64";
            label64.Size = new System.Drawing.Size(39, 13);
            label64.TabIndex = 65;
            label64.Text = "Model:";
            //
            // tbCamera3SN
            //
            tbCamera3SN.Location = new System.Drawing.Point(100, 39);
            tbCamera3SN.Name = "tbCamera3SN";
            tbCamera3SN.Size = new System.Drawing.Size(177, 20);
            tbCamera3SN.TabIndex = 100;
            tbCamera3SN.Text = "-";
            tbCamera3SN.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label65
            //
            label65.AutoSize = true;
            label65.Location = new System.Drawing.Point(6, 40);
            label65.Name = "label65";
            label65.Size = new System.Drawing.Size(76, 13);
            label65.TabIndex = 63;
            label65.Text = "Serial Number:";
            //
            // tbTimerDelayRefBrCam3
            //
            tbTimerDelayRefBrCam3.Location = new System.Drawing.Point(195, 269);
            tbTimerDelayRefBrCam3.Name = "tbTimerDelayRefBrCam3";
            tbTimerDelayRefBrCam3.ReadOnly = true;
            tbTimerDelayRefBrCam3.Size = new System.Drawing.Size(82, 20);
            tbTimerDelayRefBrCam3.TabIndex = 62;
            tbTimerDelayRefBrCam3.TabStop = false;
            tbTimerDelayRefBrCam3.Text = "-";
            tbTimerDelayRefBrCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbTimerDelayNormalCam3
            //
            tbTimerDelayNormalCam3.Location = new System.Drawing.Point(100, 269);
            tbTimerDelayNormalCam3.Name = "tbTimerDelayNormalCam3";
            tbTimerDelayNormalCam3.ReadOnly = true;
            tbTimerDelayNormalCam3.Size = new System.Drawing.Size(82, 20);
            tbTimerDelayNormalCam3.TabIndex = 61;
            tbTimerDelayNormalCam3.TabStop = false;
            tbTimerDelayNormalCam3.Text = "-";
            tbTimerDelayNormalCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label66
            //
            label66.AutoSize = true;
            label66.Location = new System.Drawing.Point(6, 272);
            label66.Name = "label66";
            label66.Size = new System.Drawing.Size(63, 13);
            label66.TabIndex = 60;
            label66.Text = "TimerDelay:";
            //
            // tbDigitalGainRefBrCam3
            //
            tbDigitalGainRefBrCam3.Location = new System.Drawing.Point(195, 243);
            tbDigitalGainRefBrCam3.Name = "tbDigitalGainRefBrCam3";
            tbDigitalGainRefBrCam3.ReadOnly = true;
            tbDigitalGainRefBrCam3.Size = new System.Drawing.Size(82, 20);
            tbDigitalGainRefBrCam3.TabIndex = 56;
            tbDigitalGainRefBrCam3.TabStop = false;
            tbDigitalGainRefBrCam3.Text = "-";
            tbDigitalGainRefBrCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbDigitalGainNormalCam3
            //
            tbDigitalGainNormalCam3.Location = new System.Drawing.Point(100, 243);
            tbDigitalGainNormalCam3.Name = "tbDigitalGainNormalCam3";
            tbDigitalGainNormalCam3.ReadOnly = true;
            tbDigitalGainNormalCam3.Size = new System.Drawing.Size(82, 20);
            tbDigitalGainNormalCam3.TabIndex = 55;
            tbDigitalGainNormalCam3.TabStop = false;
            tbDigitalGainNormalCam3.Text = "-";
            tbDigitalGainNormalCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label69
            //
            label69.AutoSize = true;
            label69.Location = new System.Drawing.Point(6, 246);
            label69.Name = "label69";
            label69.Size = new System.Drawing.Size(64, 13);
            label69.TabIndex = 54;
            label69.Text = "Digital Gain:";
            //
            // tbAnalogGainRefBrCam3
            //
            tbAnalogGainRefBrCam3.Location = new System.Drawing.Point(195, 217);
            tbAnalogGainRefBrCam3.Name = "tbAnalogGainRefBrCam3";
            tbAnalogGainRefBrCam3.ReadOnly = true;
            tbAnalogGainRefBrCam3.Size = new System.Drawing.Size(82, 20);
            tbAnalogGainRefBrCam3.TabIndex = 53;
            tbAnalogGainRefBrCam3.TabStop = false;
            tbAnalogGainRefBrCam3.Text = "-";
            tbAnalogGainRefBrCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbAnalogGainNormalCam3
            //
            tbAnalogGainNormalCam3.Location = new System.Drawing.Point(100, 217);
            tbAnalogGainNormalCam3.Name = "tbAnalogGainNormalCam3";
            tbAnalogGainNormalCam3.ReadOnly = true;
            tbAnalogGainNormalCam3.Size = new System.Drawing.Size(82, 20);
            tbAnalogGainNormalCam3.TabIndex = 52;
            tbAnalogGainNormalCam3.TabStop = false;
            tbAnalogGainNormalCam3.Text = "-";
            tbAnalogGainNormalCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label70
            //
            label70.AutoSize = true;
            label70.Location = new System.Drawing.Point(6, 220);
            label70.Name = "label70";
            label70.Size = new System.Drawing.Size(68, 13);
            label70.TabIndex = 51;
            label70.Text = "Analog Gain:";
            //
            // tbOffsetCam3RefBr
            //
            tbOffsetCam3RefBr.Location = new System.Drawing.Point(195, 191);
            tbOffsetCam3RefBr.Name = "tbOffsetCam3RefBr";
            tbOffsetCam3RefBr.Size = new System.Drawing.Size(82, 20);
            tbOffsetCam3RefBr.TabIndex = 107;
            tbOffsetCam3RefBr.Text = "-";
            tbOffsetCam3RefBr.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label71
            //
            label71.AutoSize = true;
            label71.Location = new System.Drawing.Point(6, 194);
            label71.Name = "label71";
            label71.Size = new System.Drawing.Size(38, 13);
            label71.TabIndex = 48;
            label71.Text = "Offset:";
            //
            // tbOffsetCam3Normal
            //
            tbOffsetCam3Normal.Location = new System.Drawing.Point(100, 191);
            tbOffsetCam3Normal.Name = "tbOffsetCam3Normal";
            tbOffsetCam3Normal.Size = new System.Drawing.Size(82, 20);
            tbOffsetCam3Normal.TabIndex = 106;
            tbOffsetCam3Normal.Text = "-";
            tbOffsetCam3Normal.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label75
            //
            label75.AutoSize = true;
            label75.BackColor = System.Drawing.Color.Transparent;
            label75.BorderStyle = BorderStyle.FixedSingle;
            label75.Location = new System.Drawing.Point(100, 170);
            label75.Name = "label75";
            label75.Size = new System.Drawing.Size(42, 15);
            label75.TabIndex = 42;
            label75.Text = "Normal";
            //
            // label77
            //
            label77.AutoSize = true;
            label77.BackColor = System.Drawing.Color.Transparent;
            label77.BorderStyle = BorderStyle.FixedSingle;
            label77.Location = new System.Drawing.Point(195, 170);
            label77.Name = "label77";
            label77.Size = new System.Drawing.Size(61, 15);
            label77.TabIndex = 44;
            label77.Text = "Refl. Bright";
            //
            // tbStripeOffsetCam3
            //
            tbStripeOffsetCam3.Location = new System.Drawing.Point(100, 295);
            tbStripeOffsetCam3.Name = "tbStripeOffsetCam3";
            tbStripeOffsetCam3.Size = new System.Drawing.Size(82, 20);
            tbStripeOffsetCam3.TabIndex = 110;
            tbStripeOffsetCam3.Text = "-";
            tbStripeOffsetCam3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label78
            //
            label78.AutoSize = true;
            label78.Location = new System.Drawing.Point(6, 298);
            label78.Name = "label78";
            label78.Size = new System.Drawing.Size(68, 13);
            label78.TabIndex = 46;
            label78.Text = "Stripe Offset:";
            //
            // groupCamera2
            //
            groupCamera2.Controls.Add(btnGetFirmwareCam2);
            groupCamera2.Controls.Add(groupBox4);
            groupCamera2.Controls.Add(panel1);
            groupCamera2.Controls.Add(TB_FirmwareCam2);
            groupCamera2.Controls.Add(label68);
            groupCamera2.Controls.Add(cbExtRingCam2);
            groupCamera2.Controls.Add(cbLensCam2);
            groupCamera2.Controls.Add(label107);
            groupCamera2.Controls.Add(label108);
            groupCamera2.Controls.Add(tbCamModelCam2);
            groupCamera2.Controls.Add(label32);
            groupCamera2.Controls.Add(tbCamera2SN);
            groupCamera2.Controls.Add(label33);
            groupCamera2.Controls.Add(tbTimerDelayRefBrCam2);
            groupCamera2.Controls.Add(tbTimerDelayNormalCam2);
            groupCamera2.Controls.Add(label34);
            groupCamera2.Controls.Add(tbDigitalGainRefBrCam2);
            groupCamera2.Controls.Add(tbDigitalGainNormalCam2);
            groupCamera2.Controls.Add(label37);
            groupCamera2.Controls.Add(tbAnalogGainRefBrCam2);
            groupCamera2.Controls.Add(tbAnalogGainNormalCam2);
            groupCamera2.Controls.Add(label38);
            groupCamera2.Controls.Add(tbOffsetCam2RefBr);
            groupCamera2.Controls.Add(label47);
            groupCamera2.Controls.Add(tbOffsetCam2Normal);
            groupCamera2.Controls.Add(label55);
            groupCamera2.Controls.Add(label57);
            groupCamera2.Controls.Add(tbStripeOffsetCam2);
            groupCamera2.Controls.Add(label63);
            groupCamera2.Location = new System.Drawing.Point(309, 37);
            groupCamera2.Name = "groupCamera2";
            groupCamera2.Size = new System.Drawing.Size(292, 492);
            groupCamera2.TabIndex = 67;
            groupCamera2.TabStop = false;
            //
            // btnGetFirmwareCam2
            //
            btnGetFirmwareCam2.Location = new System.Drawing.Point(233, 97);
            btnGetFirmwareCam2.Name = "btnGetFirmwareCam2";
            btnGetFirmwareCam2.Size = new System.Drawing.Size(40, 21);
            btnGetFirmwareCam2.TabIndex = 208;
            btnGetFirmwareCam2.TabStop = false;
            btnGetFirmwareCam2.Text = "Get";
            btnGetFirmwareCam2.UseVisualStyleBackColor = true;
            btnGetFirmwareCam2.Click += new System.EventHandler(this.btnGetFirmwareCam2_Click);
            //
            // groupBox4
            //
            groupBox4.Controls.Add(label51);
            groupBox4.Controls.Add(label52);
            groupBox4.Controls.Add(label56);
            groupBox4.Controls.Add(tbPaddingLeftReflBrightCam2);
            groupBox4.Controls.Add(tbPaddingRightReflBrightCam2);
            groupBox4.Controls.Add(tbPaddingLeftReflectiveCam2);
            groupBox4.Controls.Add(tbPaddingRightReflectiveCam2);
            groupBox4.Controls.Add(label82);
            groupBox4.Controls.Add(TB_TubeScanPaddingRightCam2MM);
            groupBox4.Controls.Add(label91);
            groupBox4.Controls.Add(label83);
            groupBox4.Controls.Add(tbPaddingLeftCam2);
            groupBox4.Controls.Add(TB_TubeScanPaddingLeftCam2MM);
            groupBox4.Controls.Add(label92);
            groupBox4.Controls.Add(tbPaddingRightCam2);
            groupBox4.Controls.Add(label93);
            groupBox4.Location = new System.Drawing.Point(6, 347);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new System.Drawing.Size(277, 140);
            groupBox4.TabIndex = 134;
            groupBox4.TabStop = false;
            //
            // label51
            //
            label51.AutoSize = true;
            label51.Location = new System.Drawing.Point(6, 86);
            label51.Name = "label51";
            label51.Size = new System.Drawing.Size(62, 13);
            label51.TabIndex = 151;
            label51.Text = "Refl. Bright:";
            //
            // label52
            //
            label52.AutoSize = true;
            label52.Location = new System.Drawing.Point(6, 60);
            label52.Name = "label52";
            label52.Size = new System.Drawing.Size(58, 13);
            label52.TabIndex = 150;
            label52.Text = "Reflective:";
            //
            // label56
            //
            label56.AutoSize = true;
            label56.Location = new System.Drawing.Point(6, 35);
            label56.Name = "label56";
            label56.Size = new System.Drawing.Size(43, 13);
            label56.TabIndex = 149;
            label56.Text = "Normal:";
            //
            // tbPaddingLeftReflBrightCam2
            //
            tbPaddingLeftReflBrightCam2.Location = new System.Drawing.Point(90, 79);
            tbPaddingLeftReflBrightCam2.Name = "tbPaddingLeftReflBrightCam2";
            tbPaddingLeftReflBrightCam2.Size = new System.Drawing.Size(82, 20);
            tbPaddingLeftReflBrightCam2.TabIndex = 147;
            tbPaddingLeftReflBrightCam2.Text = "-";
            tbPaddingLeftReflBrightCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbPaddingRightReflBrightCam2
            //
            tbPaddingRightReflBrightCam2.Location = new System.Drawing.Point(186, 79);
            tbPaddingRightReflBrightCam2.Name = "tbPaddingRightReflBrightCam2";
            tbPaddingRightReflBrightCam2.Size = new System.Drawing.Size(82, 20);
            tbPaddingRightReflBrightCam2.TabIndex = 148;
            tbPaddingRightReflBrightCam2.Text = "-";
            tbPaddingRightReflBrightCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbPaddingLeftReflectiveCam2
            //
            tbPaddingLeftReflectiveCam2.Location = new System.Drawing.Point(90, 53);
            tbPaddingLeftReflectiveCam2.Name = "tbPaddingLeftReflectiveCam2";
            tbPaddingLeftReflectiveCam2.Size = new System.Drawing.Size(82, 20);
            tbPaddingLeftReflectiveCam2.TabIndex = 145;
            tbPaddingLeftReflectiveCam2.Text = "-";
            tbPaddingLeftReflectiveCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbPaddingRightReflectiveCam2
            //
            tbPaddingRightReflectiveCam2.Location = new System.Drawing.Point(186, 53);
            tbPaddingRightReflectiveCam2.Name = "tbPaddingRightReflectiveCam2";
            tbPaddingRightReflectiveCam2.Size = new System.Drawing.Size(82, 20);
            tbPaddingRightReflectiveCam2.TabIndex = 146;
            tbPaddingRightReflectiveCam2.Text = "-";
            tbPaddingRightReflectiveCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label82
            //
            label82.AutoSize = true;
            label82.Location = new System.Drawing.Point(239, 108);
            label82.Name = "label82";
            label82.Size = new System.Drawing.Size(29, 13);
            label82.TabIndex = 144;
            label82.Text = "(mm)";
            //
            // TB_TubeScanPaddingRightCam2MM
            //
            TB_TubeScanPaddingRightCam2MM.Location = new System.Drawing.Point(186, 105);
            TB_TubeScanPaddingRightCam2MM.Name = "TB_TubeScanPaddingRightCam2MM";
            TB_TubeScanPaddingRightCam2MM.ReadOnly = true;
            TB_TubeScanPaddingRightCam2MM.Size = new System.Drawing.Size(44, 20);
            TB_TubeScanPaddingRightCam2MM.TabIndex = 143;
            TB_TubeScanPaddingRightCam2MM.Text = "0";
            TB_TubeScanPaddingRightCam2MM.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label91
            //
            label91.AutoSize = true;
            label91.Location = new System.Drawing.Point(3, 13);
            label91.Name = "label91";
            label91.Size = new System.Drawing.Size(52, 13);
            label91.TabIndex = 36;
            label91.Text = "[Padding]";
            //
            // label83
            //
            label83.AutoSize = true;
            label83.Location = new System.Drawing.Point(143, 110);
            label83.Name = "label83";
            label83.Size = new System.Drawing.Size(29, 13);
            label83.TabIndex = 142;
            label83.Text = "(mm)";
            //
            // tbPaddingLeftCam2
            //
            tbPaddingLeftCam2.Location = new System.Drawing.Point(90, 28);
            tbPaddingLeftCam2.Name = "tbPaddingLeftCam2";
            tbPaddingLeftCam2.Size = new System.Drawing.Size(82, 20);
            tbPaddingLeftCam2.TabIndex = 97;
            tbPaddingLeftCam2.Text = "-";
            tbPaddingLeftCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // TB_TubeScanPaddingLeftCam2MM
            //
            TB_TubeScanPaddingLeftCam2MM.Location = new System.Drawing.Point(90, 105);
            TB_TubeScanPaddingLeftCam2MM.Name = "TB_TubeScanPaddingLeftCam2MM";
            TB_TubeScanPaddingLeftCam2MM.ReadOnly = true;
            TB_TubeScanPaddingLeftCam2MM.Size = new System.Drawing.Size(44, 20);
            TB_TubeScanPaddingLeftCam2MM.TabIndex = 141;
            TB_TubeScanPaddingLeftCam2MM.Text = "0";
            TB_TubeScanPaddingLeftCam2MM.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label92
            //
            label92.AutoSize = true;
            label92.BackColor = System.Drawing.Color.Transparent;
            label92.BorderStyle = BorderStyle.FixedSingle;
            label92.Location = new System.Drawing.Point(90, 11);
            label92.Name = "label92";
            label92.Size = new System.Drawing.Size(27, 15);
            label92.TabIndex = 38;
            label92.Text = "Left";
            //
            // tbPaddingRightCam2
            //
            tbPaddingRightCam2.Location = new System.Drawing.Point(185, 28);
            tbPaddingRightCam2.Name = "tbPaddingRightCam2";
            tbPaddingRightCam2.Size = new System.Drawing.Size(83, 20);
            tbPaddingRightCam2.TabIndex = 98;
            tbPaddingRightCam2.Text = "-";
            tbPaddingRightCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label93
            //
            label93.AutoSize = true;
            label93.BackColor = System.Drawing.Color.Transparent;
            label93.BorderStyle = BorderStyle.FixedSingle;
            label93.Location = new System.Drawing.Point(186, 11);
            label93.Name = "label93";
            label93.Size = new System.Drawing.Size(34, 15);
            label93.TabIndex = 39;
            label93.Text = "Right";
            //
            // panel1
            //
            panel1.BackColor = System.Drawing.Color.LightGray;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(label67);
            panel1.Location = new System.Drawing.Point(6, 11);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(81, 21);
            panel1.TabIndex = 130;
            //
            // label67
            //
            label67.AutoSize = true;
            label67.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            label67.Location = new System.Drawing.Point(3, 1);
            label67.Name = "label67";
            label67.Size = new System.Drawing.Size(73, 16);
            label67.TabIndex = 0;
            label67.Text = "Camera 2";
            //
            // TB_FirmwareCam2
            //
            TB_FirmwareCam2.Location = new System.Drawing.Point(96, 97);
            TB_FirmwareCam2.Name = "TB_FirmwareCam2";
            TB_FirmwareCam2.Size = new System.Drawing.Size(131, 20);
            TB_FirmwareCam2.TabIndex = 133;
            TB_FirmwareCam2.Text = "-";
            TB_FirmwareCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label68
            //
            label68.AutoSize = true;
            label68.Location = new System.Drawing.Point(2, 98);
            label68.Name = "label68";
            label68.Size = new System.Drawing.Size(52, 13);
            label68.TabIndex = 132;
            label68.Text = "Firmware:";
            //
            // cbExtRingCam2
            //
            cbExtRingCam2.FormattingEnabled = true;
            cbExtRingCam2.Location = new System.Drawing.Point(96, 148);
            cbExtRingCam2.Name = "cbExtRingCam2";
            cbExtRingCam2.Size = new System.Drawing.Size(177, 21);
            cbExtRingCam2.TabIndex = 92;
            //
            // cbLensCam2
            //
            cbLensCam2.FormattingEnabled = true;
            cbLensCam2.Location = new System.Drawing.Point(96, 121);
            cbLensCam2.Name = "cbLensCam2";
            cbLensCam2.Size = new System.Drawing.Size(177, 21);
            cbLensCam2.TabIndex = 91;
            //
            // label107
            //
            label107.AutoSize = true;
            label107.Location = new System.Drawing.Point(2, 151);
            label107.Name = "label107";
            label107.Size = new System.Drawing.Size(76, 13);
            label107.TabIndex = 73;
            label107.Text = "Extension ring:";
            //
            // label108
            //
            label108.AutoSize = true;
            label108.Location = new System.Drawing.Point(2, 124);
            label108.Name = "label108";
            label108.Size = new System.Drawing.Size(33, 13);
            label108.TabIndex = 72;
            label108.Text = "Lens:";
            //
            // tbCamModelCam2
            //
            tbCamModelCam2.Location = new System.Drawing.Point(96, 71);
            tbCamModelCam2.Name = "tbCamModelCam2";
            tbCamModelCam2.Size = new System.Drawing.Size(177, 20);
            tbCamModelCam2.TabIndex = 90;
            tbCamModelCam2.Text = "-";
            tbCamModelCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label32
            //
            label32.AutoSize = true;
            label32.Location = new System.Drawing.Point(2, 72);
            label32.Name = "label32";
            label32.Size = new System.Drawing.Size(39, 13);
            label32.TabIndex = 65;
            label32.Text = "Model:";
            //
            // tbCamera2SN
            //
            tbCamera2SN.Location = new System.Drawing.Point(96, 45);
            tbCamera2SN.Name = "tbCamera2SN";
            tbCamera2SN.Size = new System.Drawing.Size(177, 20);
            tbCamera2SN.TabIndex = 89;
            tbCamera2SN.Text = "-";
            tbCamera2SN.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label33
            //
            label33.AutoSize = true;
            label33.Location = new System.Drawing.Point(2, 46);
            label33.Name = "label33";
            label33.Size = new System.Drawing.Size(76, 13);
            label33.TabIndex = 63;
            label33.Text = "Serial Number:";
            //
            // tbTimerDelayRefBrCam2
            //
            tbTimerDelayRefBrCam2.Location = new System.Drawing.Point(192, 273);
            tbTimerDelayRefBrCam2.Name = "tbTimerDelayRefBrCam2";
            tbTimerDelayRefBrCam2.ReadOnly = true;
            tbTimerDelayRefBrCam2.Size = new System.Drawing.Size(82, 20);
            tbTimerDelayRefBrCam2.TabIndex = 62;
            tbTimerDelayRefBrCam2.TabStop = false;
            tbTimerDelayRefBrCam2.Text = "-";
            tbTimerDelayRefBrCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbTimerDelayNormalCam2
            //
            tbTimerDelayNormalCam2.Location = new System.Drawing.Point(97, 273);
            tbTimerDelayNormalCam2.Name = "tbTimerDelayNormalCam2";
            tbTimerDelayNormalCam2.ReadOnly = true;
            tbTimerDelayNormalCam2.Size = new System.Drawing.Size(82, 20);
            tbTimerDelayNormalCam2.TabIndex = 61;
            tbTimerDelayNormalCam2.TabStop = false;
            tbTimerDelayNormalCam2.Text = "-";
            tbTimerDelayNormalCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label34
            //
            label34.AutoSize = true;
            label34.Location = new System.Drawing.Point(2, 276);
            label34.Name = "label34";
            label34.Size = new System.Drawing.Size(63, 13);
            label34.TabIndex = 60;
            label34.Text = "TimerDelay:";
            //
            // tbDigitalGainRefBrCam2
            //
            tbDigitalGainRefBrCam2.Location = new System.Drawing.Point(192, 247);
            tbDigitalGainRefBrCam2.Name = "tbDigitalGainRefBrCam2";
            tbDigitalGainRefBrCam2.ReadOnly = true;
            tbDigitalGainRefBrCam2.Size = new System.Drawing.Size(82, 20);
            tbDigitalGainRefBrCam2.TabIndex = 56;
            tbDigitalGainRefBrCam2.TabStop = false;
            tbDigitalGainRefBrCam2.Text = "-";
            tbDigitalGainRefBrCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbDigitalGainNormalCam2
            //
            tbDigitalGainNormalCam2.Location = new System.Drawing.Point(97, 247);
            tbDigitalGainNormalCam2.Name = "tbDigitalGainNormalCam2";
            tbDigitalGainNormalCam2.ReadOnly = true;
            tbDigitalGainNormalCam2.Size = new System.Drawing.Size(82, 20);
            tbDigitalGainNormalCam2.TabIndex = 55;
            tbDigitalGainNormalCam2.TabStop = false;
            tbDigitalGainNormalCam2.Text = "-";
            tbDigitalGainNormalCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label37
            //
            label37.AutoSize = true;
            label37.Location = new System.Drawing.Point(3, 250);
            label37.Name = "label37";
            label37.Size = new System.Drawing.Size(64, 13);
            label37.TabIndex = 54;
            label37.Text = "Digital Gain:";
            //
            // tbAnalogGainRefBrCam2
            //
            tbAnalogGainRefBrCam2.Location = new System.Drawing.Point(192, 221);
            tbAnalogGainRefBrCam2.Name = "tbAnalogGainRefBrCam2";
            tbAnalogGainRefBrCam2.ReadOnly = true;
            tbAnalogGainRefBrCam2.Size = new System.Drawing.Size(82, 20);
            tbAnalogGainRefBrCam2.TabIndex = 53;
            tbAnalogGainRefBrCam2.TabStop = false;
            tbAnalogGainRefBrCam2.Text = "-";
            tbAnalogGainRefBrCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbAnalogGainNormalCam2
            //
            tbAnalogGainNormalCam2.Location = new System.Drawing.Point(97, 221);
            tbAnalogGainNormalCam2.Name = "tbAnalogGainNormalCam2";
            tbAnalogGainNormalCam2.ReadOnly = true;
            tbAnalogGainNormalCam2.Size = new System.Drawing.Size(82, 20);
            tbAnalogGainNormalCam2.TabIndex = 52;
            tbAnalogGainNormalCam2.TabStop = false;
            tbAnalogGainNormalCam2.Text = "-";
            tbAnalogGainNormalCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label38
            //
            label38.AutoSize = true;
            label38.Location = new System.Drawing.Point(3, 224);
            label38.Name = "label38";
            label38.Size = new System.Drawing.Size(68, 13);
            label38.TabIndex = 51;
            label38.Text = "Analog Gain:";
            //
            // tbOffsetCam2RefBr
            //
            tbOffsetCam2RefBr.Location = new System.Drawing.Point(192, 195);
            tbOffsetCam2RefBr.Name = "tbOffsetCam2RefBr";
            tbOffsetCam2RefBr.Size = new System.Drawing.Size(82, 20);
            tbOffsetCam2RefBr.TabIndex = 96;
            tbOffsetCam2RefBr.Text = "-";
            tbOffsetCam2RefBr.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label47
            //
            label47.AutoSize = true;
            label47.Location = new System.Drawing.Point(3, 198);
            label47.Name = "label47";
            label47.Size = new System.Drawing.Size(38, 13);
            label47.TabIndex = 48;
            label47.Text = "Offset:";
            //
            // tbOffsetCam2Normal
            //
            tbOffsetCam2Normal.Location = new System.Drawing.Point(97, 195);
            tbOffsetCam2Normal.Name = "tbOffsetCam2Normal";
            tbOffsetCam2Normal.Size = new System.Drawing.Size(82, 20);
            tbOffsetCam2Normal.TabIndex = 95;
            tbOffsetCam2Normal.Text = "-";
            tbOffsetCam2Normal.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label55
            //
            label55.AutoSize = true;
            label55.BackColor = System.Drawing.Color.Transparent;
            label55.BorderStyle = BorderStyle.FixedSingle;
            label55.Location = new System.Drawing.Point(96, 175);
            label55.Name = "label55";
            label55.Size = new System.Drawing.Size(42, 15);
            label55.TabIndex = 42;
            label55.Text = "Normal";
            //
            // label57
            //
            label57.AutoSize = true;
            label57.BackColor = System.Drawing.Color.Transparent;
            label57.BorderStyle = BorderStyle.FixedSingle;
            label57.Location = new System.Drawing.Point(191, 175);
            label57.Name = "label57";
            label57.Size = new System.Drawing.Size(61, 15);
            label57.TabIndex = 44;
            label57.Text = "Refl. Bright";
            //
            // tbStripeOffsetCam2
            //
            tbStripeOffsetCam2.Location = new System.Drawing.Point(97, 299);
            tbStripeOffsetCam2.Name = "tbStripeOffsetCam2";
            tbStripeOffsetCam2.Size = new System.Drawing.Size(82, 20);
            tbStripeOffsetCam2.TabIndex = 99;
            tbStripeOffsetCam2.Text = "-";
            tbStripeOffsetCam2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label63
            //
            label63.AutoSize = true;
            label63.Location = new System.Drawing.Point(3, 302);
            label63.Name = "label63";
            label63.Size = new System.Drawing.Size(68, 13);
            label63.TabIndex = 46;
            label63.Text = "Stripe Offset:";
            //
            // btn_ReloadEncoderSettings
            //
            btn_ReloadEncoderSettings.Location = new System.Drawing.Point(183, 9);
            btn_ReloadEncoderSettings.Name = "btn_ReloadEncoderSettings";
            btn_ReloadEncoderSettings.Size = new System.Drawing.Size(120, 23);
            btn_ReloadEncoderSettings.TabIndex = 129;
            btn_ReloadEncoderSettings.TabStop = false;
            btn_ReloadEncoderSettings.Text = "Reload data";
            btn_ReloadEncoderSettings.UseVisualStyleBackColor = true;
            btn_ReloadEncoderSettings.Click += new System.EventHandler(this.btn_ReloadEncoderSettings_Click_1);
            //
            // cbCameraCount
            //
            cbCameraCount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbCameraCount.FormattingEnabled = true;
            cbCameraCount.Items.AddRange(new object[] {
            "1",
            "2",
            "3"});
            cbCameraCount.Location = new System.Drawing.Point(116, 10);
            cbCameraCount.Name = "cbCameraCount";
            cbCameraCount.Size = new System.Drawing.Size(61, 21);
            cbCameraCount.TabIndex = 66;
            cbCameraCount.TextChanged += new System.EventHandler(this.cbNumberOfCameras_SelectedIndexChanged);
            //
            // label31
            //
            label31.AutoSize = true;
            label31.Location = new System.Drawing.Point(8, 13);
            label31.Name = "label31";
            label31.Size = new System.Drawing.Size(102, 13);
            label31.TabIndex = 65;
            label31.Text = "Number of cameras:";
            //
            // groupCamera1
            //
            groupCamera1.Controls.Add(btnGetFirmwareCam1);
            groupCamera1.Controls.Add(groupBox1);
            groupCamera1.Controls.Add(TB_FirmwareCam1);
            groupCamera1.Controls.Add(label23);
            groupCamera1.Controls.Add(panel2);
            groupCamera1.Controls.Add(cbExtRingCam1);
            groupCamera1.Controls.Add(cbLensCam1);
            groupCamera1.Controls.Add(label105);
            groupCamera1.Controls.Add(label104);
            groupCamera1.Controls.Add(tbCamModelCam1);
            groupCamera1.Controls.Add(label30);
            groupCamera1.Controls.Add(tbCamera1SN);
            groupCamera1.Controls.Add(label29);
            groupCamera1.Controls.Add(tbTimerDelayRefBrCam1);
            groupCamera1.Controls.Add(tbTimerDelayNormalCam1);
            groupCamera1.Controls.Add(label28);
            groupCamera1.Controls.Add(tbDigitalGainRefBrCam1);
            groupCamera1.Controls.Add(tbDigitalGainNormalCam1);
            groupCamera1.Controls.Add(label7);
            groupCamera1.Controls.Add(tbAnalogGainRefBrCam1);
            groupCamera1.Controls.Add(tbAnalogGainNormalCam1);
            groupCamera1.Controls.Add(label6);
            groupCamera1.Controls.Add(tbOffsetCam1RefBr);
            groupCamera1.Controls.Add(label58);
            groupCamera1.Controls.Add(tbOffsetCam1Normal);
            groupCamera1.Controls.Add(label53);
            groupCamera1.Controls.Add(label54);
            groupCamera1.Controls.Add(tbStripeOffsetCam1);
            groupCamera1.Controls.Add(label59);
            groupCamera1.Location = new System.Drawing.Point(11, 37);
            groupCamera1.Name = "groupCamera1";
            groupCamera1.Size = new System.Drawing.Size(292, 492);
            groupCamera1.TabIndex = 26;
            groupCamera1.TabStop = false;
            //
            // btnGetFirmwareCam1
            //
            btnGetFirmwareCam1.Location = new System.Drawing.Point(237, 95);
            btnGetFirmwareCam1.Name = "btnGetFirmwareCam1";
            btnGetFirmwareCam1.Size = new System.Drawing.Size(40, 21);
            btnGetFirmwareCam1.TabIndex = 207;
            btnGetFirmwareCam1.TabStop = false;
            btnGetFirmwareCam1.Text = "Get";
            btnGetFirmwareCam1.UseVisualStyleBackColor = true;
            btnGetFirmwareCam1.Click += new System.EventHandler(this.btnGetFirmwareCam1_Click);
            //
            // groupBox1
            //
            groupBox1.Controls.Add(label35);
            groupBox1.Controls.Add(label81);
            groupBox1.Controls.Add(label49);
            groupBox1.Controls.Add(TB_TubeScanPaddingRightCam1MM);
            groupBox1.Controls.Add(label45);
            groupBox1.Controls.Add(tbPaddingLeftReflBrightCam1);
            groupBox1.Controls.Add(label36);
            groupBox1.Controls.Add(label61);
            groupBox1.Controls.Add(label62);
            groupBox1.Controls.Add(TB_TubeScanPaddingLeftCam1MM);
            groupBox1.Controls.Add(tbPaddingLeftCam1);
            groupBox1.Controls.Add(tbPaddingRightReflBrightCam1);
            groupBox1.Controls.Add(tbPaddingRightCam1);
            groupBox1.Controls.Add(label60);
            groupBox1.Controls.Add(tbPaddingLeftReflectiveCam1);
            groupBox1.Controls.Add(tbPaddingRightReflectiveCam1);
            groupBox1.Location = new System.Drawing.Point(6, 347);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(277, 139);
            groupBox1.TabIndex = 132;
            groupBox1.TabStop = false;
            //
            // label35
            //
            label35.AutoSize = true;
            label35.Location = new System.Drawing.Point(243, 110);
            label35.Name = "label35";
            label35.Size = new System.Drawing.Size(29, 13);
            label35.TabIndex = 140;
            label35.Text = "(mm)";
            //
            // label81
            //
            label81.AutoSize = true;
            label81.Location = new System.Drawing.Point(6, 88);
            label81.Name = "label81";
            label81.Size = new System.Drawing.Size(62, 13);
            label81.TabIndex = 137;
            label81.Text = "Refl. Bright:";
            //
            // label49
            //
            label49.AutoSize = true;
            label49.Location = new System.Drawing.Point(6, 62);
            label49.Name = "label49";
            label49.Size = new System.Drawing.Size(58, 13);
            label49.TabIndex = 136;
            label49.Text = "Reflective:";
            //
            // TB_TubeScanPaddingRightCam1MM
            //
            TB_TubeScanPaddingRightCam1MM.Location = new System.Drawing.Point(190, 107);
            TB_TubeScanPaddingRightCam1MM.Name = "TB_TubeScanPaddingRightCam1MM";
            TB_TubeScanPaddingRightCam1MM.ReadOnly = true;
            TB_TubeScanPaddingRightCam1MM.Size = new System.Drawing.Size(44, 20);
            TB_TubeScanPaddingRightCam1MM.TabIndex = 139;
            TB_TubeScanPaddingRightCam1MM.Text = "0";
            TB_TubeScanPaddingRightCam1MM.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label45
            //
            label45.AutoSize = true;
            label45.Location = new System.Drawing.Point(6, 37);
            label45.Name = "label45";
            label45.Size = new System.Drawing.Size(43, 13);
            label45.TabIndex = 133;
            label45.Text = "Normal:";
            //
            // tbPaddingLeftReflBrightCam1
            //
            tbPaddingLeftReflBrightCam1.Location = new System.Drawing.Point(94, 82);
            tbPaddingLeftReflBrightCam1.Name = "tbPaddingLeftReflBrightCam1";
            tbPaddingLeftReflBrightCam1.Size = new System.Drawing.Size(82, 20);
            tbPaddingLeftReflBrightCam1.TabIndex = 134;
            tbPaddingLeftReflBrightCam1.Text = "-";
            tbPaddingLeftReflBrightCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label36
            //
            label36.AutoSize = true;
            label36.Location = new System.Drawing.Point(147, 112);
            label36.Name = "label36";
            label36.Size = new System.Drawing.Size(29, 13);
            label36.TabIndex = 138;
            label36.Text = "(mm)";
            //
            // label61
            //
            label61.AutoSize = true;
            label61.Location = new System.Drawing.Point(3, 15);
            label61.Name = "label61";
            label61.Size = new System.Drawing.Size(52, 13);
            label61.TabIndex = 36;
            label61.Text = "[Padding]";
            //
            // label62
            //
            label62.AutoSize = true;
            label62.BackColor = System.Drawing.Color.Transparent;
            label62.BorderStyle = BorderStyle.FixedSingle;
            label62.Location = new System.Drawing.Point(94, 13);
            label62.Name = "label62";
            label62.Size = new System.Drawing.Size(27, 15);
            label62.TabIndex = 38;
            label62.Text = "Left";
            //
            // TB_TubeScanPaddingLeftCam1MM
            //
            TB_TubeScanPaddingLeftCam1MM.Location = new System.Drawing.Point(94, 107);
            TB_TubeScanPaddingLeftCam1MM.Name = "TB_TubeScanPaddingLeftCam1MM";
            TB_TubeScanPaddingLeftCam1MM.ReadOnly = true;
            TB_TubeScanPaddingLeftCam1MM.Size = new System.Drawing.Size(44, 20);
            TB_TubeScanPaddingLeftCam1MM.TabIndex = 137;
            TB_TubeScanPaddingLeftCam1MM.Text = "0";
            TB_TubeScanPaddingLeftCam1MM.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbPaddingLeftCam1
            //
            tbPaddingLeftCam1.Location = new System.Drawing.Point(94, 31);
            tbPaddingLeftCam1.Name = "tbPaddingLeftCam1";
            tbPaddingLeftCam1.Size = new System.Drawing.Size(82, 20);
            tbPaddingLeftCam1.TabIndex = 75;
            tbPaddingLeftCam1.Text = "-";
            tbPaddingLeftCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbPaddingRightReflBrightCam1
            //
            tbPaddingRightReflBrightCam1.Location = new System.Drawing.Point(190, 82);
            tbPaddingRightReflBrightCam1.Name = "tbPaddingRightReflBrightCam1";
            tbPaddingRightReflBrightCam1.Size = new System.Drawing.Size(81, 20);
            tbPaddingRightReflBrightCam1.TabIndex = 135;
            tbPaddingRightReflBrightCam1.Text = "-";
            tbPaddingRightReflBrightCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbPaddingRightCam1
            //
            tbPaddingRightCam1.Location = new System.Drawing.Point(190, 30);
            tbPaddingRightCam1.Name = "tbPaddingRightCam1";
            tbPaddingRightCam1.Size = new System.Drawing.Size(81, 20);
            tbPaddingRightCam1.TabIndex = 76;
            tbPaddingRightCam1.Text = "-";
            tbPaddingRightCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label60
            //
            label60.AutoSize = true;
            label60.BackColor = System.Drawing.Color.Transparent;
            label60.BorderStyle = BorderStyle.FixedSingle;
            label60.Location = new System.Drawing.Point(190, 13);
            label60.Name = "label60";
            label60.Size = new System.Drawing.Size(34, 15);
            label60.TabIndex = 39;
            label60.Text = "Right";
            //
            // tbPaddingLeftReflectiveCam1
            //
            tbPaddingLeftReflectiveCam1.Location = new System.Drawing.Point(94, 56);
            tbPaddingLeftReflectiveCam1.Name = "tbPaddingLeftReflectiveCam1";
            tbPaddingLeftReflectiveCam1.Size = new System.Drawing.Size(82, 20);
            tbPaddingLeftReflectiveCam1.TabIndex = 132;
            tbPaddingLeftReflectiveCam1.Text = "-";
            tbPaddingLeftReflectiveCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbPaddingRightReflectiveCam1
            //
            tbPaddingRightReflectiveCam1.Location = new System.Drawing.Point(190, 56);
            tbPaddingRightReflectiveCam1.Name = "tbPaddingRightReflectiveCam1";
            tbPaddingRightReflectiveCam1.Size = new System.Drawing.Size(81, 20);
            tbPaddingRightReflectiveCam1.TabIndex = 133;
            tbPaddingRightReflectiveCam1.Text = "-";
            tbPaddingRightReflectiveCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // TB_FirmwareCam1
            //
            TB_FirmwareCam1.Location = new System.Drawing.Point(100, 95);
            TB_FirmwareCam1.Name = "TB_FirmwareCam1";
            TB_FirmwareCam1.Size = new System.Drawing.Size(131, 20);
            TB_FirmwareCam1.TabIndex = 131;
            TB_FirmwareCam1.Text = "-";
            TB_FirmwareCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label23
            //
            label23.AutoSize = true;
            label23.Location = new System.Drawing.Point(6, 96);
            label23.Name = "label23";
            label23.Size = new System.Drawing.Size(52, 13);
            label23.TabIndex = 130;
            label23.Text = "Firmware:";
            //
            // panel2
            //
            panel2.BackColor = System.Drawing.Color.LightGray;
            panel2.BorderStyle = BorderStyle.FixedSingle;
            panel2.Controls.Add(label8);
            panel2.Location = new System.Drawing.Point(6, 11);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(81, 21);
            panel2.TabIndex = 128;
            //
            // label8
            //
            label8.AutoSize = true;
            label8.BackColor = System.Drawing.Color.Transparent;
            label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            label8.Location = new System.Drawing.Point(3, 1);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(73, 16);
            label8.TabIndex = 0;
            label8.Text = "Camera 1";
            //
            // cbExtRingCam1
            //
            cbExtRingCam1.FormattingEnabled = true;
            cbExtRingCam1.Location = new System.Drawing.Point(100, 148);
            cbExtRingCam1.Name = "cbExtRingCam1";
            cbExtRingCam1.Size = new System.Drawing.Size(177, 21);
            cbExtRingCam1.TabIndex = 70;
            //
            // cbLensCam1
            //
            cbLensCam1.FormattingEnabled = true;
            cbLensCam1.Location = new System.Drawing.Point(100, 121);
            cbLensCam1.Name = "cbLensCam1";
            cbLensCam1.Size = new System.Drawing.Size(177, 21);
            cbLensCam1.TabIndex = 69;
            //
            // label105
            //
            label105.AutoSize = true;
            label105.Location = new System.Drawing.Point(6, 151);
            label105.Name = "label105";
            label105.Size = new System.Drawing.Size(76, 13);
            label105.TabIndex = 69;
            label105.Text = "Extension ring:";
            //
            // label104
            //
            label104.AutoSize = true;
            label104.Location = new System.Drawing.Point(6, 124);
            label104.Name = "label104";
            label104.Size = new System.Drawing.Size(33, 13);
            label104.TabIndex = 67;
            label104.Text = "Lens:";
            //
            // tbCamModelCam1
            //
            tbCamModelCam1.Location = new System.Drawing.Point(100, 71);
            tbCamModelCam1.Name = "tbCamModelCam1";
            tbCamModelCam1.Size = new System.Drawing.Size(177, 20);
            tbCamModelCam1.TabIndex = 68;
            tbCamModelCam1.Text = "-";
            tbCamModelCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label30
            //
            label30.AutoSize = true;
            label30.Location = new System.Drawing.Point(6, 72);
            label30.Name = "label30";
            label30.Size = new System.Drawing.Size(39, 13);
            label30.TabIndex = 65;
            label30.Text = "Model:";
            //
            // tbCamera1SN
            //
            tbCamera1SN.Location = new System.Drawing.Point(100, 45);
            tbCamera1SN.Name = "tbCamera1SN";
            tbCamera1SN.Size = new System.Drawing.Size(177, 20);
            tbCamera1SN.TabIndex = 67;
            tbCamera1SN.Text = "-";
            tbCamera1SN.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label29
            //
            label29.AutoSize = true;
            label29.Location = new System.Drawing.Point(6, 46);
            label29.Name = "label29";
            label29.Size = new System.Drawing.Size(76, 13);
            label29.TabIndex = 63;
            label29.Text = "Serial Number:";
            //
            // tbTimerDelayRefBrCam1
            //
            tbTimerDelayRefBrCam1.Location = new System.Drawing.Point(195, 271);
            tbTimerDelayRefBrCam1.Name = "tbTimerDelayRefBrCam1";
            tbTimerDelayRefBrCam1.ReadOnly = true;
            tbTimerDelayRefBrCam1.Size = new System.Drawing.Size(82, 20);
            tbTimerDelayRefBrCam1.TabIndex = 62;
            tbTimerDelayRefBrCam1.TabStop = false;
            tbTimerDelayRefBrCam1.Text = "-";
            tbTimerDelayRefBrCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbTimerDelayNormalCam1
            //
            tbTimerDelayNormalCam1.Location = new System.Drawing.Point(100, 271);
            tbTimerDelayNormalCam1.Name = "tbTimerDelayNormalCam1";
            tbTimerDelayNormalCam1.ReadOnly = true;
            tbTimerDelayNormalCam1.Size = new System.Drawing.Size(82, 20);
            tbTimerDelayNormalCam1.TabIndex = 61;
            tbTimerDelayNormalCam1.TabStop = false;
            tbTimerDelayNormalCam1.Text = "-";
            tbTimerDelayNormalCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbFDNormalCam1
            //
            tbFDNormalCam1.Location = new System.Drawing.Point(122, 107);
            tbFDNormalCam1.Name = "tbFDNormalCam1";
            tbFDNormalCam1.Size = new System.Drawing.Size(79, 20);
            tbFDNormalCam1.TabIndex = 71;
            tbFDNormalCam1.Text = "-";
            tbFDNormalCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label28
            //
            label28.AutoSize = true;
            label28.Location = new System.Drawing.Point(6, 275);
            label28.Name = "label28";
            label28.Size = new System.Drawing.Size(63, 13);
            label28.TabIndex = 60;
            label28.Text = "TimerDelay:";
            //
            // label50
            //
            label50.AutoSize = true;
            label50.Location = new System.Drawing.Point(6, 110);
            label50.Name = "label50";
            label50.Size = new System.Drawing.Size(78, 13);
            label50.TabIndex = 40;
            label50.Text = "Flash Duration:";
            //
            // tbDigitalGainRefBrCam1
            //
            tbDigitalGainRefBrCam1.Location = new System.Drawing.Point(195, 245);
            tbDigitalGainRefBrCam1.Name = "tbDigitalGainRefBrCam1";
            tbDigitalGainRefBrCam1.ReadOnly = true;
            tbDigitalGainRefBrCam1.Size = new System.Drawing.Size(82, 20);
            tbDigitalGainRefBrCam1.TabIndex = 56;
            tbDigitalGainRefBrCam1.TabStop = false;
            tbDigitalGainRefBrCam1.Text = "-";
            tbDigitalGainRefBrCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbDigitalGainNormalCam1
            //
            tbDigitalGainNormalCam1.Location = new System.Drawing.Point(100, 245);
            tbDigitalGainNormalCam1.Name = "tbDigitalGainNormalCam1";
            tbDigitalGainNormalCam1.ReadOnly = true;
            tbDigitalGainNormalCam1.Size = new System.Drawing.Size(82, 20);
            tbDigitalGainNormalCam1.TabIndex = 55;
            tbDigitalGainNormalCam1.TabStop = false;
            tbDigitalGainNormalCam1.Text = "-";
            tbDigitalGainNormalCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label7
            //
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(6, 250);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(64, 13);
            label7.TabIndex = 54;
            label7.Text = "Digital Gain:";
            //
            // tbAnalogGainRefBrCam1
            //
            tbAnalogGainRefBrCam1.Location = new System.Drawing.Point(195, 219);
            tbAnalogGainRefBrCam1.Name = "tbAnalogGainRefBrCam1";
            tbAnalogGainRefBrCam1.ReadOnly = true;
            tbAnalogGainRefBrCam1.Size = new System.Drawing.Size(82, 20);
            tbAnalogGainRefBrCam1.TabIndex = 82;
            tbAnalogGainRefBrCam1.TabStop = false;
            tbAnalogGainRefBrCam1.Text = "-";
            tbAnalogGainRefBrCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // tbAnalogGainNormalCam1
            //
            tbAnalogGainNormalCam1.Location = new System.Drawing.Point(100, 219);
            tbAnalogGainNormalCam1.Name = "tbAnalogGainNormalCam1";
            tbAnalogGainNormalCam1.ReadOnly = true;
            tbAnalogGainNormalCam1.Size = new System.Drawing.Size(82, 20);
            tbAnalogGainNormalCam1.TabIndex = 81;
            tbAnalogGainNormalCam1.TabStop = false;
            tbAnalogGainNormalCam1.Text = "-";
            tbAnalogGainNormalCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label6
            //
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(6, 224);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(68, 13);
            label6.TabIndex = 51;
            label6.Text = "Analog Gain:";
            //
            // tbOffsetCam1RefBr
            //
            tbOffsetCam1RefBr.Location = new System.Drawing.Point(195, 193);
            tbOffsetCam1RefBr.Name = "tbOffsetCam1RefBr";
            tbOffsetCam1RefBr.Size = new System.Drawing.Size(82, 20);
            tbOffsetCam1RefBr.TabIndex = 74;
            tbOffsetCam1RefBr.Text = "-";
            tbOffsetCam1RefBr.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label58
            //
            label58.AutoSize = true;
            label58.Location = new System.Drawing.Point(9, 198);
            label58.Name = "label58";
            label58.Size = new System.Drawing.Size(38, 13);
            label58.TabIndex = 48;
            label58.Text = "Offset:";
            //
            // tbOffsetCam1Normal
            //
            tbOffsetCam1Normal.Location = new System.Drawing.Point(100, 193);
            tbOffsetCam1Normal.Name = "tbOffsetCam1Normal";
            tbOffsetCam1Normal.Size = new System.Drawing.Size(82, 20);
            tbOffsetCam1Normal.TabIndex = 73;
            tbOffsetCam1Normal.Text = "-";
            tbOffsetCam1Normal.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label53
            //
            label53.AutoSize = true;
            label53.BackColor = System.Drawing.Color.Transparent;
            label53.BorderStyle = BorderStyle.FixedSingle;
            label53.Location = new System.Drawing.Point(100, 175);
            label53.Name = "label53";
            label53.Size = new System.Drawing.Size(42, 15);
            label53.TabIndex = 42;
            label53.Text = "Normal";
            //
            // label54
            //
            label54.AutoSize = true;
            label54.BackColor = System.Drawing.Color.Transparent;
            label54.BorderStyle = BorderStyle.FixedSingle;
            label54.Location = new System.Drawing.Point(195, 175);
            label54.Name = "label54";
            label54.Size = new System.Drawing.Size(61, 15);
            label54.TabIndex = 44;
            label54.Text = "Refl. Bright";
            //
            // tbStripeOffsetCam1
            //
            tbStripeOffsetCam1.Location = new System.Drawing.Point(100, 298);
            tbStripeOffsetCam1.Name = "tbStripeOffsetCam1";
            tbStripeOffsetCam1.Size = new System.Drawing.Size(82, 20);
            tbStripeOffsetCam1.TabIndex = 77;
            tbStripeOffsetCam1.Text = "-";
            tbStripeOffsetCam1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // label59
            //
            label59.AutoSize = true;
            label59.Location = new System.Drawing.Point(6, 301);
            label59.Name = "label59";
            label59.Size = new System.Drawing.Size(68, 13);
            label59.TabIndex = 46;
            label59.Text = "Stripe Offset:";
            //
            // groupChecklistTubeScanCalibration
            //
            groupChecklistTubeScanCalibration.BackColor = System.Drawing.Color.WhiteSmoke;
            groupChecklistTubeScanCalibration.Controls.Add(panel5);
            groupChecklistTubeScanCalibration.Controls.Add(cbInspectionTested);
            groupChecklistTubeScanCalibration.Controls.Add(btnReloadFFC);
            groupChecklistTubeScanCalibration.Controls.Add(cbFFCCreated);
            groupChecklistTubeScanCalibration.Controls.Add(cbIO_Test_Ok);
            groupChecklistTubeScanCalibration.Controls.Add(cbTabPlacementAdjusted);
            groupChecklistTubeScanCalibration.Controls.Add(cbOffsetAdjusted);
            groupChecklistTubeScanCalibration.Controls.Add(cbReverseModeTested);
            groupChecklistTubeScanCalibration.Controls.Add(cbPaddingDetermined);
            groupChecklistTubeScanCalibration.Controls.Add(cbGlobalOffsetAdjusted);
            groupChecklistTubeScanCalibration.Controls.Add(cbSharpnessAdjusted);
            groupChecklistTubeScanCalibration.Controls.Add(cbGainAdjusted);
            groupChecklistTubeScanCalibration.Controls.Add(cbENCOffsetAdjusted);
            groupChecklistTubeScanCalibration.Controls.Add(cbAOIAdjusted);
            groupChecklistTubeScanCalibration.Location = new System.Drawing.Point(909, 44);
            groupChecklistTubeScanCalibration.Name = "groupChecklistTubeScanCalibration";
            groupChecklistTubeScanCalibration.Size = new System.Drawing.Size(290, 375);
            groupChecklistTubeScanCalibration.TabIndex = 24;
            groupChecklistTubeScanCalibration.TabStop = false;
            groupChecklistTubeScanCalibration.Text = "Checklist";
            //
            // panel5
            //
            panel5.BackColor = System.Drawing.Color.LightGray;
            panel5.BorderStyle = BorderStyle.FixedSingle;
            panel5.Controls.Add(TB_SharpnessControlledBy);
            panel5.Controls.Add(label80);
            panel5.Location = new System.Drawing.Point(6, 320);
            panel5.Name = "panel5";
            panel5.Size = new System.Drawing.Size(278, 46);
            panel5.TabIndex = 134;
        }
    }
}
