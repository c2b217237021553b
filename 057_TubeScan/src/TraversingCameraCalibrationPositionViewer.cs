/*
 * Shows traversing camera calibration positions in a DataGridView bound to a private BindingList,
 * so editing the list or removing grid rows changes both together. Import loads copies of the
 * caller's data, and Export hands back copies of every non-empty entry, so outside lists never
 * share objects with the grid. Row operations act on the first selected row. AddRow reuses an
 * existing empty row instead of adding another. SelectedRowIsEmpty and Sort rely on the grid rows
 * staying in the same order as the binding list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Brilato.Core;

namespace TubeScan
{
    public class TraversingCameraCalibrationPositionViewer
    {
        private DataGridView dataGridView;
        /// <summary>
        /// Owned list that serves as the grid's data source; its contents are replaced through
        /// Clear and Add, so the binding stays attached to the same list.
        /// </summary>
        private BindingList<nqTraversingCameraCalibrationPosition> bindingList = new BindingList<nqTraversingCameraCalibrationPosition>();

        public TraversingCameraCalibrationPositionViewer(DataGridView dataGridView)
        {
            this.dataGridView = dataGridView;
            // Columns are generated from the public properties of the item type.
            this.dataGridView.AutoGenerateColumns = true;
            this.dataGridView.DataSource = this.bindingList;
        }

        public BindingList<nqTraversingCameraCalibrationPosition> BindingList
        {
            get { return this.bindingList; }
        }

        public bool SelectedRowIsEmpty
        {
            get
            {
                // Returns false when no row is selected. Otherwise it indexes the binding list by
                // the grid row index, which assumes both are in the same order.
                DataGridViewRow row = this.SelectedRow;
                if (row == null)
                    return false;
                return this.bindingList[row.Index].IsEmpty;
            }
        }

        public nqTraversingCameraCalibrationPosition SelectedPosition
        {
            get
            {
                DataGridViewRow row = this.SelectedRow;
                if (row == null)
                    return null;
                return row.DataBoundItem as nqTraversingCameraCalibrationPosition;
            }
        }

        public DataGridViewRow SelectedRow
        {
            get
            {
                // Gives the first entry of SelectedRows, or null when nothing is selected; every
                // row operation below depends on this.
                if (this.dataGridView.SelectedRows.Count < 1)
                    return null;
                return this.dataGridView.SelectedRows[0];
            }
        }

        private DataGridViewRow LastRow
        {
            get
            {
                if (this.dataGridView.Rows.Count == 0)
                    return null;
                return this.dataGridView.Rows[this.dataGridView.RowCount - 1];
            }
        }

        public void Import(List<nqTraversingCameraCalibrationPosition> data)
        {
            // Clears first so the grid shows only the given items. Each stored item is the result
            // of Copy(), and the selection is cleared afterwards.
            this.bindingList.Clear();
            foreach (nqTraversingCameraCalibrationPosition calibrationPosition in data)
            {
                nqTraversingCameraCalibrationPosition position = calibrationPosition.Copy() as nqTraversingCameraCalibrationPosition;
                this.bindingList.Add(position);
            }
            this.dataGridView.ClearSelection();
        }

        public List<nqTraversingCameraCalibrationPosition> Export()
        {
            List<nqTraversingCameraCalibrationPosition> data = new List<nqTraversingCameraCalibrationPosition>();
            // Empty positions are left out and each kept one is copied, so editing the returned
            // list does not touch the grid.
            this.bindingList.Where(x => !x.IsEmpty).ToList().ForEach(x =>
                {
                    data.Add(x.Copy() as nqTraversingCameraCalibrationPosition);
                });
            return data;
        }

        public void Sort()
        {
            if (this.bindingList.Count < 2)
                return;

            // The selected item is remembered before reordering, because Import replaces the list
            // contents with copies and the old reference is then no longer in the grid.
            DataGridViewRow selected = this.SelectedRow;
            nqTraversingCameraCalibrationPosition position = null;
            if (selected != null)
            {
                position = selected.DataBoundItem as nqTraversingCameraCalibrationPosition;
            }
            // Sorts ascending by XPosition; OrderBy is stable, so entries with equal X keep their
            // current relative order.
            var temp = this.bindingList.ToList().OrderBy(x => x.XPosition);
            List<nqTraversingCameraCalibrationPosition> sorted = new List<nqTraversingCameraCalibrationPosition>();
            sorted.AddRange(temp);
            this.Import(sorted);
            this.dataGridView.ClearSelection();


            // Reselects by value rather than by reference. Because sorted and the grid share the
            // same order, the index found in sorted is the grid row. If nothing matches, no row
            // stays selected.
            int index = sorted.FindIndex(x => x.HasEqualValues(position));
            if (index >= 0)
            {
                this.dataGridView.Rows[index].Selected = true;
            }
        }

        public void AddRow()
        {
            // If an empty row already exists it is selected instead, so repeated calls do not pile
            // up empty rows.
            int emptyIndex = GetIndexOfEmptyRow();
            if (emptyIndex > -1)
            {
                this.dataGridView.Rows[emptyIndex].Selected = true;
                return;
            }

            nqTraversingCameraCalibrationPosition calibrationPosition = new nqTraversingCameraCalibrationPosition();
            this.bindingList.Add(calibrationPosition);
        }

        public void SelectLastRow()
        {
            DataGridViewRow row = this.LastRow;
            if (row == null)
                return;
            row.Selected = true;
        }

        public void UpdateRow(nqTraversingCameraCalibrationPosition position, int yOffset)
        {
            DataGridViewRow row = this.SelectedRow;
            if (row == null)
                return;
            nqTraversingCameraCalibrationPosition trCalPosition = row.DataBoundItem as nqTraversingCameraCalibrationPosition;
            // An empty row takes all values from position and then adds yOffset. A filled row only
            // adds yOffset to YOffset and position.XOffset to XOffset; for example, XOffset 2 and
            // YOffset 5, with position.XOffset 3 and yOffset 4, become 5 and 9.
            if (trCalPosition.IsEmpty)
            {
                trCalPosition.CopyFromOther(position);
                trCalPosition.YOffset += yOffset;
                // Redraws the grid so the edited property values appear.
                this.dataGridView.Refresh();
                return;
            }
            trCalPosition.YOffset += yOffset;
            trCalPosition.XOffset += position.XOffset;
            this.dataGridView.Refresh();
        }

        public void AddOffsets(int xOffset, int yOffset)
        {
            DataGridViewRow row = this.SelectedRow;
            if (row == null)
                return;
            nqTraversingCameraCalibrationPosition trCalPosition = row.DataBoundItem as nqTraversingCameraCalibrationPosition;
            // Empty rows are skipped; only filled rows get the offsets added.
            if (trCalPosition.IsEmpty)
                return;
            trCalPosition.XOffset += xOffset;
            trCalPosition.YOffset += yOffset;
            this.dataGridView.Refresh();
        }

        public void DeleteSelectedRow()
        {
            if (this.dataGridView.SelectedRows.Count > 0)
            {
                // Removing the grid row also removes the bound item from the binding list. The
                // last remaining row is then selected, or nothing if the grid is empty.
                this.dataGridView.Rows.Remove(this.dataGridView.SelectedRows[0]);
                this.SelectLastRow();
            }
        }

        public void DeleteEmptyRow()
        {
            int index = GetIndexOfEmptyRow();
            if (index >= 0)
            {
                this.dataGridView.Rows.Remove(this.dataGridView.Rows[index]);
                this.SelectLastRow();
            }
        }

        /// <summary>
        /// A row counts as empty when every cell except the one at column index 3 shows the text
        /// "0". Returns the index of the first such row, or -1 if none qualifies.
        /// </summary>
        private int GetIndexOfEmptyRow()
        {
            foreach (DataGridViewRow row in this.dataGridView.Rows)
            {
                bool nonZero = false;
                foreach (DataGridViewCell cell in row.Cells)
                {
                    if (cell.ColumnIndex != 3 && cell.Value.ToString() != "0")
                    {
                        nonZero = true;
                        break;
                    }
                }
                if (!nonZero)
                {
                    return this.dataGridView.Rows.IndexOf(row);
                }
            }
            return -1;
        }
    }
}
