/*
 * Hosts the roll-info expression control in an always-on-top window and passes the caller's roll
 * info, prediction and lane flags, and an optional starting mode, into it. When the window is
 * activated, focus goes to the order box in Text mode or the barcode box in Barcode mode. OK
 * records whether the control's result is valid, raises ResultsChanged with the control's Results
 * dictionary and then ends the window. Cancel clears acceptance and ends the window the same way.
 */
using System;
using System.Collections.Generic;
using System.Windows.Interop;

using JalbeNix.QLink.Services;

using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;

using TubeWpfControls;

using Services = JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.QLink.Services
{
    /// <summary>
    /// Interaction logic for QLinkInputParserWindow.xaml
    /// </summary>
    public partial class QLinkInputParserWindow : CleanWindow
    {
        public QLinkInputParserWindow(IRollInfoInput rollInfo, bool predictNextRollID,
                                      QLinkExpressionInputMode mode = QLinkExpressionInputMode.None, bool parseLane = false)
        {
            // Lets keyboard input reach this WPF window when it is opened modelessly from a
            // Windows Forms host.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);

            InitializeComponent();

            ExpressionControl.SetRollInputInfo(rollInfo);

            ExpressionControl.ConfigurationEnabled = false;
            ExpressionControl.PredictNextRollID = predictNextRollID;
            ExpressionControl.ParseLane = parseLane;
            // With None, the control keeps the Mode that its own constructor read from the
            // settings.
            if (mode != QLinkExpressionInputMode.None)
            {
                ExpressionControl.Mode = mode;
            }

            Topmost = true;
            Activated += OnActivated;
        }

        /// <summary>
        /// Modes other than Text and Barcode leave focus where it is.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            switch (ExpressionControl.Mode)
            {
                case QLinkExpressionInputMode.Text:
                    ExpressionControl.TextBoxOrder.Focus();
                    break;
                case QLinkExpressionInputMode.Barcode:
                    ExpressionControl.TextBoxBarcode.Focus();
                    break;
            }
        }

        public Dictionary<string, string> Results => ExpressionControl.Results;

        public bool m_InputAccepted = false;
        public bool InputAccepted => m_InputAccepted;

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action<Dictionary<string, string>> ResultsChanged = d => { };

        private void ButtonOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Pressing OK with invalid input still raises ResultsChanged and closes the window,
            // but InputAccepted stays false.
            m_InputAccepted = ExpressionControl.IsResultValid;

            ResultsChanged(Results);

            // IsThreadModal is true only while a ShowDialog loop runs. Setting DialogResult on a
            // modelessly shown window throws, so that case calls Close instead.
            if (ComponentDispatcher.IsThreadModal)
            {
                DialogResult = true;
            }
            else
            {
                Close();
            }
        }

        private void ButtonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_InputAccepted = false;
            if (ComponentDispatcher.IsThreadModal)
            {
                DialogResult = false;
            }
            else
            {
                Close();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }
    }
}
