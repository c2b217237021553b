/*
 * Shows one tab per dictionary entry, each holding a stretched PictureBox for the image path in
 * the entry's value. The status bar reports whether the selected tab's image exists and whether a
 * PDF validation report file exists. GetData must be called before the form loads, because Load
 * builds the tabs from the stored dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TS_Factory_Settings
{
    public partial class frmShowImage : Form
    {
        private TS_Methods _Methods = new TS_Methods();
        public frmShowImage()
        {
            InitializeComponent();
        }
        Dictionary<string, string> DATA_ = new Dictionary<string, string>();
        public void GetData(Dictionary<string, string> DATA)
        {
            // The caller's dictionary is kept by reference, not copied.
            DATA_ = DATA;
        }
        bool PDFIsValidated()
        {
            try
            {
                // A default DateTime is DateTime.MinValue, so any existing report file counts as
                // validated; any exception returns false.
                FileInfo FI = new FileInfo(Path.Combine(AuxiliaryFunctions.IO.Directories.PathConfig,
                    AuxiliaryFunctions.IO.Files.PDFValidationReportFileName));
                DateTime t = new DateTime();
                if (FI.Exists)
                {
                    if (FI.LastWriteTime > t)
                        return true;
                }
            }
            catch { }
            return false;
        }
        private void frmShowImage_Load(object sender, EventArgs e)
        {
            int i = 0;
            foreach (var item in DATA_)
            {
                string name = item.Key;
                TabPage tp = new TabPage();
                // The tab's Name is the key, which lets the status text look up the path with
                // DATA_[SelectedTab.Name].
                tp.Name = name;
                tp.Text = name;
                this.tabControl1.TabPages.Add(tp);

                PictureBox pb = new PictureBox();
                pb.Dock = DockStyle.Fill;
                // i matches the new tab's index because the control starts with no pages.
                this.tabControl1.TabPages[i].Controls.Add(pb);
                if (item.Value != "" && File.Exists(item.Value))
                {
                    pb.ImageLocation = item.Value;
                    pb.SizeMode = PictureBoxSizeMode.StretchImage;
                    this.tabControl1.TabPages[i].Text += " [ok]";
                }
                else
                    this.tabControl1.TabPages[i].Text += " [not found]";
                i++;
            }
            // At least one entry is needed: with an empty dictionary SelectedTab is null and this
            // line throws.
            if (!this.tabControl1.SelectedTab.Text.Contains("ok"))
            {
                toolStripStatusLabel1.Text = "Image was not found!";
            }
            else
            {
                toolStripStatusLabel1.Text = "Image found: " + DATA_[this.tabControl1.SelectedTab.Name];
            }
            if (PDFIsValidated())
            {
                tbPDFValidation.Text = "PDF was validated";
                tbPDFValidation.ForeColor = Color.Green;
            }
            else
            {
                tbPDFValidation.Text = "PDF was not validated!";
                tbPDFValidation.ForeColor = Color.Red;
            }
        }
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this.tabControl1.SelectedTab.Text.Contains("ok"))
                toolStripStatusLabel1.Text = "Image was not found!";
            else
                toolStripStatusLabel1.Text = "Image found: " + DATA_[this.tabControl1.SelectedTab.Name];
        }
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            PictureBox PB = new PictureBox();
            foreach (Control control in this.tabControl1.SelectedTab.Controls)
            {
                if (control is PictureBox)
                    PB = (PictureBox)control;
            }
        }
    }
}
