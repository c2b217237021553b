/*
 * Persists a ListView's rows to a JSON file and reads them back, and can also render the rows as
 * plain text. Each row is stored as an array of its subitem texts, first column first, so SaveData
 * and LoadData round-trip through the file path given at construction. Errors in either method are
 * shown in a message box rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace TS_Factory_Settings
{
    public class ListViewDataManager
    {
        private readonly string filePath;
        public ListViewDataManager(string filePath)
        {
            this.filePath = filePath;
        }

        public void SaveData(ListView listView)
        {
            // Each row becomes an array of its subitem texts, and index 0 holds the item's own
            // text.
            var data = new List<object[]>();
            foreach (ListViewItem item in listView.Items)
            {
                var row = new object[item.SubItems.Count];
                for (int i = 0; i < item.SubItems.Count; i++)
                {
                    row[i] = item.SubItems[i].Text;
                }
                data.Add(row);
            }
            try
            {
                var json = JsonConvert.SerializeObject(data, Formatting.Indented);
                File.WriteAllText(filePath, json);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occurred while saving data: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public string GetAllDataAsString(ListView listView)
        {
            var lines = new List<string>();

            foreach (ListViewItem item in listView.Items)
            {
                var row = new StringBuilder();
                for (int i = 0; i < item.SubItems.Count; i++)
                {
                    row.Append(item.SubItems[i].Text);
                    // The separator goes only between cells, so cells "A", "B", "C" give "A, B, C"
                    // with no trailing comma.
                    if (i < item.SubItems.Count - 1)
                    {
                        row.Append(", ");
                    }
                }
                lines.Add(row.ToString());
            }

            return string.Join(Environment.NewLine, lines);
        }

        public void LoadData(ListView listView)
        {
            // A missing file leaves the current rows unchanged instead of clearing them.
            if (!File.Exists(filePath))
            {
                return;
            }

            try
            {
                var json = File.ReadAllText(filePath);
                // Clearing comes after the file read, so a read error keeps the current rows, but
                // a later parse error leaves the list empty.
                listView.Items.Clear();
                var data = JsonConvert.DeserializeObject<List<object[]>>(json);
                foreach (var row in data)
                {
                    // The first stored cell becomes the item text and the rest become subitems, in
                    // the order SaveData wrote them.
                    var item = new ListViewItem(row[0].ToString());
                    for (int i = 1; i < row.Length; i++)
                    {
                        item.SubItems.Add(row[i].ToString());
                    }
                    listView.Items.Add(item);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occurred while loading data: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

    }
}
