/*
 * A dialog that lists every TubeScan type code with its text and returns the chosen code. The
 * caller first calls LoadData with the current code to fill the list and preselect it, then shows
 * the form modally, and on OK reads the code back with GetResult.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TS_Factory_Settings
{
    /// <summary>
    /// Picker for the TubeScan type: the short codes of TS_Strings.TubeScanTypes with their texts.
    /// </summary>
    internal class frmTubeScanType : Form
    {
        private readonly ListBox lbTypes = new ListBox();

        public frmTubeScanType()
        {
            Name = "frmTubeScanType";
            Text = "TubeScan Type";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(320, 230);
            lbTypes.Location = new Point(8, 8);
            lbTypes.Size = new Size(304, 186);
            // A double-click on an item closes the dialog with OK, like the Ok button; with
            // nothing selected it does nothing.
            lbTypes.DoubleClick += (s, e) => { if (lbTypes.SelectedIndex >= 0) DialogResult = DialogResult.OK; };
            var btnOk = new Button { Text = "Ok", DialogResult = DialogResult.OK, Location = new Point(237, 200), Size = new Size(75, 23) };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(156, 200), Size = new Size(75, 23) };
            Controls.Add(lbTypes);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Lists the types and selects the current one.
        /// </summary>
        public void LoadData(string current)
        {
            lbTypes.Items.Clear();
            for (int i = 0; i < TS_Strings.TubeScanTypes.Length; i++)
            {
                // A code without a matching text entry gets an empty text; "&#x22;" entities
                // become double quotes.
                string text = i < TS_Strings.TubeScanType.Length ? TS_Strings.TubeScanType[i].Replace("&#x22;", "\"") : "";
                lbTypes.Items.Add(TS_Strings.TubeScanTypes[i] + " - " + text);
                // When several codes equal current, the last one stays selected; when none does,
                // nothing is selected.
                if (TS_Strings.TubeScanTypes[i] == current)
                    lbTypes.SelectedIndex = i;
            }
        }

        /// <summary>
        /// The short code of the selected type, "" when none is selected.
        /// </summary>
        public string GetResult()
        {
            // The list index maps straight into TubeScanTypes because LoadData adds one item per
            // code in array order.
            return lbTypes.SelectedIndex >= 0 ? TS_Strings.TubeScanTypes[lbTypes.SelectedIndex] : "";
        }
    }
}
