/*
 * A WPF dialog for picking a system font family and one of its normal-width, non-oblique faces,
 * which it exposes as a bindable FontDefinition string. Changing the family refills the face list.
 * Changing the face rebuilds FontDefinition and the sample text. OK and Cancel close the dialog by
 * setting DialogResult.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using ImageUI.WpfControls.Shapes;

namespace JalbeNix.NumberRecognition.UI
{
    /// <summary>
    /// Interaction logic for FontSelector.xaml
    /// </summary>
    public partial class FontSelector : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Starting with an empty delegate lets NotifyPropertyChanged invoke the event without a
        /// null check, even when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private string m_fontDefinition;

        public FontSelector()
        {
            InitializeComponent();
            // Pointing DataContext at the window itself lets XAML bindings resolve directly to
            // FontDefinition.
            DataContext = this;
        }

        public string FontDefinition
        {
            get { return m_fontDefinition; }
            set
            {
                if (value != m_fontDefinition)
                {
                    m_fontDefinition = value;
                    NotifyPropertyChanged();
                }
            }
        }

        protected virtual void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void FillFontStyles(string source)
        {
            // The named element can still be null if a selection event arrives before
            // InitializeComponent has assigned it.
            if (typefaceSelector == null)
            {
                return;
            }

            typefaceSelector.Items.Clear();

            FontFamily family = Fonts.SystemFontFamilies.Where(f => f.Source == source).FirstOrDefault();

            if (family != null)
            {
                // Medium is the regular width in WPF, so condensed and expanded faces are dropped,
                // as are oblique ones, while italic faces stay.
                foreach (var tf in family.FamilyTypefaces.Where(f => (f.Stretch == FontStretches.Medium) && (f.Style != FontStyles.Oblique)))
                {
                    typefaceSelector.Items.Add(tf.AdjustedFaceNames[XmlLanguage.GetLanguage("en-US")]);
                }

                typefaceSelector.SelectedIndex = 0;
            }
        }

        private void OnFontSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FillFontStyles(fontSelector.SelectedItem.ToString());
        }

        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void OnTypefaceChanged(object sender, SelectionChangedEventArgs e)
        {
            // Family and face are joined with a space: for example, family Arial with face Bold
            // gives Arial Bold.
            FontDefinition = $"{fontSelector.SelectedItem} {typefaceSelector.SelectedItem}";
            textBlockSample.Text = FontDefinition;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return this value.
            this.DialogResult = false;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
