/*
 * Settings window for database evaluation, bound to a change-notifying model. It shows itself
 * again whenever the model raises a property change, or when the on-screen keyboard of an editable
 * combo box closes while the window is hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TubeWpfControls;

namespace JalbeNix.InspectionFeatureLogic.UI
{
    /// <summary>
    /// Interaction logic for DatabaseEvaluationSettingsWindow.xaml
    /// </summary>
    public partial class DatabaseEvaluationSettingsWindow : Window
    {
        public DatabaseEvaluationSettingsWindow(System.ComponentModel.INotifyPropertyChanged dataContext)
        {
            DataContext = dataContext;
            // Window_Closing removes this handler, so the model's event no longer references the
            // window after it closes.
            dataContext.PropertyChanged += OnDataChanged;
            InitializeComponent();

            // ApplyTemplate builds the template now, so the named editable text box can be found
            // right after InitializeComponent.
            cbxCsvAlias.ApplyTemplate();
            (cbxCsvAlias.Template.FindName("PART_EditableTextBox", cbxCsvAlias) as KeyboardTextbox).KeyboardClosed += OnKeyboardClosed;

            cbxCsvHeader.ApplyTemplate();
            (cbxCsvAlias.Template.FindName("PART_EditableTextBox", cbxCsvHeader) as KeyboardTextbox).KeyboardClosed += OnKeyboardClosed;
        }

        private void OnKeyboardClosed(object sender, EventArgs evt)
        {
            // Shows the window only if it was hidden when the keyboard closed.
            if (!IsVisible)
                Show();
        }

        private void OnDataChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Show();
        }

        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Deactivated(object sender, EventArgs e)
        {

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ((System.ComponentModel.INotifyPropertyChanged)DataContext).PropertyChanged -= OnDataChanged;
        }
    }
}
