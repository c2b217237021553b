/*
 * WinForms helpers that copy rows between a ListView and a DataTable, and edit list controls after
 * a confirmation or input dialog. The edit methods do nothing when the control is null.
 * SelectItemsFromList opens frmSelectFromList with the control's current entries pre-selected. It
 * then writes the chosen items back into a TextBox or a CheckedListBox.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace TS_Factory_Settings
{
    public static class Methods_Controls
    {
        public static DataTable ConvertListView_To_Datatable(ListView lvDetails)
        {
            DataTable dt = new DataTable();
            // An empty ListView returns a table with no columns, not only one with no rows.
            if (lvDetails.Items.Count < 1) return dt; 
            for (int j = 0; j <= lvDetails.Columns.Count - 1; j++)
            {
                // Columns are named after the header text, so two headers with the same text make
                // Columns.Add throw a DuplicateNameException.
                DataColumn dc = new DataColumn(lvDetails.Columns[j].Text);
                dt.Columns.Add(dc);
            }

            for (int i = 0; i <= lvDetails.Items.Count - 1; i++)
            {
                DataRow dr = dt.NewRow();
                for (int j = 0; j <= lvDetails.Items[i].SubItems.Count - 1; j++)
                {
                    // Subitem j goes to column j, so no item may have more subitems than the list
                    // has columns; columns an item lacks stay DBNull.
                    dr[lvDetails.Columns[j].Text] = lvDetails.Items[i].SubItems[j].Text;
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }
        public static void CopyDataTableToListView(DataTable data, ListView lv)
        {
            lv.BeginUpdate();
            // Headers are rebuilt only when the column count differs; a table with the same count
            // but other column names keeps the old header texts.
            if (lv.Columns.Count != data.Columns.Count)
            {
                lv.Columns.Clear();
                foreach (DataColumn col in data.Columns)
                    lv.Columns.Add(col.ColumnName);
            }
            lv.Items.Clear();
            foreach (DataRow row in data.Rows)
            {
                // Column 0 becomes the item text and every later column becomes a subitem.
                var item = new ListViewItem(row[0].ToString());
                for (int i = 1; i < data.Columns.Count; i++)
                {
                    item.SubItems.Add(row[i].ToString());
                }
                lv.Items.Add(item);
            }
            lv.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            lv.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            lv.EndUpdate();
        }
        /* Add/Remove in Lists and lables*/
        public static void RemoveSelectedInCheckedListBox(CheckedListBox lb)
        {
            if (lb != null)
            {
                if (MessageBox.Show("Remove selected item?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Removing SelectedItems[0] until none are left avoids enumerating a
                    // collection that shrinks with each removal.
                    while (lb.SelectedItems.Count > 0)
                    {
                        lb.Items.Remove(lb.SelectedItems[0]);
                    }
                }
            }
        }
        public static void ClearListBox(ListBox lb)
        {
            if (lb != null)
            {
                if (MessageBox.Show("Clear list?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    lb.Items.Clear();
                }
            }
        }
        public static void RemoveSelectedInListBox(ListBox lb)
        {
            if (lb != null)
            {
                if (MessageBox.Show("Remove selected item?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    while (lb.SelectedItems.Count > 0)
                    {
                        lb.Items.Remove(lb.SelectedItems[0]);
                    }
                }
            }
        }
        public static void AddItemToListBox(ListBox lb)
        {
            if(lb != null)
            {
                string input = "";
                if (Methods_WinHandle.InputBox("Add item", "",ref input) == DialogResult.OK)
                {
                    if (input != "")
                    {
                        bool _exists = false;
                        foreach (var item in lb.Items)
                        {
                            // Duplicates are found ignoring case and outer spaces, but the input
                            // is added untrimmed; " A" is refused when "a" exists.
                            if (item.ToString().ToLower().Trim() == input.ToLower().Trim())
                                _exists = true;
                        }
                        if (!_exists) lb.Items.Add(input);
                    }
                }
            }
        }

        public static void SelectItemsFromList(List<string> lsItems, Control outControl, char delimiter, bool clearBefore)
        {
            frmSelectFromList frm = new frmSelectFromList();
            frm.StartPosition = FormStartPosition.Manual;

            // The control's current text is split on the delimiter so the dialog can pre-select
            // those entries.
            List<string> _cbSelectedItems = Methods_Additional.SplitTextToList(delimiter, outControl.Text);
            frm.SelectItemsFromList(_cbSelectedItems);
            frm.FillListBox(lsItems);
            if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (clearBefore)
                {
                    if (outControl is TextBox)
                        ((TextBox)outControl).Clear();
                    else if (outControl is CheckedListBox)
                        ((CheckedListBox)outControl).Items.Clear();
                }

                List<string> _sList = frm.GetSelectedItems();
                for (int i = 0; i < _sList.Count; i++)
                {
                    if (outControl is TextBox)
                    {
                        // For a TextBox this is a substring test, and items are joined with ", "
                        // whatever the delimiter is; when "DSX" is already present, "DS" is
                        // skipped.
                        if (!outControl.Text.Contains(_sList[i]))
                        {
                            if (outControl.Text == "")
                                outControl.Text = _sList[i];
                            else
                                outControl.Text += ", " + _sList[i];
                        }
                    }
                    else if (outControl is CheckedListBox)
                    {
                        // A CheckedListBox skips only exact matches found by Items.Contains.
                        if (!((CheckedListBox)outControl).Items.Contains(_sList[i]))
                        {
                            ((CheckedListBox)outControl).Items.Add(_sList[i]);
                        }
                    }
                }
                frm.Close();
            }
        }
    }
}
