/*
 * Modal dialog that collects a serial number, project, customer, type and resolution; each
 * property trims the control's text when read. The constructor fills both combo boxes from the
 * TS_Strings lists. The "<" button opens a frmTubeScanType picker at the button's position,
 * preloaded with the current type, and writes its pick back only on OK. The Ok and Cancel buttons
 * carry DialogResult values, so clicking either closes the dialog with that result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TubeContracts;

namespace TS_Factory_Settings
{
    internal class frmAskSerial : Form
    {
        private IContainer components;
        private Label label3;
        private TextBox tbSerialNumber;
        private Button button1;
        private Button button2;
        private TextBox tbProject;
        private Label label1;
        private TextBox tbCustomer;
        private Label label2;
        private Button btnSelectTSType;
        private ComboBox cbTS_Type;
        private ComboBox cbResolution;
        private Label label4;
        private Label label5;

        public string SerialNumber
        {
            get => tbSerialNumber.Text.Trim();
            set => tbSerialNumber.Text = value;
        }
        public string Customer
        {
            get => tbCustomer.Text.Trim();
            set => tbCustomer.Text = value;
        }
        public string Project
        {
            get => tbProject.Text.Trim();
            set => tbProject.Text = value;
        }
        public string TSType
        {
            get => cbTS_Type.Text.Trim();
            set => cbTS_Type.Text = value;
        }
        public string Resolution
        {
            get => cbResolution.Text.Trim();
            set => cbResolution.Text = value;
        }

        public frmAskSerial()
        {
            InitializeComponent();
            //
            //  fill appropriate lists in combo boxes
            //
            cbTS_Type.Items.Clear();
            // Items are only suggestions; the combo box still accepts typed text, which TSType
            // returns as is.
            foreach (var ts in TS_Strings.TubeScanTypes)
            {
                cbTS_Type.Items.Add(ts);
            }

            cbResolution.Items.Clear();
            foreach (var ts in TS_Strings.CamResolution)
            {
                cbResolution.Items.Add(ts);
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            var f = new frmTubeScanType();
            // The button's location is relative to this form's client area, so it is converted to
            // screen coordinates for the manually placed picker.
            f.Location = PointToScreen(btnSelectTSType.Location);
            f.StartPosition = FormStartPosition.Manual;
            f.LoadData(cbTS_Type.Text);
            if (f.ShowDialog() == DialogResult.OK)
            {
                cbTS_Type.Text = f.GetResult();
                f.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base call releases the form's own handle and controls after the container is
            // disposed.
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label3 = new Label();
            this.tbSerialNumber = new TextBox();
            this.button1 = new Button();
            this.button2 = new Button();
            this.tbProject = new TextBox();
            this.label1 = new Label();
            this.tbCustomer = new TextBox();
            this.label2 = new Label();
            this.btnSelectTSType = new Button();
            this.cbTS_Type = new ComboBox();
            this.cbResolution = new ComboBox();
            this.label4 = new Label();
            this.label5 = new Label();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 18);
            this.label3.Name = "label3";
            this.label3.Size = new Size(68, 13);
            this.label3.TabIndex = 30;
            this.label3.Text = "Serialnumber";
            // 
            // tbSerialNumber
            // 
            this.tbSerialNumber.Location = new Point(12, 34);
            this.tbSerialNumber.Name = "tbSerialNumber";
            this.tbSerialNumber.Size = new Size(188, 20);
            this.tbSerialNumber.TabIndex = 31;
            // 
            // button1
            // 
            this.button1.DialogResult = DialogResult.Cancel;
            this.button1.Location = new Point(207, 190);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 32;
            this.button1.Text = "Cancel";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.DialogResult = DialogResult.OK;
            this.button2.Location = new Point(289, 190);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 23);
            this.button2.TabIndex = 33;
            this.button2.Text = "Ok";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // tbProject
            // 
            this.tbProject.Location = new Point(12, 84);
            this.tbProject.Name = "tbProject";
            this.tbProject.Size = new Size(188, 20);
            this.tbProject.TabIndex = 35;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 68);
            this.label1.Name = "label1";
            this.label1.Size = new Size(40, 13);
            this.label1.TabIndex = 34;
            this.label1.Text = "Project";
            // 
            // tbCustomer
            // 
            this.tbCustomer.Location = new Point(12, 143);
            this.tbCustomer.Name = "tbCustomer";
            this.tbCustomer.Size = new Size(188, 20);
            this.tbCustomer.TabIndex = 37;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 127);
            this.label2.Name = "label2";
            this.label2.Size = new Size(51, 13);
            this.label2.TabIndex = 36;
            this.label2.Text = "Customer";
            // 
            // btnSelectTSType
            // 
            this.btnSelectTSType.Location = new Point(338, 36);
            this.btnSelectTSType.Name = "btnSelectTSType";
            this.btnSelectTSType.Size = new Size(26, 21);
            this.btnSelectTSType.TabIndex = 38;
            this.btnSelectTSType.Text = "<";
            this.btnSelectTSType.UseVisualStyleBackColor = true;
            this.btnSelectTSType.Click += new EventHandler(this.button3_Click);
            // 
            // cbTS_Type
            // 
            this.cbTS_Type.FormattingEnabled = true;
            this.cbTS_Type.ItemHeight = 13;
            this.cbTS_Type.Location = new Point(237, 36);
            this.cbTS_Type.Name = "cbTS_Type";
            this.cbTS_Type.Size = new Size(95, 21);
            this.cbTS_Type.TabIndex = 39;
            this.cbTS_Type.TabStop = false;
            // 
            // cbResolution
            // 
            this.cbResolution.FlatStyle = FlatStyle.System;
            this.cbResolution.FormattingEnabled = true;
            this.cbResolution.Location = new Point(237, 83);
            this.cbResolution.Name = "cbResolution";
            this.cbResolution.Size = new Size(127, 21);
            this.cbResolution.TabIndex = 40;
            this.cbResolution.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(234, 20);
            this.label4.Name = "label4";
            this.label4.Size = new Size(48, 13);
            this.label4.TabIndex = 41;
            this.label4.Text = "TS Type";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(234, 67);
            this.label5.Name = "label5";
            this.label5.Size = new Size(57, 13);
            this.label5.TabIndex = 42;
            this.label5.Text = "Resolution";
            // 
            // frmAskSerial
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(382, 226);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cbResolution);
            this.Controls.Add(this.cbTS_Type);
            this.Controls.Add(this.btnSelectTSType);
            this.Controls.Add(this.tbCustomer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbProject);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.tbSerialNumber);
            this.Controls.Add(this.label3);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAskSerial";
            this.Padding = new Padding(9);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Project";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
