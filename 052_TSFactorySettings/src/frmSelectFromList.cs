/*
 * A fixed-size dialog with a checkable list and Ok and Cancel buttons. The caller hands over the
 * entries to start ticked with SelectItemsFromList, then calls FillListBox. The ticks are decided
 * only while the items are added, so a preselection set after filling changes nothing on screen.
 * After the dialog closes, GetSelectedItems reads the ticked entries back as strings.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TS_Factory_Settings
{
    /// <summary>
    /// Lets the user tick entries of a list; entries passed to SelectItemsFromList start ticked.
    /// </summary>
    internal class frmSelectFromList : Form
    {
        private readonly CheckedListBox clbItems = new CheckedListBox();
        private List<string> m_Preselected = new List<string>();

        public frmSelectFromList()
        {
            Name = "frmSelectFromList";
            Text = "Select";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(300, 250);
            clbItems.Location = new Point(8, 8);
            clbItems.Size = new Size(284, 200);
            // One click toggles a tick, instead of the first click only selecting the row.
            clbItems.CheckOnClick = true;
            var btnOk = new Button { Text = "Ok", DialogResult = DialogResult.OK, Location = new Point(217, 218), Size = new Size(75, 23) };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(136, 218), Size = new Size(75, 23) };
            Controls.Add(clbItems);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            // Enter closes the dialog with OK and Escape closes it with Cancel, through the
            // buttons' DialogResult values.
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        public void SelectItemsFromList(List<string> preselected)
        {
            // This keeps a reference to the caller's list, which is read only when FillListBox
            // runs.
            m_Preselected = preselected;
        }

        public void FillListBox(List<string> items)
        {
            clbItems.Items.Clear();
            foreach (string item in items)
            {
                // Contains compares strings by value, so every list entry equal to a preselected
                // string starts ticked.
                clbItems.Items.Add(item, m_Preselected.Contains(item));
            }
        }

        public List<string> GetSelectedItems()
        {
            return clbItems.CheckedItems.Cast<object>().Select(i => i.ToString()).ToList();
        }
    }
}
