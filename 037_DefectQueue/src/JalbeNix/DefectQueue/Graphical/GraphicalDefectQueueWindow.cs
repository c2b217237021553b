/*
 * Hosts the defect queue control with a release button and a button showing the defect count. A
 * DispatcherTimer drives it, calling UpdateQueue at the configured interval. Control events pass
 * on through DefectSelected, and the buttons raise Released and
 * ClearDefectAndRewinderControlQueuesRequested. VisualMinimize and VisualRestore switch between a
 * small buttonless view and the full one, while OnLocationChanged keeps the full window's place in
 * the settings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using JalbeNix.DefectQueue.Resources;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;

namespace JalbeNix.DefectQueue.Graphical
{
    /// <summary>
    /// Window of the graphical defect queue. It runs on its own dispatcher thread
    /// (DispatcherWindowThread), so every call comes through its Dispatcher. Closing only hides it.
    /// </summary>
    public class GraphicalDefectQueueWindow : Window
    {
        public event Action<IDefect, DefectSelectionAction> DefectSelected = delegate { };
        public event Action Released = delegate { };
        public event Action ClearDefectAndRewinderControlQueuesRequested = delegate { };

        private IDefectQueueSettings m_Settings = ServiceExtensions.Settings[SettingsType.DefectQueue] as IDefectQueueSettings;
        private DispatcherTimer m_UpdateTimer = new DispatcherTimer();
        private StackPanel m_Buttons = new StackPanel { Orientation = Orientation.Horizontal };
        private Button m_NumberOfDefects = new Button { MinWidth = 60 };
        /// <summary>
        /// True between VisualMinimize and VisualRestore; it keeps the minimized place out of the
        /// saved settings.
        /// </summary>
        private bool m_VisualMinimized;
        /// <summary>
        /// Control size before minimizing, put back by VisualRestore.
        /// </summary>
        private double m_LastWidth;
        private double m_LastHeight;

        public DefectQueueControl DefectQueueControl { get; } = new DefectQueueControl();

        public GraphicalDefectQueueWindow()
        {
            Title = Translations.SETTINGSVIEWTITLE;
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            Topmost = true;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = m_Settings.LastWindowPosLeft;
            Top = m_Settings.LastWindowPosTop;
            bool horizontal = m_Settings.FlowDirection == FlowDirections.LeftToRight || m_Settings.FlowDirection == FlowDirections.RightToLeft;
            // The web length runs along the flow: width for horizontal flow, height for vertical.
            DefectQueueControl.Width = horizontal ? m_Settings.ControlLengthInWebDirection : m_Settings.ControlLengthInLateralDirection;
            DefectQueueControl.Height = horizontal ? m_Settings.ControlLengthInLateralDirection : m_Settings.ControlLengthInWebDirection;
            // The window follows the control's size, so resizing the control in VisualMinimize and
            // VisualRestore resizes the window.
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;

            var release = new Button { Content = Translations.RELEASE, MinWidth = 60 };
            release.Click += (s, e) => Release();
            m_NumberOfDefects.Click += (s, e) => ClearDefectAndRewinderControlQueuesRequested();
            m_Buttons.Children.Add(release);
            m_Buttons.Children.Add(m_NumberOfDefects);

            var panel = new DockPanel();
            DockPanel.SetDock(m_Buttons, Dock.Bottom);
            panel.Children.Add(m_Buttons);
            panel.Children.Add(DefectQueueControl);
            Content = panel;

            DefectQueueControl.DefectSelected += (defect, action) => DefectSelected(defect, action);
            m_UpdateTimer.Tick += OnUpdateTimerTick;
            LocationChanged += OnLocationChanged;
        }

        private void OnUpdateTimerTick(object sender, EventArgs e)
        {
            DefectQueueControl.UpdateQueue();
            // Shows the count of the whole list, including defects outside the visible range.
            m_NumberOfDefects.Content = DefectQueueControl.DefectList?.Count ?? 0;
        }

        /// <summary>
        /// The last place of the full window is kept in the settings for the next start.
        /// </summary>
        private void OnLocationChanged(object sender, EventArgs e)
        {
            // Skipped while minimized, since VisualMinimize moves the window to its minimized
            // place, and while hidden.
            if (m_VisualMinimized || !IsVisible)
                return;

            m_Settings.LastWindowPosLeft = (int)Left;
            m_Settings.LastWindowPosTop = (int)Top;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelled so the window object is kept and can be shown again.
            e.Cancel = true;
            Hide();
        }

        /// <summary>
        /// Ends the selection of a defect, so live display goes on.
        /// </summary>
        private void Release()
        {
            DefectQueueControl.Clean(true);
            Released();
        }

        public void StartUpdateTimer()
        {
            // Read at each start and at least 1 ms, so a changed interval applies from the next
            // start.
            m_UpdateTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, m_Settings.IntervalInMs));
            m_UpdateTimer.Start();
        }

        public void StopUpdateTimer()
        {
            m_UpdateTimer.Stop();
        }

        /// <summary>
        /// Shrinks the window to the minimized place and width of the settings, without buttons.
        /// A second call while minimized does nothing.
        /// </summary>
        public void VisualMinimize()
        {
            if (m_VisualMinimized)
                return;

            // Set before the window is moved, so the LocationChanged raised by the moves below is
            // not saved.
            m_VisualMinimized = true;
            m_LastWidth = DefectQueueControl.Width;
            m_LastHeight = DefectQueueControl.Height;
            m_Buttons.Visibility = Visibility.Collapsed;
            DefectQueueControl.Width = m_Settings.MinimizedWidth;
            // Keeps the aspect ratio: 800 by 100 with a minimized width of 400 gives 400 by 50;
            // the Max guards a zero width.
            DefectQueueControl.Height = m_LastHeight * m_Settings.MinimizedWidth / Math.Max(1, m_LastWidth);
            Left = m_Settings.MinimizedLeft;
            Top = m_Settings.MinimizedTop;
        }

        /// <summary>
        /// Undoes VisualMinimize at the last saved place; activate also brings the window to the
        /// front.
        /// </summary>
        public void VisualRestore(bool activate)
        {
            if (m_VisualMinimized)
            {
                m_VisualMinimized = false;
                DefectQueueControl.Width = m_LastWidth;
                DefectQueueControl.Height = m_LastHeight;
                m_Buttons.Visibility = Visibility.Visible;
                // Back at the place last saved by OnLocationChanged.
                Left = m_Settings.LastWindowPosLeft;
                Top = m_Settings.LastWindowPosTop;
            }

            if (activate)
                Activate();
        }

        public void Clean(bool clearSelection)
        {
            DefectQueueControl.Clean(clearSelection);
        }

        /// <summary>
        /// Invoke blocks the caller until the control has skipped the defect.
        /// </summary>
        public void SkipNextDefectToBePlaced()
        {
            // Callable from any thread.
            Dispatcher.Invoke(() => DefectQueueControl.SkipNextDefectToBePlaced());
        }
    }
}
