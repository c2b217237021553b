/*
 * Base for every node in the documents tree. It adds top spacing and starts Tag empty; the tree
 * later marks the selected document's node "selected". Each mouse or touch release toggles
 * expansion.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalbeNix.PdfValidation.UI.TreeView
{
    public class TreeViewItemFormat : TreeViewItem
    {
        public TreeViewItemFormat()
        {
            Margin = new Thickness(0, 5, 0, 0);
            Tag = string.Empty;
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            IsExpanded = !IsExpanded;
            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            IsExpanded = !IsExpanded;
            // Marking the release handled stops it bubbling to ancestor nodes, which would
            // otherwise toggle too.
            e.Handled = true;
        }
    }
}
