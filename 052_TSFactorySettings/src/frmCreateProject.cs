/*
 * Builds a modal dialog whose labelled inputs are created from caption lists and kept in a
 * dictionary keyed by caption. Each public property reads or writes its control through that
 * caption. A caller sets the properties and the three public string lists, then calls FillData to
 * copy the lists into the list boxes and fill empty camera fields. It then shows the dialog and
 * reads the properties back after OK. Text getters trim their value, while setters store it as
 * given.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TS_Factory_Settings
{
    /// <summary>
    /// Dialog of "Create Project": shows what was read from the order PDF and the article lists
    /// (type, lights, relays, attachments, licences) for checking and editing before the project
    /// is created.
    /// </summary>
    internal class frmCreateProject : Form
    {
        /// <summary>
        /// Maps each caption to its input control. Every property caption must match a caption
        /// added in the constructor exactly, or the lookup throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, Control> m_Fields = new Dictionary<string, Control>();
        private readonly TableLayoutPanel m_Table = new TableLayoutPanel();
        private readonly ListBox lbLicenses = new ListBox();
        private readonly ListBox lbElectronicAttachments = new ListBox();
        private readonly ListBox lbMechanicalAttachments = new ListBox();

        /// <summary>
        /// Source data for the list boxes; changes reach the screen only when FillData is called.
        /// </summary>
        public List<string> l_Licenses = new List<string>();
        public List<string> l_Electronic_Attachments = new List<string>();
        public List<string> l_Mechanical_Attachments = new List<string>();

        public string SerialNumber { get => FieldText("Serial number"); set => SetFieldText("Serial number", value); }
        public string Project { get => FieldText("Project"); set => SetFieldText("Project", value); }
        public string Customer { get => FieldText("Customer"); set => SetFieldText("Customer", value); }
        public string Country { get => FieldText("Country"); set => SetFieldText("Country", value); }
        public string ASO { get => FieldText("ASO"); set => SetFieldText("ASO", value); }
        public string APO { get => FieldText("APO"); set => SetFieldText("APO", value); }
        public string FilePDF { get => FieldText("Order PDF"); set => SetFieldText("Order PDF", value); }
        public string TSType { get => FieldText("TS Type"); set => SetFieldText("TS Type", value); }
        public string Resolution { get => FieldText("Resolution"); set => SetFieldText("Resolution", value); }
        public string TubeScanWidth { get => FieldText("TubeScan width (mm)"); set => SetFieldText("TubeScan width (mm)", value); }
        public string EncoderResolution { get => FieldText("Encoder resolution"); set => SetFieldText("Encoder resolution", value); }
        public string ControllerVersion { get => FieldText("Controller version"); set => SetFieldText("Controller version", value); }
        public string RelaisCount { get => FieldText("Relais count"); set => SetFieldText("Relais count", value); }
        public string MasterCamera { get => FieldText("Master camera"); set => SetFieldText("Master camera", value); }
        /// <summary>
        /// Camera serial numbers, one per line.
        /// </summary>
        public string CameraList { get => FieldText("Cameras"); set => SetFieldText("Cameras", value); }
        /// <summary>
        /// Check boxes are cast from the dictionary entry, so pointing one of these properties at a
        /// text-field caption would throw InvalidCastException.
        /// </summary>
        public bool HasMirror { get => Check("Mirror"); set => SetCheck("Mirror", value); }
        public bool HasBackLight1 { get => Check("Back light"); set => SetCheck("Back light", value); }
        public bool HasContourLight { get => Check("Contour light"); set => SetCheck("Contour light", value); }
        public bool HasUVLight { get => Check("UV light"); set => SetCheck("UV light", value); }
        public bool ISO_Ground { get => Check("ISO ground"); set => SetCheck("ISO ground", value); }
        public bool ISO_V24 { get => Check("ISO V24"); set => SetCheck("ISO V24", value); }

        public frmCreateProject()
        {
            Name = "frmCreateProject";
            Text = "Create Project";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(620, 640);

            // With two columns and controls added label-then-input, each AddField call fills one
            // row: a fixed 120-pixel caption column and the remaining 180 pixels of the 300-pixel
            // table for the input.
            m_Table.ColumnCount = 2;
            m_Table.Location = new Point(12, 12);
            m_Table.Size = new Size(300, 580);
            m_Table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120F));
            m_Table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            foreach (string field in new[] { "Serial number", "Project", "Customer", "Country", "ASO", "APO", "Order PDF", "TS Type", "Resolution", "TubeScan width (mm)", "Encoder resolution", "Controller version", "Relais count", "Master camera" })
            {
                AddField(field, new TextBox { Width = 170 });
            }
            AddField("Cameras", new TextBox { Width = 170, Height = 60, Multiline = true, ScrollBars = ScrollBars.Vertical });
            foreach (string field in new[] { "Mirror", "Back light", "Contour light", "UV light", "ISO ground", "ISO V24" })
            {
                AddField(field, new CheckBox { AutoSize = true });
            }
            Controls.Add(m_Table);

            // Tops of 12, 210 and 408 are 198 apart: the 18-pixel caption offset plus the
            // 170-pixel list plus a 10-pixel gap. The last list ends at 596, above the buttons at
            // 605.
            AddList("Licenses", lbLicenses, 12);
            AddList("Electronic attachments", lbElectronicAttachments, 210);
            AddList("Mechanical attachments", lbMechanicalAttachments, 408);

            // Setting DialogResult on the buttons makes them close a modally shown dialog and
            // return OK or Cancel from ShowDialog. AcceptButton and CancelButton map Enter and
            // Escape to them.
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(452, 605), Size = new Size(75, 23) };
            var btnOk = new Button { Text = "Ok", DialogResult = DialogResult.OK, Location = new Point(533, 605), Size = new Size(75, 23) };
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Shows the licence and attachment lists and offers the known TubeScan types and
        /// resolutions.
        /// </summary>
        public void FillData()
        {
            // Each list box is cleared before its items are added, so calling FillData again
            // replaces the entries instead of doubling them.
            lbLicenses.Items.Clear();
            lbLicenses.Items.AddRange(l_Licenses.ToArray());
            lbElectronicAttachments.Items.Clear();
            lbElectronicAttachments.Items.AddRange(l_Electronic_Attachments.ToArray());
            lbMechanicalAttachments.Items.Clear();
            lbMechanicalAttachments.Items.AddRange(l_Mechanical_Attachments.ToArray());
            // Because the getter trims, a field holding only spaces or line breaks counts as empty
            // and is replaced by the serial numbers of the connected cameras, one per line. Text
            // already there is left as it is.
            if (string.IsNullOrWhiteSpace(CameraList))
            {
                CameraList = string.Join(Environment.NewLine, TS_Cameras.GetSN_AllMatrixVisionCamerasConnected());
            }
            // An empty or whitespace-only master camera field defaults to "0".
            if (string.IsNullOrWhiteSpace(MasterCamera))
            {
                MasterCamera = "0";
            }
        }

        private void AddField(string caption, Control input)
        {
            // Dictionary.Add throws ArgumentException on a repeated caption, so captions must stay
            // unique across all fields.
            m_Table.Controls.Add(new Label { Text = caption + ":", AutoSize = true, Anchor = AnchorStyles.Left });
            m_Table.Controls.Add(input);
            m_Fields.Add(caption, input);
        }

        private void AddList(string caption, ListBox list, int top)
        {
            Controls.Add(new Label { Text = caption + ":", AutoSize = true, Location = new Point(330, top) });
            list.Location = new Point(330, top + 18);
            list.Size = new Size(278, 170);
            Controls.Add(list);
        }

        /// <summary>
        /// Only the getter trims, so text set through a property is shown unchanged but read back
        /// without leading or trailing spaces; for example, " A12 " reads as "A12".
        /// </summary>
        private string FieldText(string field) => m_Fields[field].Text.Trim();
        private void SetFieldText(string field, string value) => m_Fields[field].Text = value;
        private bool Check(string field) => ((CheckBox)m_Fields[field]).Checked;
        private void SetCheck(string field, bool value) => ((CheckBox)m_Fields[field]).Checked = value;
    }
}
