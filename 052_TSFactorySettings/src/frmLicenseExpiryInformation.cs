/*
 * Builds the expiry-date dialog's controls: a checkbox whose handler enables the date picker,
 * which starts disabled in short format, and OK/Cancel buttons. The buttons' DialogResult values
 * end the dialog when it is shown modally.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TS_Factory_Settings
{
    partial class frmLicenseExpiryInformation
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here, and only when called with disposing
            // true; the base Form handles its child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupExpiryDate = new GroupBox();
            this.dtpExpiryDate = new DateTimePicker();
            this.button2 = new Button();
            this.button1 = new Button();
            this.checkBox1 = new CheckBox();
            this.groupExpiryDate.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupExpiryDate
            // 
            this.groupExpiryDate.Location = new Point(12, 35);
            this.groupExpiryDate.Name = "groupExpiryDate";
            this.groupExpiryDate.Size = new Size(132, 46);
            this.groupExpiryDate.TabIndex = 58;
            this.groupExpiryDate.TabStop = false;
            this.groupExpiryDate.Text = "Expiry date:";
            this.groupExpiryDate.Controls.Add(this.dtpExpiryDate);
            // 
            // dtpExpiryDate
            // 
            this.dtpExpiryDate.Enabled = false;
            this.dtpExpiryDate.Format = DateTimePickerFormat.Short;
            this.dtpExpiryDate.Location = new Point(6, 19);
            this.dtpExpiryDate.Name = "dtpExpiryDate";
            this.dtpExpiryDate.Size = new Size(120, 20);
            this.dtpExpiryDate.TabIndex = 69;
            this.dtpExpiryDate.TabStop = false;
            // 
            // button2
            // 
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Location = new Point(77, 87);
            this.button2.Name = "button2";
            this.button2.Size = new Size(67, 23);
            this.button2.TabIndex = 57;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click_1);
            // 
            // button1
            // 
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Location = new Point(12, 87);
            this.button1.Name = "button1";
            this.button1.Size = new Size(59, 23);
            this.button1.TabIndex = 56;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(12, 12);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(99, 17);
            this.checkBox1.TabIndex = 59;
            this.checkBox1.Text = "Has expiry date";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new EventHandler(this.checkBox1_CheckedChanged_1);
            //
            // frmLicenseExpiryInformation
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(154, 119);
            this.ControlBox = false;
            this.Controls.Add(this.groupExpiryDate);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.checkBox1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLicenseExpiryInformation";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "License expiry date";
            this.groupExpiryDate.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private GroupBox groupExpiryDate;
        private DateTimePicker dtpExpiryDate;
        private Button button2;
        private Button button1;
        private CheckBox checkBox1;
    }
}
