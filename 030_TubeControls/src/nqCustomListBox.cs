/*
 * User control pairing an nqTouchListBoxEx with an nqVScrollBar and keeping their positions in
 * step in pixel units, one item being RangeScale (the list box font height) pixels. List box
 * events for item changes, scroll notification, selection change and the wheel update the bar
 * through Win32 scroll info, while the bar's YScroll events move the list through
 * SetScrollPosition. lockListBoxScroll is set while the bar drives the list, so the list's own
 * scroll notifications do not feed back into the bar. m_nVScrollPos carries the last position
 * across SetupScrollbars rebuilds, and most public members forward straight to the inner list box.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using WindowsApi;
using System.Security.Permissions;

namespace TubeControls
{
    public partial class nqCustomListBox : UserControl
    {
        #region members

        /// <summary>
        /// Last scroll position in pixels; SetupScrollbars reuses it so a range rebuild keeps the
        /// current position.
        /// </summary>
        UInt32 m_nVScrollPos;
        /// <summary>
        /// Pixel offset at which the last page of items is reached, used to scale page clicks in
        /// vScrollBar_Scroll.
        /// </summary>
        UInt32 m_nVScrollMax;
        /// <summary>
        /// Extra pixel range from a partial bottom row when IntegralHeight is off; zero otherwise.
        /// </summary>
        int m_hAdd;

        #endregion

        #region Constructor

        public nqCustomListBox()
            : base()
        {
            InitializeComponent();
            this.vScrollBar.YScroll += new YScrollHandler(vScrollBar_Scroll);
            this.listBox.ItemsChanged += new EventHandler(listBox_ItemsChanged);
            this.listBox.NotifyScroll += new NotifyScrollHandler(listBox_NotifyScroll);
            this.listBox.SelectedIndexChanged += new EventHandler(listBox_SelectedIndexChanged);
            this.listBox.MouseWheel += new MouseEventHandler(listBox_MouseWheel);
        }
        #endregion

        void listBox_MouseWheel(object sender, MouseEventArgs e)
        {
            // Wheel deltas come in steps of 120 per notch. Example: Delta -120 gives 1, so the
            // list moves by -LargeChange, one page; deltas smaller than 120 in size round to zero.
            int numberOfTextLinesToMove = -e.Delta / 120;
            listBox.UpdateScrollPosition(-numberOfTextLinesToMove * vScrollBar.LargeChange);
        }
        bool lockListBoxScroll = false;

        void listBox_NotifyScroll()
        {
            // Skipped while vScrollBar_Scroll is moving the list, so the bar is not rewritten in
            // the middle of its own scroll.
            if (!lockListBoxScroll)
                UpdateVScroller();
        }

        protected override void DestroyHandle()
        {
            base.DestroyHandle();
        }

        void UpdateVScroller()
        {
            nqWinApi.SCROLLINFO si = nqWinApi.SCROLLINFO.CreateNew();
            si.fMask = nqWinApi.ScrollInfoMask.SIF_ALL;
            // Reads the bar's current info first so nMax is available for clamping.
            nqWinApi.GetScrollInfo(this.vScrollBar.Handle, nqWinApi.SBOrientation.SB_CTL, ref si);

            // The list's ScrollIndexY becomes the new position, clamped to 0..nMax before it is
            // written to both the managed Value and the native scroll info.
            si.nPos = listBox.ScrollIndexY;
            if (si.nPos < 0) si.nPos = 0;
            if (si.nPos > si.nMax) si.nPos = si.nMax;

            si.fMask = nqWinApi.ScrollInfoMask.SIF_POS;
            this.vScrollBar.Value = si.nPos;

            nqWinApi.SetScrollInfo(this.vScrollBar.Handle, nqWinApi.SBOrientation.SB_CTL, ref si, true);

            m_nVScrollPos = (UInt32)si.nPos;
        }

        void listBox_Scroll()
        {
            UpdateVScroller();
        }

        void listBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateVScroller();
        }

        /// <summary>
        /// Pixels per item; scroll values are multiples of it plus m_hAdd.
        /// </summary>
        protected int RangeScale
        {
            get { return listBox.Font.Height; }
        }

        void listBox_ItemsChanged(object sender, EventArgs e)
        {
            this.SetupScrollbars();
        }

        private void SetupScrollbars()
        {
            nqWinApi.SCROLLINFO si = nqWinApi.SCROLLINFO.CreateNew();

            int overallElements = listBox.Items.Count;
            int overallElementsScrollable = listBox.Items.Count;
            int nClientHeight = listBox.ClientSize.Height;
            int nClientWidth = listBox.ClientSize.Width;

            int itemHeight = listBox.Font.Height;

            // Whole rows that fit, capped at the item count: 200 pixels with 13-pixel rows gives
            // 15.
            int visibleElements = Math.Min((int)Math.Floor((double)nClientHeight / (double)itemHeight), overallElements);

            // for listboxes there could exist an additional pixel range controlled via solefly nonsensically programmed
            // IntegralHeight logic:
            m_hAdd = 0;

            if (!listBox.IntegralHeight)
            {
                // Height rounded down to whole rows, minus the full height, minus one, so the
                // result is always -1 or less and one extra scrollable element is always added.
                // Example with 13-pixel fonts: 195 - 200 - 1 = -6.
                m_hAdd = (listBox.ClientSize.Height / Font.Height) * Font.Height - listBox.ClientSize.Height - 1;

                if (m_hAdd != 0)
                {
                    overallElementsScrollable++;
                }
            }


            si.fMask = nqWinApi.ScrollInfoMask.SIF_ALL;

            // Continuing the example with 40 items: nPage = 13 * 15 = 195 and nMax = 13 * (41 - 1)
            // - 6 = 514.
            si.nPage = (UInt32)(RangeScale * visibleElements);
            int nRange = RangeScale;
            si.nMin = 0;
            si.nMax = RangeScale * Math.Max(0, overallElementsScrollable - 1) + m_hAdd;

            si.nPos = (int)m_nVScrollPos;

            // Clamping keeps the previous position valid when the list has shrunk.
            if (si.nPos < si.nMin) si.nPos = si.nMin;
            if (si.nPos > si.nMax) si.nPos = si.nMax;

            si.nTrackPos = si.nPos;

            // The managed scroll bar properties get the same values before the native info is
            // written.
            vScrollBar.SmallChange = RangeScale;
            vScrollBar.Minimum = 0;
            vScrollBar.Maximum = si.nMax;
            vScrollBar.Value = si.nPos;
            vScrollBar.LargeChange = (int) si.nPage;

            // The ItemHeight property returns the height of the first item in the ListBox.
            // Since the ItemHeight property can be changed, the height returned from the 
            // ItemHeight property may differ from the height of other items in the list. 


            nqWinApi.SetScrollInfo(vScrollBar.Handle, nqWinApi.SBOrientation.SB_CTL, ref si, true);

            // Example: 13 * (40 - 15) = 325 pixels.
            m_nVScrollMax = (UInt32)(RangeScale * (overallElements - visibleElements));
        }

        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);

            // The visible row count depends on the client height, so the range is rebuilt on every
            // resize.
            SetupScrollbars();

        }

        protected override void WndProc(ref Message m)
        {
            // After base handling of WM_SIZE the children are laid out by hand: the list fills the
            // height, the bar is two pixels taller and pinned to the right edge, matching its -1
            // top offset from the designer, and the list width takes the remaining space.
            if (m.Msg == (int)nqWinApi.WindowsMessage.WM_SIZE)
            {
                base.WndProc(ref m);

                this.SuspendLayout();

                listBox.Height = this.Height;
                vScrollBar.Height = this.Height + 2;
                vScrollBar.Left = this.Width - vScrollBar.Width;

                this.PerformLayout();
                listBox.Width = this.Width - vScrollBar.Width;

                this.ResumeLayout(true);
            }
            else
                base.WndProc(ref m);
        }

        [DefaultValue(false)]
        [Description("Scroll up/down after touch/mouse is released.")]
        public bool Inertia
        {
            get
            {
                return this.listBox .Inertia ;
            }
            set
            {
                listBox.Inertia = value;
            }
        }

        /// <summary>
        /// Maps each scroll code to a new pixel position, clamps it to 0..nMax, stores it in
        /// m_nVScrollPos, updates the native bar and moves the list by the negated position.
        /// SB_ENDSCROLL returns without changes, codes not listed keep the position already in si,
        /// and the finally block clears the lock on every path.
        /// </summary>
        private void vScrollBar_Scroll(nqWinApi.SBCode sbCode, short nPos, nqWinApi.SCROLLINFO si, Message m, double yPart)
        {
            try
            {
                lockListBoxScroll = true;
                switch (sbCode)
                {
                    case nqWinApi.SBCode.SB_RIGHT: si.nPos = si.nMax; break;
                    case nqWinApi.SBCode.SB_LEFT: si.nPos = 0; break;
                    case nqWinApi.SBCode.SB_PAGEUP:
                    case nqWinApi.SBCode.SB_PAGEDOWN:
                        // Page clicks scale yPart over m_nVScrollMax: yPart 0.5 with 325 and
                        // m_hAdd -6 gives 156 after truncation.
                        si.nPos = (int)(yPart * m_nVScrollMax + m_hAdd);
                        break;
                    case nqWinApi.SBCode.SB_THUMBPOSITION:
                    case nqWinApi.SBCode.SB_THUMBTRACK: si.nPos = nPos; break;
                    case nqWinApi.SBCode.SB_ENDSCROLL: return;
                }

                if (si.nPos < 0) si.nPos = 0;

                if (si.nPos > si.nMax) si.nPos = si.nMax;

                m_nVScrollPos = (UInt32)si.nPos;

                si.fMask = nqWinApi.ScrollInfoMask.SIF_POS;
                nqWinApi.SetScrollInfo(vScrollBar.Handle, nqWinApi.SBOrientation.SB_CTL, ref si, true);

                // Only page codes copy the position to the managed Value here.
                if (sbCode == nqWinApi.SBCode.SB_PAGEDOWN || sbCode == nqWinApi.SBCode.SB_PAGEUP)
                    this.vScrollBar.Value = si.nPos;

                // The list takes the position as a negative offset.
                listBox.SetScrollPosition(-si.nPos);
            }
            finally
            {
                lockListBoxScroll = false;
            }
        }

        /// <summary>
        /// Handlers are attached to the inner list box, so they receive it as sender.
        /// </summary>
        public event EventHandler SelectedIndexChanged
        {
            add { this.listBox.SelectedIndexChanged += value; }
            remove { this.listBox.SelectedIndexChanged -= value; }
        }

        public nqExtendedObjectCollection Items
        {
            get { return this.listBox.Items; }
        }

        public ListBox.SelectedObjectCollection SelectedItems
        {
            get { return this.listBox.SelectedItems; }
        }

        public ListBox.SelectedIndexCollection SelectedIndices
        {
            get { return this.listBox.SelectedIndices; }
        }


        public virtual int ItemHeight
        {
            get { return this.listBox.ItemHeight; }
            set { this.listBox.ItemHeight = value; }
        }

        public bool IntegralHeight
        {
            get { return this.listBox.IntegralHeight; }
            set { this.listBox.IntegralHeight = value; }
        }

        public int HorizontalExtent
        {
            get { return this.listBox.HorizontalExtent; }
            set { this.listBox.HorizontalExtent = value; }
        }

        public bool FormattingEnabled
        {
            get { return this.listBox.FormattingEnabled; }
            set { this.listBox.FormattingEnabled = value; }
        }

        public int TopIndex
        {
            get { return this.listBox.TopIndex; }
            set { this.listBox.TopIndex = value; }
        }

        public int SelectedIndex
        {
            get { return this.listBox.SelectedIndex; }
            set { this.listBox.SelectedIndex = value; }
        }

        public object SelectedItem
        {
            get { return this.listBox.SelectedItem; }
            set { this.listBox.SelectedItem = value; }
        }

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                // Acts only on a real change; reruns SetupScrollbars because m_hAdd depends on
                // this control's Font height.
                if (value != base.Font)
                {
                    base.Font = value;
                    SetupScrollbars();
                }
            }
        }

        /// <summary>
        /// Hides the base Size, so the extra invalidate and range rebuild happen only when it is
        /// set through an nqCustomListBox reference.
        /// </summary>
        public new Size Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                if (value != base.Size)
                {
                    base.Size = value;
                    this.Invalidate();
                    SetupScrollbars();
                }
            }
        }

        protected override Size SizeFromClientSize(Size clientSize)
        {
            return base.SizeFromClientSize(clientSize);
        }

        /// <summary>
        /// Pair with EndUpdate; they map to the inner list box's StartUpdate and StopUpdate.
        /// </summary>
        public void BeginUpdate()
        {
            this.listBox.StartUpdate();
        }

        public void EndUpdate()
        {
            this.listBox.StopUpdate();
        }


    }
}
