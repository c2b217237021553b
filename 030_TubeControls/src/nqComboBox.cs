/*
 * Combo box that shows its text in a 12-point font while closed and switches to a 30-point font
 * while the list is open, widening itself for the drop-down and restoring the collapsed width when
 * it closes. OnDropDown saves the width in widthWhenCollapsed and OnDropDownClosed puts it back,
 * so the two overrides work as a pair. Items can be plain strings or
 * nqLocalizedDictionaryEntry<string> wrappers, and SelectedKey reads or selects by string or by
 * key depending on Localizable. BeginSetup and EndSetup bracket bulk changes during which
 * SelectedIndexChanged is not raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace TubeControls
{
    public partial class nqComboBox : ComboBox
    {
        #region Constructor
        public nqComboBox()
            : base()
        {
            // mClosedFont comes from a field initializer, so it already exists here and is applied
            // before the designer code runs.
            base.Font = mClosedFont;
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// When true, OnDropDown also widens the control to fit the widest item text measured in
        /// the open font.
        /// </summary>
        public bool ExpandWidthOnDropDown;
        /// <summary>
        /// Width saved at drop-down time so OnDropDownClosed can restore it.
        /// </summary>
        private int widthWhenCollapsed;

        /// <summary>
        /// Pair with EndSetup; until then OnSelectedIndexChanged skips the base call, so selection
        /// changes made while filling the box reach no subscribers.
        /// </summary>
        public void BeginSetup()
        {
            mIsSetup = true;
        }
        public void EndSetup()
        {
            mIsSetup = false;
        }
        protected bool mIsSetup = false;

        /// <summary>
        /// Wraps each pair in an nqLocalizedDictionaryEntry&lt;string&gt; and adds them all in one
        /// AddRange, in the dictionary's enumeration order; an empty dictionary adds nothing.
        /// </summary>
        public void Items_AddLocalizedRange(Dictionary<string, string> keyNames)
        {
            object[] temp = new object[keyNames.Count];
            int i = 0;
            foreach (KeyValuePair<String, String> keyName in keyNames)
            {
                temp[i] = new nqLocalizedDictionaryEntry<string>(keyName);
                i++;
            }
            base.Items.AddRange(temp);
        }

        [
        Description("Determines if this combobox supports per entry localization via XML file. If localization is enabled, entries are/should be of type LocalizedDictionaryEntry."),
        DefaultValue(false)
        ]
        public bool Localizable
        {
            get { return mLocalizable; }
            set { mLocalizable = value; }
        }
        /// <summary>
        /// Only consulted by SelectedKey; setting it does not convert existing items.
        /// </summary>
        private bool mLocalizable = false;


        // Falls das SelectedItem ein LocalizedDictionaryEntry-Item ist, wird
        // der Key dieses Items zurückgegeben.

        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        DefaultValue(null)
        ]
        public string SelectedKey
        {
            // Unlocalized: an entry yields its Key and anything else is cast to string, so no
            // selection gives null. Localized: null when nothing is selected, otherwise the
            // entry's Key.
            get
            {
                if (!mLocalizable)
                {
                    if (this.SelectedItem is nqLocalizedDictionaryEntry<string>)
                        return (base.SelectedItem as nqLocalizedDictionaryEntry<string>).Key;

                    return (string)base.SelectedItem;
                }
                else
                {
                    if (base.SelectedItem == null)
                        return null;
                    return (base.SelectedItem as nqLocalizedDictionaryEntry<string>).Key;
                }
            }
            set
            {
                if (!mLocalizable)
                {
                    // A string first item marks a plain string list, so IndexOf selects by value;
                    // an unknown value gives -1 and clears the selection.
                    if (Items.Count > 0 && Items[0] is string)
                    {
                        int idx = Items.IndexOf(value);
                        if (this.SelectedIndex != idx)
                            this.SelectedIndex = idx;
                    }
                    else
                    {
                        // Scans every item without stopping, so with duplicate keys the last match
                        // is selected; when no key matches, the selection stays as it was.
                        for (int i = 0; i < Items.Count; i++)
                        {
                            if ((Items[i] as nqLocalizedDictionaryEntry<string>).Key == value)
                            {
                                // SelectedIndex is written only when it differs from the matched
                                // index.
                                if (this.SelectedIndex != i)
                                    this.SelectedIndex = i;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if ((Items[i] as nqLocalizedDictionaryEntry<string>).Key == value)
                        {
                            if (this.SelectedIndex != i)
                                this.SelectedIndex = i;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Hides Font from the designer and from outside callers, so the closed/open font pair set
        /// by this class decides the text size.
        /// </summary>
        [
        Browsable(false)
        ,EditorBrowsable(EditorBrowsableState.Never)
        ,DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        new protected System.Drawing.Font Font
        {
            get { return base.Font;}
            set { base.Font = value;}
        }
        protected override void OnDropDown(EventArgs e)
        {
            widthWhenCollapsed = this.Width;

            // Int32.MaxValue means no limit unless the parent-window check below supplies one.
            int maximumWidth = Int32.MaxValue;

            // Scales the current width by the open/closed font size ratio: with 30 and 12 points,
            // a 100-pixel box asks for 250 pixels.
            int desiredWidth = (int)(mOpenFont.Size / mClosedFont.Size * this.Width);

            if (ExpandWidthOnDropDown)
            {
                if (this.Items.Count > 0)
                {
                    List<string> strings = new List<string>();
                    foreach (var item in this.Items)
                    {
                        // Null items are measured as empty text.
                        strings.Add(item == null ? "" : item.ToString());
                    }

                    desiredWidth = System.Math.Max(desiredWidth,
                                                   strings.Select(s => TextRenderer.MeasureText(s, mOpenFont).Width).Max());
                }
            }

            if (limitDropDownWidthToParentWindowWidth)
            {
                int? rightEdgeOfParentLayoutContainer = GetMaximumWidth(this);
                if (rightEdgeOfParentLayoutContainer != null)
                {
                    maximumWidth = (int)rightEdgeOfParentLayoutContainer;
                }
            }

            // Example: a desired 250 with 180 pixels left before the form's edge gives a width of
            // 180.
            Width = System.Math.Min(maximumWidth, desiredWidth);

            // The font switches after the width is set; BringToFront lets the widened control draw
            // over siblings it now overlaps.
            base.Font = mOpenFont;
            this.BringToFront();
            base.OnDropDown(e);
        }
        /// <summary>
        /// Sums the Left offsets of the control and each ancestor up to the first Form and returns
        /// that form's Width minus the sum, the room from the control's left edge to the form's
        /// right edge. Example: Left 20 inside a panel at Left 30 in a 400-pixel form gives 350.
        /// With no Form ancestor the summed offset itself is returned.
        /// </summary>
        public int? GetMaximumWidth(Control control)
        {
            Control parent = control.Parent;

            int width = control.Left;
            while (parent != null)
            {
                if (parent is Form)
                    return parent.Width - width;
                width += parent.Left;
                parent = parent.Parent;
            }
            return width;
        }
        [
        Description("Determines if the width of the drop down ares of the combobox should be limited to the width of the parent window."),
        DefaultValue(false)
        ]
        public bool LimitDropDownWidthToParentWindowWidth
        {
            get { return this.limitDropDownWidthToParentWindowWidth; }

            set { this.limitDropDownWidthToParentWindowWidth = value; }
        }

        bool limitDropDownWidthToParentWindowWidth = false;

        /// <summary>
        /// Restores the closed font and the width saved in OnDropDown.
        /// </summary>
        protected override void OnDropDownClosed(EventArgs e)
        {
            base.Font = mClosedFont;
            this.Width = this.widthWhenCollapsed;
            base.OnDropDownClosed(e);
        }
        protected override void OnCreateControl()
        {
            // Re-applies the closed font when the control is created.
            base.Font = mClosedFont;
            base.OnCreateControl();
        }
        /// <summary>
        /// While mIsSetup is set, the base call is skipped, so SelectedIndexChanged is not raised.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if(!mIsSetup)
            {
                base.OnSelectedIndexChanged(e);
            }
        }

        /// <summary>
        /// Both fonts share one family; their point sizes set the width ratio used in OnDropDown.
        /// </summary>
        private const string mFontName = "Microsoft Sans Serif";
        Font mClosedFont = new Font(mFontName, 12, FontStyle.Regular);
        Font mOpenFont = new Font(mFontName, 30, FontStyle.Regular);
    }
}
