/*
 * Dialog for editing a list of font definitions: it copies the given names into an observable list
 * shown in a list box, adds entries chosen in a FontSelector dialog, removes the selected one, and
 * returns a copy of the list through AssignedFonts. Closing the window through Closing hides it
 * instead of closing it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;

namespace JalbeNix.NumberRecognition.UI
{
    /// <summary>
    /// Interaction logic for FontAssign.xaml
    /// </summary>
    public partial class FontAssign : Window
    {
        /// <summary>
        /// Observable, so the list box updates itself when fonts are added or removed.
        /// </summary>
        readonly ObservableCollection<string> m_fonts = new ObservableCollection<string>();
        public FontAssign(List<string> fonts)
        {
            InitializeComponent();

            // The given list is copied, so later edits do not change the caller's list; the first
            // entry is selected.
            fonts.ForEach(f => m_fonts.Add(f));
            listboxSelectedFonts.ItemsSource = m_fonts;
            listboxSelectedFonts.SelectedIndex = 0;
        }

        public List<string> AssignedFonts
        {
            get
            {
                // Returns a new list on each get, so the caller cannot change the dialog's own
                // list through it.
                var assignedfonts = new List<string>();
                foreach (var f in m_fonts)
                {
                    assignedfonts.Add(f);
                }

                return assignedfonts;
            }
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Cancels the close and hides the window instead, keeping the same instance and its
            // list for later use.
            e.Cancel = true;
            this.Hide();
        }
        private void OnFontAdd(object sender, RoutedEventArgs e)
        {
            FontSelector fontSelectorWindow = new FontSelector();
            bool? dialogResult = fontSelectorWindow.ShowDialog();

            // Only a confirmed selector with a non-empty definition is added; duplicates are not
            // checked.
            if (dialogResult == true && !string.IsNullOrEmpty(fontSelectorWindow.FontDefinition))
            {
                m_fonts.Add(fontSelectorWindow.FontDefinition);
            }
        }

        private void OnFontRemove(object sender, RoutedEventArgs e)
        {
            // A SelectedIndex of -1 means nothing is selected, so nothing is removed.
            if (listboxSelectedFonts.SelectedIndex != -1)
            {
                m_fonts.RemoveAt(listboxSelectedFonts.SelectedIndex);
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
