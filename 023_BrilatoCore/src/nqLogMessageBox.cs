/*
 * Shows a Windows Forms message box and writes the same text to the NLog logger of this class
 * before the box opens.
 */
using System;
using System.Windows.Forms;
using NLog;

namespace Brilato.Core
{
    /// <summary>
    /// Message box whose text also goes to the log.
    /// </summary>
    public static class nqLogMessageBox
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public enum nqMessageBoxButtons
        {
            OK
        }

        public static DialogResult Show(string text, nqMessageBoxButtons buttons)
        {
            // Logged as a warning; buttons is not read, and the box always has OK and no caption.
            log.Warn(text);
            return MessageBox.Show(text, string.Empty, MessageBoxButtons.OK);
        }

        public static DialogResult ShowException(Exception exception, string caption)
        {
            log.Error(exception, caption);
            return MessageBox.Show(exception.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
