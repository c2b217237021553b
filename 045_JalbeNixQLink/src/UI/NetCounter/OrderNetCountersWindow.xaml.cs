/*
 * Hosts the order net-counter view in a window whose data context is a slitter or a press view
 * model, chosen by the roll-management SingleLaneProcessing setting. The window listens to that
 * setting and, when it changes, builds the other view model, makes it the data context and only
 * then disposes the old one, so bindings are never left on a disposed model. Closing only hides
 * the window, so the same instance and view model stay alive until Dispose is called.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

using AuxiliaryFunctions;

using JalbeNix.ServiceRegistry;

using TubeContracts.Configuration;

using TubeWpfControls.Extensions;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;

namespace JalbeNix.QLink.UI.NetCounter
{
    public partial class OrderNetCountersWindow : TubeWpfControls.CleanWindow, IDisposable
    {
        public OrderNetCountersWindow()
        {
            // Under the designer the view model and the settings subscription are skipped, so VM
            // stays null there.
            if (!this.InVisualStudio())
            {
                ChangeDataContext();
                (RollManagementSettings as INotifyPropertyChanged).PropertyChanged += OnRollManagementSettingsChanged;

            }
            this.InitializeComponent();

            // Topmost is on unless a debugger is attached; with a debugger, the Topmost
            // command-line argument can still turn it on.
            Topmost = !Debugger.IsAttached || CommandLineParser.Arguments.Instance["Topmost"].IsSet;
        }

        private void ChangeDataContext()
        {
            DataContext = VM = GetVM();
        }

        /// <summary>
        /// SingleLaneProcessing true gives the slitter model and false gives the press model; both
        /// are held only as IDisposable.
        /// </summary>
        private static IDisposable GetVM()
        {
            return RollManagementSettings.SingleLaneProcessing ?
                new SlitterQLinkNetCounterViewModel() as IDisposable :
                new PressQLinkNetCounterViewModel();
        }

        private void OnRollManagementSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IRollManagementSettings.SingleLaneProcessing))
                return;
            // The old model is kept so it can be disposed after the new one has been bound.
            var oldVM = VM;
            ChangeDataContext();
            oldVM.Dispose();
        }

        public IDisposable VM { get; private set; }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        public void Dispose()
        {
            VM.Dispose();

        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Moves the window with SetBottomPos only while the thread is in a modal loop, such as
            // an open modal dialog.
            if (!System.Windows.Interop.ComponentDispatcher.IsThreadModal) return;

            this.SetBottomPos();
        }

        private static IRollManagementSettings RollManagementSettings => 
            ServiceExtensions.Settings[SettingsType.RollManagement] as IRollManagementSettings;
    }
}
