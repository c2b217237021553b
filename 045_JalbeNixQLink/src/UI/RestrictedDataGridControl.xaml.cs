/*
 * Turns the inherited ticket grid into a one-row strip that keeps the last ticket in view. The
 * constructor hides headers and scroll bars and fixes a small height, and the selection handler
 * moves any selection to the final item.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalbeNix.QLink.UI
{
    using System.Windows.Controls.Primitives;

    using TubeContracts.Pattern;
    using TubeContracts.QLink;

    public class RestrictedDataGridControl : TicketDataGridControl
    {
        public RestrictedDataGridControl()
        {
            this.QueueRolls.VerticalAlignment = VerticalAlignment.Bottom;
            this.QueueRolls.BorderThickness = new Thickness(1.0);
            this.QueueRolls.HeadersVisibility = DataGridHeadersVisibility.None;
            this.QueueRolls.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            this.QueueRolls.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            this.QueueRolls.Height = 27;

            this.SelectionChanged += this.RestrictedDataGridControl_SelectionChanged;
        }

        void RestrictedDataGridControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index below zero means nothing is selected, so the selection is left cleared
            // instead of being forced onto the last row.
            if (this.QueueRolls.SelectedIndex < 0)
                return;

            // Any chosen row is replaced by the last one: with 5 items, a click on index 1 ends at
            // index 4, and ScrollIntoView then brings it into the strip.
            this.QueueRolls.SelectedIndex = (this.QueueRolls.Items.Count - 1);
            this.QueueRolls.ScrollIntoView(this.QueueRolls.SelectedItem);
        }
    }
}
