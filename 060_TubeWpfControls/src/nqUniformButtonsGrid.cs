/*
 * A UniformGrid that keeps exactly Rows × Columns ToggleButtons as its children and reports clicks
 * by grid position. The count is reconciled at construction, whenever Rows or Columns changes, and
 * before every arrange pass; after each add or remove, every button is re-tagged with its row and
 * column and wired to Tb_Click, which calls ButtonXYClick with them.
 */
namespace TubeWpfControls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class nqUniformButtonsGrid : UniformGrid
    {
        public nqUniformButtonsGrid()
            : base()
        {
            PopulateButtons();

            // Registers value-change listeners so any change of Rows or Columns re-populates the
            // grid.
            DependencyPropertyDescriptor desc = DependencyPropertyDescriptor.FromProperty(RowsProperty, typeof(nqUniformButtonsGrid));
            desc.AddValueChanged(this, RowsChanged);

            desc = DependencyPropertyDescriptor.FromProperty(ColumnsProperty, typeof(nqUniformButtonsGrid));
            desc.AddValueChanged(this, ColumnsChanged);
        }

        // AddValueChange fires when Rows or Columns value changes
        private void RowsChanged(object sender, EventArgs e)
        {
            PopulateButtons();
        }

        private void ColumnsChanged(object sender, EventArgs e)
        {
            PopulateButtons();
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Re-checks the child count before layout so the base arranges exactly Rows × Columns
            // buttons; with Rows or Columns at 0 all buttons are removed.
            PopulateButtons();

            return base.ArrangeOverride(arrangeSize);
        }

        private void PopulateButtons()
        {
            int childCount = this.Children.Count;
            int needChildCount = this.Rows * this.Columns;

            // Nothing changes when the counts match, so repeated calls from arrange passes do no
            // work.
            if (childCount > needChildCount)
                RemoveButtons(childCount - needChildCount);
            else if (childCount < needChildCount)
                AddButtons(needChildCount - childCount);
        }

        private void RemoveButtons(int count)
        {
            // Removes the last count children: with 9 children and 6 needed, indices 6 to 8 go.
            var childCount = this.Children.Count;

            // it's simpler to remove from the index but last till we get to the right number
            this.Children.RemoveRange(childCount - count, count);

            SetupEvent();
        }

        private void AddButtons(int count)
        {
            for (int i = 0; i < count; i++)
            {
                this.Children.Add(new ToggleButton());
            }

            SetupEvent();
        }

        private void SetupEvent()
        {
            /*
             * In row 2, column 3 the first index of the grid would be:
             * xy1
             * xy2
             * xy3
             * 1x 2x 3x
             * Indexing based on offset would be: 
             * 0*3+0 = 0
             * 0*3+1 = 1
             * 0*3+2 = 2
             * 1*3+0 = 3
             * 1*3+1 = 4
             * 1*3+2 = 5
             * 2*3+0 = 6
             * 2*3+1 = 7
             * 2*3+2 = 8
             */
            int offset;
            for (int row = 0; row < this.Rows; row++)
            {
                for (int col = 0; col < this.Columns; col++)
                {
                    offset = row * this.Columns + col;
                    ToggleButton btn = (ToggleButton)this.Children[offset];
                    btn.Click -= Tb_Click;          // avoid duplicate handling
                    btn.Click -= Tb_Click;          // avoid duplicate handling
                    // Removing before adding keeps a single Tb_Click per button, since SetupEvent
                    // runs again over surviving buttons after every add or remove.
                    btn.Click += Tb_Click;
                    // X holds the row and Y the column; tags are rewritten on every call because a
                    // change of Columns moves buttons to new cells.
                    btn.Tag = new XY(row, col);
                }
            }
        }

        private void Tb_Click(Object sender, RoutedEventArgs e)
        {
            // ButtonXYClick is a public field that may be unset; clicks are ignored then.
            if (ButtonXYClick != null)
            {
                var tmp = (XY)((ToggleButton)sender).Tag;
                ButtonXYClick(tmp.X, tmp.Y);
            }
        }

        protected internal class XY
        {
            protected internal int X;
            protected internal int Y;

            protected internal XY(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }
        }

        public ButtonXYClickDelegate ButtonXYClick;

    }
}
