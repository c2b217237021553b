using System.Windows.Forms;
using TubeSystem;

namespace Brilato.Core
{
    /// <summary>
    /// Message box of the application; a top-most box stays above every other window.
    /// </summary>
    public static class nqMessageBox
    {
        public enum nqMessageBoxButton
        {
            OK,
            YesNo
        }

        public static DialogResult Show(string message, nqMessageBoxButton buttons, bool topMost = false)
        {
            var boxButtons = buttons == nqMessageBoxButton.YesNo ? MessageBoxButtons.YesNo : MessageBoxButtons.OK;
            return topMost ? nqTopMostMessageBox.Show(message, boxButtons) : MessageBox.Show(message, string.Empty, boxButtons);
        }
    }
}
