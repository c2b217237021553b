/*
 * Tree node for a PDF element, or for a titled group of elements. A group node has no element of
 * its own. Toggling it, or right-clicking it, copies its tick to each direct child element node.
 * An element node shows an element-bound check box, hides itself while the element is not
 * Available, and selects its own row when clicked, so the tree's selection follows the box the
 * user touched.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using JalbeNix.PdfValidation.PdfHandling;

namespace JalbeNix.PdfValidation.UI.TreeView
{
    public class TreeItemPdfElement : TreeViewItemFormat
    {
        /// <summary>
        /// Group node such as "all separations". Its box starts ticked and is tied to no element.
        /// </summary>
        public TreeItemPdfElement(string title) 
        { 
            CheckBoxPdfElement chk = new CheckBoxPdfElement(title);
            Header = chk;
            chk.MouseRightButtonUp += OnMouseRightButtonUp;
            chk.Unchecked += OnCheckedChanged;
            chk.Checked += OnCheckedChanged;
        }

        private void OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            UpdateChilderen();
        }

        /// <summary>
        /// Right-click toggles the group without a left click. Because the event is marked handled,
        /// the box keeps its old value, so it is flipped here by hand.
        /// </summary>
        void OnMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Handled event is set to true, so IsChecked is NOT changed and has the previous value!
            e.Handled = true;
            var chkSep = Header as CheckBoxPdfElement;
            chkSep.IsChecked = !chkSep.IsChecked;
            UpdateChilderen();
            
        }

        /// <summary>
        /// Update the check box state of all subelements (Items) corresponding to the one of the parent
        /// </summary>
        void UpdateChilderen()
        {
            // Example: unticking "all separations" unticks each child separation box, and each
            // box's own check override then sets that element's Enabled to false. Children that
            // are not element nodes with element check boxes are left alone.
            CheckBoxPdfElement chkParent = Header as CheckBoxPdfElement;

            if (chkParent != null)
            {
                foreach (var sep in Items)
                {
                    TreeItemPdfElement item = sep as TreeItemPdfElement;
                    if (item != null)
                    {
                        CheckBoxPdfElement chkSub = item.Header as CheckBoxPdfElement;
                        if (chkSub != null)
                        {
                            chkSub.IsChecked = chkParent.IsChecked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Element node for a separation or die cut.
        /// </summary>
        public TreeItemPdfElement(IPdfElement config)
        {
            CheckBoxPdfElement chk = new CheckBoxPdfElement(config);
            Header = chk;
            chk.Click += OnClick;
            Binding ibinder = new Binding("Available");
            ibinder.Source = config;
            // Available true shows the row. False collapses it, so an unavailable separation takes
            // no space in the tree.
            ibinder.Converter = new BooleanToVisibilityConverter();
            SetBinding(VisibilityProperty, ibinder);
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            this.IsSelected = true;
        }

        /// <summary>
        /// Read-only disables the header check box, which assumes a CheckBoxPdfElement header as
        /// both constructors set.
        /// </summary>
        public new bool IsReadOnly
        {
            get { return !(Header as CheckBoxPdfElement).IsEnabled; }
            set { (Header as CheckBoxPdfElement).IsEnabled = !value; }
        }

        private class BoolToVisibilityConverter : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return (bool)value ? Visibility.Visible : Visibility.Collapsed;
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return ((Visibility)value == Visibility.Visible);
            }
        }
    }
}
