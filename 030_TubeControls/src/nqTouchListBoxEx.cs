using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TubeControls
{
    public delegate void NotifyScrollHandler();

    /// <summary>
    /// Owner-drawn list box for nqCustomListBox. Its scroll position is given in pixels, one item
    /// counting as the font height (the unit the custom scroll bar uses); the list shows from the
    /// item at that position. Changes to Items raise ItemsChanged, scrolling raises NotifyScroll.
    /// </summary>
    public class nqTouchListBoxEx : ListBox
    {
        const int WS_VSCROLL = 0x00200000;

        bool updating;
        bool itemsChangedWhileUpdating;

        public event EventHandler ItemsChanged;
        public event NotifyScrollHandler NotifyScroll;

        [DefaultValue(false)]
        [Description("Scroll up/down after touch/mouse is released.")]
        public bool Inertia { get; set; }

        public int SelectedIndexWithOffset
        {
            get { return SelectedIndex; }
            set { SelectedIndex = value; }
        }

        public new nqExtendedObjectCollection Items
        {
            get { return (nqExtendedObjectCollection)base.Items; }
        }

        protected override ObjectCollection CreateItemCollection()
        {
            return new nqExtendedObjectCollection(this);
        }

        /// <summary>
        /// The custom scroll bar beside the list replaces the list's own.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.Style &= ~WS_VSCROLL;
                return cp;
            }
        }

        public new int TopIndex
        {
            get { return base.TopIndex; }
            set
            {
                base.TopIndex = value;
                OnNotifyScroll();
            }
        }

        /// <summary>
        /// Scroll position in pixels: the top item times the font height.
        /// </summary>
        public int ScrollIndexY
        {
            get { return base.TopIndex * Font.Height; }
        }

        /// <summary>
        /// offset is the negated scroll position (0 or less); the list shows from the item at it.
        /// </summary>
        public void SetScrollPosition(int offset)
        {
            TopIndex = Math.Max(0, -offset) / Font.Height;
        }

        /// <summary>
        /// Moves the negated scroll position by delta pixels (negative scrolls down).
        /// </summary>
        public void UpdateScrollPosition(int delta)
        {
            SetScrollPosition(-ScrollIndexY + delta);
        }

        public void StartUpdate()
        {
            updating = true;
            BeginUpdate();
        }

        /// <summary>
        /// Raises ItemsChanged once for the changes made since StartUpdate.
        /// </summary>
        public void StopUpdate()
        {
            EndUpdate();
            updating = false;
            if (itemsChangedWhileUpdating)
            {
                itemsChangedWhileUpdating = false;
                OnItemsChanged();
            }
        }

        internal void OnItemsChanged()
        {
            if (updating)
            {
                itemsChangedWhileUpdating = true;
                return;
            }
            if (ItemsChanged != null)
                ItemsChanged(this, EventArgs.Empty);
        }

        void OnNotifyScroll()
        {
            if (NotifyScroll != null)
                NotifyScroll();
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < base.Items.Count)
                TextRenderer.DrawText(e.Graphics, GetItemText(base.Items[e.Index]), e.Font, e.Bounds, e.ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }

    /// <summary>
    /// Item collection of nqTouchListBoxEx that tells its list when items are added or removed.
    /// </summary>
    public class nqExtendedObjectCollection : ListBox.ObjectCollection
    {
        readonly nqTouchListBoxEx owner;

        public nqExtendedObjectCollection(nqTouchListBoxEx owner)
            : base(owner)
        {
            this.owner = owner;
        }

        public new int Add(object item)
        {
            int index = base.Add(item);
            owner.OnItemsChanged();
            return index;
        }

        public new void Clear()
        {
            base.Clear();
            owner.OnItemsChanged();
        }
    }
}
