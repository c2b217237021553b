using System.Windows;
using System.Windows.Controls;

namespace JalbeNix.OBLEDEXExtension.UI
{
    /// <summary>
    /// Asks for a job ID and, while simulation is enabled, loads that job's JDF from the simulation
    /// folder; an error is shown in the window, success closes it.
    /// </summary>
    public class JobRequestWindow : Window
    {
        private readonly TextBox m_JobID = new TextBox { Margin = new Thickness(5), MinWidth = 200 };
        private readonly TextBlock m_Error = new TextBlock { Margin = new Thickness(5) };

        public JobRequestWindow()
        {
            Title = "OBLEDEX Job";
            SizeToContent = SizeToContent.WidthAndHeight;
            var request = new Button { Content = "Request", Margin = new Thickness(5), IsDefault = true, IsEnabled = ObledexSimulator.Enabled };
            request.Click += OnRequest;
            var panel = new StackPanel();
            panel.Children.Add(new Label { Content = "Job ID" });
            panel.Children.Add(m_JobID);
            panel.Children.Add(request);
            panel.Children.Add(m_Error);
            Content = panel;
        }

        private void OnRequest(object sender, RoutedEventArgs e)
        {
            ObledexSimulator.Simulate(m_JobID.Text, out string error);
            m_Error.Text = error;
            if (string.IsNullOrEmpty(error))
            {
                Close();
            }
        }
    }
}
