using System.Windows.Forms;

namespace TubeControls
{
    public static class HelperMethods
    {
        /// <summary>
        /// Shows the form as a modal dialog and returns how it was closed.
        /// </summary>
        public static DialogResult ShowModal(Form form)
        {
            return form.ShowDialog();
        }
    }
}
