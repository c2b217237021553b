/*
 * Settings window for string increment and decrement evaluation; it hides on lost focus or
 * deactivation and is shown again when the read-step text changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalbeNix.InspectionFeatureLogic.UI
{
    /// <summary>
    /// Interaction logic for AlphanumericEvaluationLogicSettingsWindow.xaml
    /// </summary>
    public partial class StringLogicSettingsWindow : Window
    {
        public StringLogicSettingsWindow(object dataContext)
        {
            DataContext = dataContext;
            InitializeComponent();
        }

        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
            // Unlike EvaluationLogicSettingsWindow, any routed LostFocus, including one raised by
            // a child control, hides the window.
            Hide();
        }

        
        private void Window_Deactivated(object sender, EventArgs e)
        {
            Hide();
        }

        private void NumericReadStep_TextChanged(object sender, TextChangedEventArgs e)
        {
            Show();
        }
    }
}
