using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ImageUI
{
    /// <summary>
    /// A row of named thumbnails in a panel; a click selects one.
    /// </summary>
    public class ImageSelector
    {
        private const int ThumbWidth = 96;
        private const int ThumbHeight = 72;

        private readonly Panel panel;
        private readonly List<PictureBox> thumbs = new List<PictureBox>();
        private readonly ToolTip toolTip = new ToolTip();

        public ImageSelector(Panel panel)
        {
            this.panel = panel;
            panel.AutoScroll = true;
        }

        /// <summary>
        /// Raised with the index of the newly selected image.
        /// </summary>
        public event Action<int> SelectionChanged;

        /// <summary>
        /// -1 when nothing is selected.
        /// </summary>
        public int SelectedIndex { get; private set; } = -1;

        /// <summary>
        /// Adds a thumbnail at the end and selects it.
        /// </summary>
        public void Add(Bitmap bitmap, string name)
        {
            var thumb = new PictureBox
            {
                Size = new Size(ThumbWidth, ThumbHeight),
                SizeMode = PictureBoxSizeMode.Zoom,
                Image = bitmap,
                Tag = name,
                Padding = new Padding(2)
            };
            toolTip.SetToolTip(thumb, name);
            thumb.Click += (s, e) => Select(thumbs.IndexOf(thumb));
            thumbs.Add(thumb);
            panel.Controls.Add(thumb);
            Select(thumbs.Count - 1);
        }

        /// <summary>
        /// Shows another bitmap for the thumbnail at <paramref name="index"/>.
        /// </summary>
        public void Update(int index, Bitmap bitmap)
        {
            thumbs[index].Image = bitmap;
        }

        /// <summary>
        /// The bitmap of the first thumbnail of that name, else null.
        /// </summary>
        public Bitmap GetImageFromName(string name)
        {
            return thumbs.FirstOrDefault(t => (string)t.Tag == name)?.Image as Bitmap;
        }

        /// <summary>
        /// Removes the selected thumbnail; the one before it (or the first) becomes selected.
        /// Gives the new selected index, -1 when none is left.
        /// </summary>
        public int RemoveSelected()
        {
            if (SelectedIndex < 0)
                return -1;
            panel.Controls.Remove(thumbs[SelectedIndex]);
            thumbs.RemoveAt(SelectedIndex);
            SelectedIndex = thumbs.Count == 0 ? -1 : Math.Max(0, SelectedIndex - 1);
            return SelectedIndex;
        }

        /// <summary>
        /// Lays the thumbnails out, marks the selected one and reports it.
        /// </summary>
        public void UpdateSelection()
        {
            for (var i = 0; i < thumbs.Count; i++)
            {
                thumbs[i].Location = new Point(i * (ThumbWidth + 4) + 2 + panel.AutoScrollPosition.X, 2);
                thumbs[i].BackColor = i == SelectedIndex ? SystemColors.Highlight : SystemColors.Control;
            }
            if (SelectedIndex >= 0)
                SelectionChanged?.Invoke(SelectedIndex);
        }

        public void Select(int index)
        {
            SelectedIndex = index;
            UpdateSelection();
        }
    }
}
