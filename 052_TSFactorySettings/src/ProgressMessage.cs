/*
 * Shows a tool window with a centred label on the calling UI thread and keeps it painted while the
 * caller blocks that thread. ChangeMessage updates the text in place, and Dispose waits out the
 * minimum display time before it closes the window, so the class fits a using block around a long
 * synchronous step.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace TS_Factory_Settings
{
    /// <summary>
    /// A small window showing what a long step is doing; it stays at least the given time (ms)
    /// and closes when disposed.
    /// </summary>
    internal class ProgressMessage : IDisposable
    {
        private readonly Form m_Form = new Form();
        private readonly Label m_Label = new Label();
        /// <summary>
        /// The stopwatch starts when the object is created, so the minimum time counts from
        /// construction.
        /// </summary>
        private readonly Stopwatch m_Shown = Stopwatch.StartNew();
        private readonly int m_MinimumTime;

        public ProgressMessage(string message, int minimumTime)
        {
            m_MinimumTime = minimumTime;
            m_Form.Text = AppDomain.CurrentDomain.FriendlyName;
            m_Form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            m_Form.StartPosition = FormStartPosition.CenterScreen;
            m_Form.ClientSize = new Size(500, 60);
            m_Label.Dock = DockStyle.Fill;
            m_Label.TextAlign = ContentAlignment.MiddleCenter;
            m_Form.Controls.Add(m_Label);
            m_Form.Show();
            ChangeMessage(message);
        }

        public void ChangeMessage(string message)
        {
            m_Label.Text = message;
            m_Form.Refresh();
            // DoEvents handles the pending window messages so the new text appears while the
            // caller keeps the thread busy.
            Application.DoEvents();
        }

        public void Dispose()
        {
            // For example, with minimumTime 1500 and 400 ms gone, this sleeps 1100 ms on the UI
            // thread. Once the time is already past, left is zero or negative and there is no
            // sleep.
            int left = m_MinimumTime - (int)m_Shown.ElapsedMilliseconds;
            if (left > 0)
                Thread.Sleep(left);
            m_Form.Close();
            m_Form.Dispose();
        }
    }
}
