using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;
using JalbeNix.ServiceRegistry;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;

namespace Brilato.Core.Services
{
    /// <summary>
    /// Status messages of a program: popup questions and notes (small top-most windows with OK
    /// and Cancel as asked) on the dispatcher of the thread that created the service. A program
    /// with a status display overrides the status text and activity members; by default the text
    /// is only kept.
    /// </summary>
    public class PopupMessageService : IStatusMessageService
    {
        protected readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;
        private readonly Dictionary<MessageHandle, (Form form, Label label)> m_Popups = new Dictionary<MessageHandle, (Form, Label)>();
        private int m_LastHandle;

        public PopupMessageService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.StatusMessage;

        public virtual string Text { get; protected set; } = string.Empty;

        public virtual void SetText(string s, int durationSeconds)
        {
            Text = s;
        }

        public virtual void Reset(bool force = false)
        {
            Text = string.Empty;
        }

        public virtual void SetActivityStatus(ActivityStatus activity)
        {
        }

        public virtual void ResetActivityStatus()
        {
        }

        /// <summary>
        /// OK runs onConfirm (when CanConfirm allows it), Cancel runs onCancel; both close the
        /// popup. With Auto the buttons follow the actions given; with None the popup has no
        /// buttons and stays until it is closed.
        /// </summary>
        public MessageHandle PopupMessage(string text, Action onConfirm = null, Action onCancel = null, Func<bool> CanConfirm = null,
            MessageButtons buttons = MessageButtons.Auto, InteractionWindowStatus status = default(InteractionWindowStatus), MessageDisabled messageDisabled = null, bool ownDispatcher = false)
        {
            if (buttons == MessageButtons.Auto)
            {
                buttons = MessageButtons.Ok | (onCancel != null ? MessageButtons.Cancel : MessageButtons.None);
            }
            var handle = (MessageHandle)(++m_LastHandle);
            m_dispatcher.Invoke(() =>
            {
                var form = new Form { Text = status.ToString(), TopMost = true, FormBorderStyle = FormBorderStyle.FixedDialog, AutoSize = true, StartPosition = FormStartPosition.CenterScreen };
                var label = new Label { Text = text, AutoSize = true, MaximumSize = new Size(500, 0), Dock = DockStyle.Top, Padding = new Padding(10) };
                var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
                if (buttons.HasFlag(MessageButtons.Cancel))
                {
                    var cancel = new Button { Text = "Cancel" };
                    cancel.Click += (s, e) => { CloseMessage(handle); onCancel?.Invoke(); };
                    panel.Controls.Add(cancel);
                }
                if (buttons.HasFlag(MessageButtons.Ok))
                {
                    var ok = new Button { Text = "OK" };
                    ok.Click += (s, e) =>
                    {
                        if (CanConfirm == null || CanConfirm())
                        {
                            CloseMessage(handle);
                            onConfirm?.Invoke();
                        }
                    };
                    panel.Controls.Add(ok);
                }
                form.Controls.Add(label);
                form.Controls.Add(panel);
                m_Popups[handle] = (form, label);
                form.FormClosed += (s, e) => m_Popups.Remove(handle);
                form.Show();
            });
            return handle;
        }

        public bool ChangeMessage(MessageHandle message, string text)
        {
            return (bool)m_dispatcher.Invoke(new Func<bool>(() =>
            {
                if (!m_Popups.TryGetValue(message, out var popup))
                {
                    return false;
                }
                popup.label.Text = text;
                return true;
            }));
        }

        public void CloseMessage(MessageHandle handle)
        {
            m_dispatcher.Invoke(() =>
            {
                if (m_Popups.TryGetValue(handle, out var popup))
                {
                    m_Popups.Remove(handle);
                    popup.form.Close();
                }
            });
        }
    }
}
