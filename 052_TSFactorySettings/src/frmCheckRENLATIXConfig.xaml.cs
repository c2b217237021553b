/*
 * Window that shows two sets of configuration files side by side in two list views. FillLists
 * turns each FileInfo into a ConfigFile holding the file name without its extension. LoadToLV then
 * builds two-column grid views, copies the entries in and calls v_SortList. The OK button closes
 * the window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;

namespace TS_Factory_Settings
{
    public partial class frmCheckRENLATIXConfig : Window
    {
        public List<FileInfo> fi_Config1 = new List<FileInfo>();
        public List<FileInfo> fi_Config2 = new List<FileInfo>();
        List<ConfigFile> configFiles1 = new List<ConfigFile>();
        List<ConfigFile> configFiles2 = new List<ConfigFile>();
        public frmCheckRENLATIXConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call appends to the stored lists and re-adds every stored entry to the views, so a
        /// second call would show the earlier entries twice.
        /// </summary>
        public void FillLists(List<FileInfo> fi1, List<FileInfo> fi2)
        {
            foreach (FileInfo f in fi1)
            {
                ConfigFile cf = new ConfigFile();
                // GetFileNameWithoutExtension drops only the last extension, so app.settings.xml
                // becomes app.settings.
                cf.Name = System.IO.Path.GetFileNameWithoutExtension(f.Name);
                configFiles1.Add(cf);
            }
            foreach (FileInfo f in fi2)
            {
                ConfigFile cf = new ConfigFile();
                cf.Name = System.IO.Path.GetFileNameWithoutExtension(f.Name);
                configFiles2.Add(cf);
            }
            LoadToLV();
        }
        private void LoadToLV()
        {
            // Each call replaces both views with fresh GridViews, so the columns are defined again
            // here.
            GridView gv1 = new GridView();
            lvConfig1.View = gv1;
            GridView gv2 = new GridView();
            lvConfig2.View = gv2;
            gv1.Columns.Add(new GridViewColumn
            {
                Header = "Name",
                DisplayMemberBinding = new Binding("Name")
            });
            gv1.Columns.Add(new GridViewColumn
            {
                Header = "Size",
                DisplayMemberBinding = new Binding("Size")
            });
            gv2.Columns.Add(new GridViewColumn
            {
                Header = "Name",
                DisplayMemberBinding = new Binding("Name")
            });
            gv2.Columns.Add(new GridViewColumn
            {
                Header = "Size",
                DisplayMemberBinding = new Binding("Size")
            });
            // Items are added one by one rather than through ItemsSource, each as a new ConfigFile
            // that copies Name and FileSize.
            foreach (ConfigFile cf in configFiles1)
            {
                lvConfig1.Items.Add(new ConfigFile
                {
                    Name = cf.Name,
                    FileSize = cf.FileSize
                });
            }
            foreach (ConfigFile cf in configFiles2)
            {
                lvConfig2.Items.Add(new ConfigFile
                {
                    Name = cf.Name,
                    FileSize = cf.FileSize
                });
            }
            v_SortList();
        }
        private void v_SortList()
        {
            Color clrYellow = Color.FromRgb(255, 255, 0);
            Color clrRed = Color.FromRgb(255, 0, 0);
            foreach (object item in lvConfig1.Items)
            {
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Row object for both list views; Name holds the file name without its extension.
        /// </summary>
        public class ConfigFile
        {
            public string Name { get; set; }
            public string FileSize { get; set; }
        }
    }
}
