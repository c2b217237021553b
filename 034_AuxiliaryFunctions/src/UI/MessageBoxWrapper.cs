namespace AuxiliaryFunctions.UI
{
    /// <summary>
    /// Shows a Windows Forms message box; its own enums carry the Windows Forms values, so callers
    /// need no reference to Windows Forms.
    /// </summary>
    public static class MessageBoxWrapper
    {
        public enum MessageBoxButtons
        {
            OK = 0,
            RetryCancel = 5
        }

        public enum MessageBoxIcon
        {
            Error = 16
        }

        public enum DialogResult
        {
            Cancel = 2
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return (DialogResult)System.Windows.Forms.MessageBox.Show(text, caption,
                (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon);
        }

        /// <summary>
        /// With topMost the box is shown on top of all windows.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, bool topMost)
        {
            return (DialogResult)System.Windows.Forms.MessageBox.Show(text, caption,
                (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon,
                System.Windows.Forms.MessageBoxDefaultButton.Button1,
                topMost ? System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly : 0);
        }
    }
}
