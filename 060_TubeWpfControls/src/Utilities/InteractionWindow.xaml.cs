namespace TubeWpfControls.Utilities
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    using TubeContracts.Enums;

    /// <summary>
    /// Message window for the operator. Without actions it only informs (OK); with an action it
    /// asks, and OK runs the positive action, Cancel the negative one.
    /// </summary>
    public partial class InteractionWindow : Window
    {
        private readonly Action m_PositiveAction;

        private readonly Action m_NegativeAction;

        public InteractionWindow(string message, InteractionWindowStatus status = InteractionWindowStatus.Info)
            : this(message, null, null, status)
        {
        }

        public InteractionWindow(string message, Action action, InteractionWindowStatus status = InteractionWindowStatus.Info)
            : this(message, action, null, status)
        {
        }

        public InteractionWindow(string message, Action positiveAction, Action negativeAction, InteractionWindowStatus status = InteractionWindowStatus.Info)
        {
            this.m_PositiveAction = positiveAction;
            this.m_NegativeAction = negativeAction;
            this.InitializeComponent();
            this.Message = message;
            this.ButtonCancel.Visibility = positiveAction != null || negativeAction != null ? Visibility.Visible : Visibility.Collapsed;
            switch (status)
            {
                case InteractionWindowStatus.Warning:
                    this.Background = Brushes.Orange;
                    break;
                case InteractionWindowStatus.Error:
                    this.Background = Brushes.IndianRed;
                    break;
            }
        }

        public string Message
        {
            get => this.TextMessage.Text;
            set => this.TextMessage.Text = value;
        }

        /// <summary>
        /// False hides the OK button, e.g. for a progress notice the caller closes itself.
        /// </summary>
        public bool OkBtn
        {
            get => this.ButtonOk.Visibility == Visibility.Visible;
            set => this.ButtonOk.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows a question without blocking the caller.
        /// </summary>
        public static void Show(string message, Action positiveAction, Action negativeAction)
        {
            new InteractionWindow(message, positiveAction, negativeAction).Show();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            this.m_PositiveAction?.Invoke();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            this.m_NegativeAction?.Invoke();
        }
    }
}
