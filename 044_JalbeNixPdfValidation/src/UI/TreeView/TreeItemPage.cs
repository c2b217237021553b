/*
 * Tree node for one PDF page. Its header pairs a check box bound to the page's Enabled flag with a
 * 0–100 spinner bound to CopyCount. Any tick change or spinner change re-evaluates the page's
 * separation items. Their check boxes stay usable only while the page is enabled and has at least
 * one copy.
 */
using JalbeNix.PdfValidation.PdfHandling;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TubeWpfControls;

namespace JalbeNix.PdfValidation.UI.TreeView
{
    public class TreeItemPage : TreeViewItemFormat
    {
        internal PdfPage config;

        /// <summary>
        /// Read-only disables the whole header panel, so both the check box and the spinner lock
        /// together.
        /// </summary>
        public new bool IsReadOnly
        {
            get { return !(Header as StackPanel).IsEnabled; }
            set { (Header as StackPanel).IsEnabled = !value; }
        }

        public TreeItemPage() : base()
        { }
                
        public TreeItemPage(PdfPage config)
        {
            this.config = config;

            StackPanel sp = new StackPanel()
            {
                Width = double.NaN,
                Orientation = Orientation.Horizontal
            };

            CheckBoxPdfElement chk = new CheckBoxPdfElement(config)
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            UpDownControl ud = new UpDownControl()
            {
                MinValue = 0,
                MaxValue = 100,
                Value = config.CopyCount,
                Step = 1,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(20, 0, 0, 0)
            };
            // The spinner's start Value is set above as well as bound here, so the header opens
            // showing the page's current count.
            Binding ibinder = new Binding("CopyCount");
            ibinder.Source = config;
            ud.SetBinding(UpDownControl.ValueProperty, ibinder);

            sp.Children.Add(chk);
            sp.Children.Add(ud);
            Header = sp;
            IsExpanded = false;

            // Checking and unchecking share one handler, since both only need the children
            // re-evaluated.
            chk.Checked += CheckBox_Checked;
            chk.Unchecked += CheckBox_Checked;
            ud.ValueChanged += Edit_ValueChanged;
        }

        void Edit_ValueChanged(object sender, int e)
        {
            UpdateChildren();
        }

        void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdateChildren();
        }

        void UpdateChildren()
        {
            foreach (var sep in Items)
            {
                // Children whose header is not a CheckBox are skipped.
                CheckBox chk = ((sep as TreeViewItem).Header as CheckBox);
                if (chk != null)
                {
                    // Example: Enabled true and CopyCount 0 gives false, so every separation box
                    // greys out. Raising the count to 1 enables them again.
                    chk.IsEnabled = config.Enabled && (config.CopyCount > 0);
                }
            }
        }
    }
}
