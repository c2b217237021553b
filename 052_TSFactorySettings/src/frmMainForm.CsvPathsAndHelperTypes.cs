using System;
using System.IO;
using System.Windows.Forms;
using NLog;
using System.Collections;

namespace TS_Factory_Settings
{
    public partial class frmMainForm : Form
    {
        // Fetching the current logger class
        private static Logger log = LogManager.GetCurrentClassLogger();

        // Flag which is used to specify if the backup file folder should be used for loading the files
        private static Boolean b_LoadBackup = false;

        // Strings which contain the full name and path of the csv files in the configuration folder
        private static String CSV_Attachments = Path.Combine(ConfigurationFolder, "Artikelliste_Anbauteile.csv");
        /// <summary>
        /// These paths are built once at type initialization from ConfigurationFolder.
        /// </summary>
        private static String CSV_SystemTypes = Path.Combine(ConfigurationFolder, "Artikelliste_SystemTypen.csv");
        private static String CSV_Licenses = Path.Combine(ConfigurationFolder, "Artikelliste_Lizenzen.csv");
        private static String CSV_SystemSizes = Path.Combine(ConfigurationFolder, "Systemgroessen.csv");

        /// <summary>
        /// This class is used to order entries in the license list
        /// </summary>
        private class LicenseComparer : IComparer
        {
            // Column on which to order the list
            private int m_Col;
            // Mode of ordering (ascending or descending)
            private int m_Mode;

            /// <summary>
            /// Constructor for the license comparer class
            /// </summary>
            /// <param name="column">Column on which lines should be ordered</param>
            /// <param name="mode">Ordering mode (ascending or descending)</param>
            public LicenseComparer(int column, int mode)
            {
                this.m_Col = column;
                this.m_Mode = mode;
            }

            /// <summary>
            /// Method which is used for comparing two elements of the licence list against one another
            /// </summary>
            public int Compare(object x, object y)
            {
                // Culture-sensitive string comparison of the column text, so numbers sort as text
                // ("10" before "9"). Both items must be ListViewItems with at least m_Col+1
                // subitems.
                int c = String.Compare(((ListViewItem)x).SubItems[m_Col].Text, ((ListViewItem)y).SubItems[m_Col].Text);

                // Any nonzero mode reverses the order; only zero means ascending.
                if (m_Mode != 0) c *= -1;
                if (c == 0)
                {
                    // Ties in columns 1 or 2 fall back to column 0, so equal rows keep a stable
                    // order by their first column. This fallback ignores the mode, so column 0
                    // stays ascending even when descending.
                    if (m_Col == 1 || m_Col == 2 ) c = String.Compare(((ListViewItem)x).SubItems[0].Text, ((ListViewItem)y).SubItems[0].Text);
                }
                return c;
            }
        }


        private class TSWidth
        {
   
            public string Types { get; set; }
            public string WidthMM { get; set; }

            public bool HasType(string type)
            {
                // Types is split on commas and spaces, so "A, B" gives an empty piece between
                // them, which matches only an empty type. Types must not be null.
                foreach (var t in Types.Split(new[] { ',', ' ' }))
                {
                    if (string.Equals(t.Replace(" ", ""), type, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                return false;
            }

            public int Width
            {
                get
                {
                    int w;
                    // Returns -1 when WidthMM is not an integer, e.g. "12.5" or empty, so callers
                    // can tell invalid widths from real ones.
                    return int.TryParse(WidthMM, out w) ? w : -1;
                }
            }
        }

        /// <summary>
        /// Structure to store cropping paddings for a given camera-analyzer combination
        /// </summary>
        public struct CameraPadding
        {
            public int Left;
            public int Right;
            public int SensorWidth;
        }
    }
}
