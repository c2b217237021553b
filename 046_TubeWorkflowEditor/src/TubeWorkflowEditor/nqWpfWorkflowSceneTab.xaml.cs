/*
 * Shows a small tab window in the bottom-right corner of the work area. Clicking it collapses the
 * tab and calls ActivateMainWindow. HideMainWindow makes the tab visible, and ReactiveMainWindow
 * hides it again.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace TubeWorkflowEditor
{
    /// <summary>
    /// Interaktionslogik für nqWpfWorkflowSceneTab.xaml
    /// </summary>
    public partial class nqWpfWorkflowSceneTab
    {
        /// <summary>
        /// Callback run after a click has collapsed the tab; skipped if unassigned.
        /// </summary>
        protected internal Action ActivateMainWindow;

        public nqWpfWorkflowSceneTab()
        {
            InitializeComponent();
            Loaded += NqWpfWorkflowSceneTab_Loaded;
            MouseDown += NqWpfWorkflowSceneTab_MouseDown;
        }

        private void NqWpfWorkflowSceneTab_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            ActivateMainWindow?.Invoke();
        }

        private void NqWpfWorkflowSceneTab_Loaded(object sender, RoutedEventArgs e)
        {
            var workarea = SystemParameters.WorkArea;
            // Example: with a work area whose right edge is 1920 and a Width of 200, Left becomes
            // 1720. Top is worked out the same way from the bottom edge and Height.
            Left = workarea.Right - Width;
            Top = workarea.Bottom - Height;
        }

        protected internal void ReactiveMainWindow()
        {
            Hide();
        }

        protected internal void HideMainWindow()
        {
            Visibility = Visibility.Visible;
        }
    }
}
