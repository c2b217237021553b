namespace TubeLog
{
    using System.Windows.Forms;

    /// <summary>
    /// Tells the user about a problem the program works around; the text also goes to the log.
    /// </summary>
    public static class nqShowMessage
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public static void Show(string message)
        {
            log.Warn(message);
            MessageBox.Show(message);
        }
    }
}
