/*
 * A borderless, topmost on-screen number pad that edits the text of one text box and hands the
 * result back in one of two ways. The static GetIntFromNumericalKeyboard and
 * GetDoubleFromNumericalKeyboard show it modally, then parse the text with the invariant culture
 * once OK closes the dialog; they return null on cancel or on text that does not parse.
 * OpenNumBlock instead shows it modelessly with a target window handle. That nonzero handle is
 * what lets OK send the value as keystrokes, ESC close the form, and the background drag the form.
 * Digit, point and minus buttons rewrite the text directly, while the arrow buttons step the
 * parsed value and let ValueChanged subscribers replace the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.InteropServices;

namespace TubeControls
{
    public partial class nqNumKeyboard : Form
    {
        #region parameters
        /// <summary>
        /// Backing flag for arrow visibility; the setter applies it to both arrow buttons at once,
        /// so the property can only be set after InitializeComponent has created them.
        /// </summary>
        private bool showUpDownArrows;
        public bool ShowUpDownArrows
        {
            get { return showUpDownArrows; }
            set
            {
                showUpDownArrows = value;
                ChangeUpDownArrowsVisibility();
            }
        }

        private void ChangeUpDownArrowsVisibility()
        {
            butUp.Visible = butDown.Visible = showUpDownArrows;
        }

        /// <summary>
        /// Step that the up arrow adds and the down arrow subtracts; in integer mode ChangeValue
        /// truncates it with a cast, so 2.7 steps by 2 and 0.5 steps by 0.
        /// </summary>
        private decimal upDownChange = 1;
        public decimal UpDownChange
        {
            get { return upDownChange; }
            set { upDownChange = value; }
        }

        /// <summary>
        /// Selects which parser ChangeValue uses; any other value makes the arrow buttons do
        /// nothing.
        /// </summary>
        [DefaultValue(nqValueType.Integer)]
        public nqValueType ValueType
        {
            get { return mValueType; }
            set
            {
                mValueType = value;
            }
        }

        nqValueType mValueType = nqValueType.Integer;
        /// <summary>
        /// Handle of the window that receives typed values; IntPtr.Zero means dialog mode, where OK
        /// and ESC close the form only through their DialogResult and the form cannot be dragged.
        /// </summary>
        IntPtr KeyDestination = IntPtr.Zero;
        #endregion parameters
        #region GetInt/DoubleFromNumericalKeyboard methods
        #region public static int? GetIntFromNumericalKeyboard(string currentValueAsString = null, bool aShowUpDownArrows = false, ValueEventHandler valueChanged = null)
        /// <param name="aShowUpDownArrows">If true then up and down arrows will be shown to the right side of number display</param>
        public static int? GetIntFromNumericalKeyboard(string currentValueAsString = null, bool aShowUpDownArrows = false, ValueEventHandler valueChanged = null)
        {
            int? ret = null;
            int val;
            // Built with no target handle, so nothing is sent as keystrokes and the buttons'
            // DialogResult values decide what ShowModal returns.
            var frm = new nqNumKeyboard(nqValueType.Integer, aShowUpDownArrows, currentValueAsString, IntPtr.Zero);
            // Lets the caller adjust or replace each up/down result before it is displayed.
            frm.ValueChanged += valueChanged;
            // Parsing uses the invariant culture, matching the '.' the point button inserts; text
            // such as "12.5", or empty text, fails int.TryParse and yields null.
            if (HelperMethods.ShowModal(frm) == DialogResult.OK && int.TryParse(frm.txbTextDisplay.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out val))
            {
                ret = val;
            }
            frm.Dispose();
            return ret;
        }
        #endregion
        #region public static double? GetDoubleFromNumericalKeyboard(string currentValueAsString = "")
        public static double? GetDoubleFromNumericalKeyboard(string currentValueAsString = "")
        {
            double? ret = null;
            double val;
            // Arrows are always hidden here, and no ValueChanged handler can be attached.
            using (nqNumKeyboard frm = new nqNumKeyboard(nqValueType.FloatPoint, false, currentValueAsString, IntPtr.Zero))
                if (HelperMethods.ShowModal(frm) == DialogResult.OK && double.TryParse(frm.txbTextDisplay.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                {
                    ret = val;
                }
            return ret;
        }
        #endregion
        #endregion GetInt/DoubleFromNumericalKeyboard methods

        /// <summary>
        /// Initializes the nqNumKeyboard
        /// </summary>
        private nqNumKeyboard(nqValueType aValueType, bool aShowUpDownArrows, string currentValueAsString, IntPtr keyDest)
        {
            this.InitializeComponent();

            ValueType = aValueType;
            ShowUpDownArrows = aShowUpDownArrows;
            // Null or whitespace-only start values become empty; the whole text is then selected
            // so that the first key press replaces it instead of appending.
            txbTextDisplay.Text = string.IsNullOrWhiteSpace(currentValueAsString) ? string.Empty : currentValueAsString;
            txbTextDisplay.SelectionStart = 0;
            txbTextDisplay.SelectionLength = txbTextDisplay.Text.Length;
            ChangeUpDownArrowsVisibility();
            KeyDestination = keyDest;


            ActiveControl = txbTextDisplay;

        }

        #region event ValueChanged public event ValueEventHandler ValueChanged;
        public event ValueEventHandler ValueChanged;
        #endregion



        private void butLet1_Click(object sender, EventArgs e)
        {
            AppendOrInsert("1");
        }

        private void butLet2_Click(object sender, EventArgs e)
        {
            AppendOrInsert("2");
        }

        private void butLet3_Click(object sender, EventArgs e)
        {
            AppendOrInsert("3");
        }

        private void butLet4_Click(object sender, EventArgs e)
        {
            AppendOrInsert("4");
        }

        private void butLet5_Click(object sender, EventArgs e)
        {
            AppendOrInsert("5");
        }

        private void butLet6_Click(object sender, EventArgs e)
        {
            AppendOrInsert("6");
        }

        private void butLet7_Click(object sender, EventArgs e)
        {
            AppendOrInsert("7");
        }

        private void butLet8_Click(object sender, EventArgs e)
        {
            AppendOrInsert("8");
        }

        private void butLet9_Click(object sender, EventArgs e)
        {
            AppendOrInsert("9");
        }

        private void butLet0_Click(object sender, EventArgs e)
        {
            AppendOrInsert("0");
        }

        private void butDecPoint_Click(object sender, EventArgs e)
        {
            // A point is accepted only if the text left after removing the current selection has
            // none, so a fully selected "1.5" can be replaced by "." while an unselected "1.5"
            // rejects it.
            var aText = txbTextDisplay.SelectionLength == 0 ? txbTextDisplay.Text : txbTextDisplay.Text.Remove(txbTextDisplay.SelectionStart, txbTextDisplay.SelectionLength);
            if (!aText.Contains('.'))
                AppendOrInsert(".");
        }

        private void AppendOrInsert(string numberOrSign)
        {
            // With a selection, the key replaces it in place, e.g. "123" with "2" selected and "9"
            // pressed gives "193"; without one, the key is appended at the end rather than at the
            // caret.
            if (txbTextDisplay.SelectionLength > 0)
            {
                var selStart = txbTextDisplay.SelectionStart;
                var s = txbTextDisplay.Text.Remove(selStart, txbTextDisplay.SelectionLength);
                s = s.Insert(selStart, numberOrSign);
                txbTextDisplay.Text = s;
            }
            else
                txbTextDisplay.Text += numberOrSign;
            // Clearing the selection means only the first key after opening replaces the start
            // value; later keys append.
            txbTextDisplay.SelectionLength = 0;
        }

        private void butLetDel_Click(object sender, EventArgs e)
        {
            // Removes the last character whatever the caret or selection; does nothing on empty
            // text.
            if (txbTextDisplay.Text.Length > 0)
            {
                txbTextDisplay.Text = txbTextDisplay.Text.Substring(0, txbTextDisplay.Text.Length - 1);
            }
        }

        private void butMinus_Click(object sender, EventArgs e)
        {
            // Toggles a leading minus: "-5" becomes "5", "5" becomes "-5", and empty text becomes
            // "-".
            if (txbTextDisplay.Text.StartsWith("-"))
                txbTextDisplay.Text = txbTextDisplay.Text.Substring(1);
            else txbTextDisplay.Text = "-" + txbTextDisplay.Text;
        }

        private void butUp_Click(object sender, EventArgs e)
        {
            ChangeValue(upDownChange);
        }

        private void butDown_Click(object sender, EventArgs e)
        {
            ChangeValue(-upDownChange);
        }

        private void ChangeValue(decimal change)
        {
            var val = txbTextDisplay.Text;
            // Empty text counts as 0, so the first up press with a step of 1 shows "1"; text that
            // does not parse leaves the display unchanged.
            if (string.IsNullOrEmpty(val))
                val = "0";
            switch (mValueType)
            {
                case nqValueType.Integer:
                    int intVal;
                    if (int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out intVal))
                    {
                        intVal += (int)change;
                        var ret = (object)intVal;
                        // Subscribers receive the stepped value and may return a different object
                        // through the out parameter; whatever comes back is shown via ToString.
                        if (ValueChanged != null)
                            ValueChanged(this, intVal, out ret);
                        txbTextDisplay.Text = ret.ToString();
                    }
                    break;
                case nqValueType.FloatPoint:
                    double dblVal;
                    if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out dblVal))
                    {
                        dblVal += (double)change;
                        var ret = (object)dblVal;
                        if (ValueChanged != null)
                            ValueChanged(this, dblVal, out ret);
                        txbTextDisplay.Text = ret.ToString();
                    }
                    break;
                default:
                    break;
            }
        }



        private void butOK_MouseClick(object sender, MouseEventArgs e)
        {
            // Only in target mode is the target window brought forward and the value sent as
            // keystrokes; the display is then cleared for the next entry while the pad stays open.
            if (KeyDestination != IntPtr.Zero)
            {
                SetForegroundWindow(KeyDestination);
                double val;
                // Text that does not parse as a number is not sent, but it is still cleared.
                if (double.TryParse(txbTextDisplay.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                    SendKeys.Send(val.ToString());
                txbTextDisplay.Text = string.Empty;
            }
        }
        /// <summary>
        /// Win32 call that activates the target window so that SendKeys typing lands there.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern int SetForegroundWindow(IntPtr hwnd);

        private void butESC_Click(object sender, EventArgs e)
        {
            // In dialog mode the button's Cancel DialogResult already ends the modal form, so
            // Close is only needed for the modelessly shown pad.
            if (KeyDestination != IntPtr.Zero)
            {
                Close();
            }
        }

        private void nqNumKeyboard_MouseDown(object sender, MouseEventArgs e)
        {
            if (KeyDestination != IntPtr.Zero)
            {
                // Capturing the mouse keeps MouseMove arriving during a drag; the grab point is
                // stored in client coordinates.
                Capture = true;
                m_DownPoint = e.Location;
            }
        }

        private Point m_DownPoint;
        private void nqNumKeyboard_MouseMove(object sender, MouseEventArgs e)
        {
            if (KeyDestination != IntPtr.Zero && Capture)
            {
                // Each move shifts the form by the pointer's offset from the grab point, keeping
                // that point under the cursor; grabbed at (20,5) and moved to (25,9), the form
                // moves 5 right and 4 down.
                Left += e.X - m_DownPoint.X;
                Top += e.Y - m_DownPoint.Y;
            }
        }

        private void nqNumKeyboard_MouseUp(object sender, MouseEventArgs e)
        {
            if (KeyDestination != IntPtr.Zero)
                Capture = false;
        }

        /// <summary>
        /// Shows a modeless floating-point pad without arrows that sends each OK entry to the given
        /// window; the returned form stays open across entries until ESC is pressed or the caller
        /// closes it.
        /// </summary>
        public static nqNumKeyboard OpenNumBlock(IntPtr wnd)
        {
            nqNumKeyboard frm = new nqNumKeyboard
                (nqValueType.FloatPoint, false, string.Empty, wnd);
            frm.Show();
            frm.BringToFront();
            return frm;
        }
    }
}
