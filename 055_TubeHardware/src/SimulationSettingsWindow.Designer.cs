namespace TubeHardware
{
    partial class SimulationSettingsWindow
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.textSimulationFile = new System.Windows.Forms.TextBox();
            this.buttonLoad = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.labelResolution = new System.Windows.Forms.Label();
            this.cbxFlash = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbRewindReverse = new System.Windows.Forms.RadioButton();
            this.rbPharmaRewindControl = new System.Windows.Forms.RadioButton();
            this.cbInspectionActive = new System.Windows.Forms.CheckBox();
            this.cbFinalStop = new System.Windows.Forms.CheckBox();
            this.cbSlowDown = new System.Windows.Forms.CheckBox();
            this.cbDefectIO = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.udRewindDistance = new System.Windows.Forms.NumericUpDown();
            this.rbIgnore = new System.Windows.Forms.RadioButton();
            this.rbPharma = new System.Windows.Forms.RadioButton();
            this.rbRewinder = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.udBreakTime = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.udBreakSpeed = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.udSpeed = new System.Windows.Forms.NumericUpDown();
            this.btnStartStop = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.cbxReverse = new System.Windows.Forms.CheckBox();
            this.cbSignal4 = new System.Windows.Forms.CheckBox();
            this.cbSignal5 = new System.Windows.Forms.CheckBox();
            this.cbSignal6 = new System.Windows.Forms.CheckBox();
            this.cbSignal7 = new System.Windows.Forms.CheckBox();
            this.cbSignal8 = new System.Windows.Forms.CheckBox();
            this.cbSignal9 = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udRewindDistance)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udBreakTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udBreakSpeed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udSpeed)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(23, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "File";
            // 
            // textSimulationFile
            // 
            this.textSimulationFile.Location = new System.Drawing.Point(12, 25);
            this.textSimulationFile.Name = "textSimulationFile";
            this.textSimulationFile.Size = new System.Drawing.Size(344, 20);
            this.textSimulationFile.TabIndex = 3;
            this.textSimulationFile.TextChanged += new System.EventHandler(this.textSimulationFile_TextChanged);
            // 
            // buttonLoad
            // 
            this.buttonLoad.Location = new System.Drawing.Point(370, 23);
            this.buttonLoad.Name = "buttonLoad";
            this.buttonLoad.Size = new System.Drawing.Size(75, 22);
            this.buttonLoad.TabIndex = 4;
            this.buttonLoad.Text = "Open";
            this.buttonLoad.UseVisualStyleBackColor = true;
            this.buttonLoad.Click += new System.EventHandler(this.buttonLoad_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(231, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(57, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Resolution";
            // 
            // labelResolution
            // 
            this.labelResolution.AutoSize = true;
            this.labelResolution.Location = new System.Drawing.Point(304, 9);
            this.labelResolution.Name = "labelResolution";
            this.labelResolution.Size = new System.Drawing.Size(52, 13);
            this.labelResolution.TabIndex = 6;
            this.labelResolution.Text = "resolution";
            this.labelResolution.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cbxFlash
            // 
            this.cbxFlash.AutoSize = true;
            this.cbxFlash.Checked = true;
            this.cbxFlash.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbxFlash.Location = new System.Drawing.Point(12, 23);
            this.cbxFlash.Name = "cbxFlash";
            this.cbxFlash.Size = new System.Drawing.Size(51, 17);
            this.cbxFlash.TabIndex = 7;
            this.cbxFlash.Text = "Flash";
            this.cbxFlash.UseVisualStyleBackColor = true;
            this.cbxFlash.CheckedChanged += new System.EventHandler(this.cbxFlash_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbSignal9);
            this.groupBox1.Controls.Add(this.cbSignal8);
            this.groupBox1.Controls.Add(this.cbSignal7);
            this.groupBox1.Controls.Add(this.cbSignal6);
            this.groupBox1.Controls.Add(this.cbSignal5);
            this.groupBox1.Controls.Add(this.cbSignal4);
            this.groupBox1.Controls.Add(this.rbRewindReverse);
            this.groupBox1.Controls.Add(this.rbPharmaRewindControl);
            this.groupBox1.Controls.Add(this.cbInspectionActive);
            this.groupBox1.Controls.Add(this.cbFinalStop);
            this.groupBox1.Controls.Add(this.cbSlowDown);
            this.groupBox1.Controls.Add(this.cbDefectIO);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.udRewindDistance);
            this.groupBox1.Controls.Add(this.rbIgnore);
            this.groupBox1.Controls.Add(this.rbPharma);
            this.groupBox1.Controls.Add(this.rbRewinder);
            this.groupBox1.Location = new System.Drawing.Point(14, 66);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(342, 168);
            this.groupBox1.TabIndex = 10;
            this.groupBox1.TabStop = false;
            // 
            // rbRewindReverse
            // 
            this.rbRewindReverse.AutoSize = true;
            this.rbRewindReverse.Location = new System.Drawing.Point(19, 143);
            this.rbRewindReverse.Margin = new System.Windows.Forms.Padding(2);
            this.rbRewindReverse.Name = "rbRewindReverse";
            this.rbRewindReverse.Size = new System.Drawing.Size(101, 17);
            this.rbRewindReverse.TabIndex = 25;
            this.rbRewindReverse.Text = "RewindReverse";
            this.rbRewindReverse.UseVisualStyleBackColor = true;
            this.rbRewindReverse.CheckedChanged += new System.EventHandler(this.rbRewindReverse_CheckedChanged);
            // 
            // rbPharmaRewindControl
            // 
            this.rbPharmaRewindControl.AutoSize = true;
            this.rbPharmaRewindControl.Location = new System.Drawing.Point(19, 122);
            this.rbPharmaRewindControl.Name = "rbPharmaRewindControl";
            this.rbPharmaRewindControl.Size = new System.Drawing.Size(145, 17);
            this.rbPharmaRewindControl.TabIndex = 24;
            this.rbPharmaRewindControl.Text = "Pharma Rewinder Control";
            this.rbPharmaRewindControl.UseVisualStyleBackColor = true;
            this.rbPharmaRewindControl.CheckedChanged += new System.EventHandler(this.rbPharmaRewindControl_CheckedChanged);
            // 
            // cbInspectionActive
            // 
            this.cbInspectionActive.AutoSize = true;
            this.cbInspectionActive.Enabled = false;
            this.cbInspectionActive.Location = new System.Drawing.Point(224, 56);
            this.cbInspectionActive.Name = "cbInspectionActive";
            this.cbInspectionActive.Size = new System.Drawing.Size(105, 17);
            this.cbInspectionActive.TabIndex = 23;
            this.cbInspectionActive.Text = "InspectionActive";
            this.cbInspectionActive.UseVisualStyleBackColor = true;
            // 
            // cbFinalStop
            // 
            this.cbFinalStop.AutoSize = true;
            this.cbFinalStop.Enabled = false;
            this.cbFinalStop.Location = new System.Drawing.Point(224, 41);
            this.cbFinalStop.Name = "cbFinalStop";
            this.cbFinalStop.Size = new System.Drawing.Size(70, 17);
            this.cbFinalStop.TabIndex = 20;
            this.cbFinalStop.Text = "FinalStop";
            this.cbFinalStop.UseVisualStyleBackColor = true;
            // 
            // cbSlowDown
            // 
            this.cbSlowDown.AutoSize = true;
            this.cbSlowDown.Enabled = false;
            this.cbSlowDown.Location = new System.Drawing.Point(224, 26);
            this.cbSlowDown.Name = "cbSlowDown";
            this.cbSlowDown.Size = new System.Drawing.Size(77, 17);
            this.cbSlowDown.TabIndex = 19;
            this.cbSlowDown.Text = "SlowDown";
            this.cbSlowDown.UseVisualStyleBackColor = true;
            // 
            // cbDefectIO
            // 
            this.cbDefectIO.AutoSize = true;
            this.cbDefectIO.Enabled = false;
            this.cbDefectIO.Location = new System.Drawing.Point(224, 11);
            this.cbDefectIO.Name = "cbDefectIO";
            this.cbDefectIO.Size = new System.Drawing.Size(88, 17);
            this.cbDefectIO.TabIndex = 18;
            this.cbDefectIO.Text = "DefectFound";
            this.cbDefectIO.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(35, 84);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(103, 13);
            this.label1.TabIndex = 17;
            this.label1.Text = "Rewind distance (m)";
            // 
            // udRewindDistance
            // 
            this.udRewindDistance.Location = new System.Drawing.Point(38, 102);
            this.udRewindDistance.Maximum = new decimal(new int[] { 50, 0, 0, 0 });
            this.udRewindDistance.Name = "udRewindDistance";
            this.udRewindDistance.Size = new System.Drawing.Size(60, 20);
            this.udRewindDistance.TabIndex = 17;
            this.udRewindDistance.Value = new decimal(new int[] { 5, 0, 0, 0 });
            this.udRewindDistance.ValueChanged += new System.EventHandler(this.udRewindDistance_ValueChanged);
            // 
            // rbIgnore
            // 
            this.rbIgnore.AutoSize = true;
            this.rbIgnore.Checked = true;
            this.rbIgnore.Location = new System.Drawing.Point(19, 18);
            this.rbIgnore.Name = "rbIgnore";
            this.rbIgnore.Size = new System.Drawing.Size(55, 17);
            this.rbIgnore.TabIndex = 10;
            this.rbIgnore.TabStop = true;
            this.rbIgnore.Text = "Ignore";
            this.rbIgnore.UseVisualStyleBackColor = true;
            this.rbIgnore.CheckedChanged += new System.EventHandler(this.rbIgnore_CheckedChanged);
            // 
            // rbPharma
            // 
            this.rbPharma.AutoSize = true;
            this.rbPharma.Location = new System.Drawing.Point(19, 64);
            this.rbPharma.Name = "rbPharma";
            this.rbPharma.Size = new System.Drawing.Size(129, 17);
            this.rbPharma.TabIndex = 1;
            this.rbPharma.Text = "Pharma Defect Found";
            this.rbPharma.UseVisualStyleBackColor = true;
            this.rbPharma.CheckedChanged += new System.EventHandler(this.rbPharma_CheckedChanged);
            // 
            // rbRewinder
            // 
            this.rbRewinder.AutoSize = true;
            this.rbRewinder.Location = new System.Drawing.Point(19, 41);
            this.rbRewinder.Name = "rbRewinder";
            this.rbRewinder.Size = new System.Drawing.Size(70, 17);
            this.rbRewinder.TabIndex = 0;
            this.rbRewinder.Text = "Rewinder";
            this.rbRewinder.UseVisualStyleBackColor = true;
            this.rbRewinder.CheckedChanged += new System.EventHandler(this.rbRewinder_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.udBreakTime);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.udBreakSpeed);
            this.groupBox2.Location = new System.Drawing.Point(14, 240);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(158, 75);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "De-/Acceleration";
            // 
            // udBreakTime
            // 
            this.udBreakTime.Location = new System.Drawing.Point(88, 23);
            this.udBreakTime.Maximum = new decimal(new int[] { 30, 0, 0, 0 });
            this.udBreakTime.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.udBreakTime.Name = "udBreakTime";
            this.udBreakTime.Size = new System.Drawing.Size(60, 20);
            this.udBreakTime.TabIndex = 16;
            this.udBreakTime.Value = new decimal(new int[] { 3, 0, 0, 0 });
            this.udBreakTime.ValueChanged += new System.EventHandler(this.udBreakTime_ValueChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 46);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(76, 13);
            this.label6.TabIndex = 15;
            this.label6.Text = "Speed (m/min)";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 25);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(44, 13);
            this.label5.TabIndex = 14;
            this.label5.Text = "Time (s)";
            // 
            // udBreakSpeed
            // 
            this.udBreakSpeed.Increment = new decimal(new int[] { 10, 0, 0, 0 });
            this.udBreakSpeed.Location = new System.Drawing.Point(88, 44);
            this.udBreakSpeed.Maximum = new decimal(new int[] { 300, 0, 0, 0 });
            this.udBreakSpeed.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            this.udBreakSpeed.Name = "udBreakSpeed";
            this.udBreakSpeed.Size = new System.Drawing.Size(60, 20);
            this.udBreakSpeed.TabIndex = 2;
            this.udBreakSpeed.Value = new decimal(new int[] { 20, 0, 0, 0 });
            this.udBreakSpeed.ValueChanged += new System.EventHandler(this.udBreakSpeed_ValueChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 46);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(76, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Speed (m/min)";
            // 
            // udSpeed
            // 
            this.udSpeed.DecimalPlaces = 1;
            this.udSpeed.Increment = new decimal(new int[] { 5, 0, 0, 0 });
            this.udSpeed.Location = new System.Drawing.Point(88, 44);
            this.udSpeed.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            this.udSpeed.Minimum = new decimal(new int[] { 1, 0, 0, 65536 });
            this.udSpeed.Name = "udSpeed";
            this.udSpeed.Size = new System.Drawing.Size(64, 20);
            this.udSpeed.TabIndex = 13;
            this.udSpeed.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.udSpeed.ValueChanged += new System.EventHandler(this.udSpeed_ValueChanged);
            // 
            // btnStartStop
            // 
            this.btnStartStop.Location = new System.Drawing.Point(370, 293);
            this.btnStartStop.Name = "btnStartStop";
            this.btnStartStop.Size = new System.Drawing.Size(75, 22);
            this.btnStartStop.TabIndex = 14;
            this.btnStartStop.Text = "Stop";
            this.btnStartStop.UseVisualStyleBackColor = true;
            this.btnStartStop.Click += new System.EventHandler(this.btnStartStop_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.cbxReverse);
            this.groupBox3.Controls.Add(this.cbxFlash);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.udSpeed);
            this.groupBox3.Location = new System.Drawing.Point(195, 240);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(161, 75);
            this.groupBox3.TabIndex = 17;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Machine";
            // 
            // cbxReverse
            // 
            this.cbxReverse.AutoSize = true;
            this.cbxReverse.Location = new System.Drawing.Point(66, 24);
            this.cbxReverse.Margin = new System.Windows.Forms.Padding(2);
            this.cbxReverse.Name = "cbxReverse";
            this.cbxReverse.Size = new System.Drawing.Size(66, 17);
            this.cbxReverse.TabIndex = 14;
            this.cbxReverse.Text = "Reverse";
            this.cbxReverse.UseVisualStyleBackColor = true;
            this.cbxReverse.CheckedChanged += new System.EventHandler(this.cbxReverse_CheckedChanged);
            // 
            // cbSignal4
            // 
            this.cbSignal4.AutoSize = true;
            this.cbSignal4.Enabled = false;
            this.cbSignal4.Location = new System.Drawing.Point(224, 71);
            this.cbSignal4.Name = "cbSignal4";
            this.cbSignal4.Size = new System.Drawing.Size(64, 17);
            this.cbSignal4.TabIndex = 26;
            this.cbSignal4.Text = "Signal 4";
            this.cbSignal4.UseVisualStyleBackColor = true;
            // 
            // cbSignal5
            // 
            this.cbSignal5.AutoSize = true;
            this.cbSignal5.Enabled = false;
            this.cbSignal5.Location = new System.Drawing.Point(224, 86);
            this.cbSignal5.Name = "cbSignal5";
            this.cbSignal5.Size = new System.Drawing.Size(64, 17);
            this.cbSignal5.TabIndex = 27;
            this.cbSignal5.Text = "Signal 5";
            this.cbSignal5.UseVisualStyleBackColor = true;
            // 
            // cbSignal6
            // 
            this.cbSignal6.AutoSize = true;
            this.cbSignal6.Enabled = false;
            this.cbSignal6.Location = new System.Drawing.Point(224, 101);
            this.cbSignal6.Name = "cbSignal6";
            this.cbSignal6.Size = new System.Drawing.Size(64, 17);
            this.cbSignal6.TabIndex = 28;
            this.cbSignal6.Text = "Signal 6";
            this.cbSignal6.UseVisualStyleBackColor = true;
            // 
            // cbSignal7
            // 
            this.cbSignal7.AutoSize = true;
            this.cbSignal7.Enabled = false;
            this.cbSignal7.Location = new System.Drawing.Point(224, 116);
            this.cbSignal7.Name = "cbSignal7";
            this.cbSignal7.Size = new System.Drawing.Size(64, 17);
            this.cbSignal7.TabIndex = 29;
            this.cbSignal7.Text = "Signal 7";
            this.cbSignal7.UseVisualStyleBackColor = true;
            // 
            // cbSignal8
            // 
            this.cbSignal8.AutoSize = true;
            this.cbSignal8.Enabled = false;
            this.cbSignal8.Location = new System.Drawing.Point(224, 131);
            this.cbSignal8.Name = "cbSignal8";
            this.cbSignal8.Size = new System.Drawing.Size(64, 17);
            this.cbSignal8.TabIndex = 30;
            this.cbSignal8.Text = "Signal 8";
            this.cbSignal8.UseVisualStyleBackColor = true;
            // 
            // cbSignal9
            // 
            this.cbSignal9.AutoSize = true;
            this.cbSignal9.Enabled = false;
            this.cbSignal9.Location = new System.Drawing.Point(224, 146);
            this.cbSignal9.Name = "cbSignal9";
            this.cbSignal9.Size = new System.Drawing.Size(64, 17);
            this.cbSignal9.TabIndex = 31;
            this.cbSignal9.Text = "Signal 9";
            this.cbSignal9.UseVisualStyleBackColor = true;
            // 
            // SimulationSettingsWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(457, 330);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.btnStartStop);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.labelResolution);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.buttonLoad);
            this.Controls.Add(this.textSimulationFile);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "SimulationSettingsWindow";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Simulation Settings";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SimulationSettings_FormClosing);
            this.Load += new System.EventHandler(this.SimulationSettingsWindow_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udRewindDistance)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udBreakTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udBreakSpeed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udSpeed)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textSimulationFile;
        private System.Windows.Forms.Button buttonLoad;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelResolution;
        private System.Windows.Forms.CheckBox cbxFlash;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbPharma;
        private System.Windows.Forms.RadioButton rbRewinder;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rbIgnore;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown udSpeed;
        private System.Windows.Forms.NumericUpDown udBreakTime;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown udBreakSpeed;
        private System.Windows.Forms.Button btnStartStop;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown udRewindDistance;
        private System.Windows.Forms.CheckBox cbFinalStop;
        private System.Windows.Forms.CheckBox cbSlowDown;
        private System.Windows.Forms.CheckBox cbDefectIO;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox cbInspectionActive;
        private System.Windows.Forms.RadioButton rbPharmaRewindControl;
        private System.Windows.Forms.RadioButton rbRewindReverse;
        private System.Windows.Forms.CheckBox cbxReverse;
        private System.Windows.Forms.CheckBox cbSignal4;
        private System.Windows.Forms.CheckBox cbSignal9;
        private System.Windows.Forms.CheckBox cbSignal8;
        private System.Windows.Forms.CheckBox cbSignal7;
        private System.Windows.Forms.CheckBox cbSignal6;
        private System.Windows.Forms.CheckBox cbSignal5;
    }
}
