/*
 * Settings window for increment and decrement evaluation; it hides when deactivated or when focus
 * leaves it and reappears when the read-step text changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalbeNix.InspectionFeatureLogic.UI
{
    /// <summary>
    /// Interaction logic for EvaluationLogicSettingsWindow.xaml
    /// </summary>
    public partial class EvaluationLogicSettingsWindow : Window
    {
        public EvaluationLogicSettingsWindow(object dataContext)
        {
            DataContext = dataContext;
            InitializeComponent();
        }

        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
            // LostFocus is routed, so only focus leaving the window itself hides it, not a child
            // losing focus.
            if (ReferenceEquals(e.OriginalSource, this))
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
