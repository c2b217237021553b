/*
 * An on-screen keyboard dialog that edits a string stored in the form's own Text, mirrored both
 * ways with the display text box. Key buttons append their caption, the delete button removes a
 * selection or the last character, and Enter and Escape act as OK and cancel. The static helper
 * sets up the hint and extra keys, shows the form modally and returns the text only on OK.
 */
using System;
using System.Windows.Forms;

namespace TubeControls
{
	public partial class nqTextKeyboard : Form
	{
		public static string GetStringFromTextKeyboard(string initialString = null, string hint = null, Action<string> onTextChanged = null, AdditionalKeys Keys = AdditionalKeys.None)
		{
			string retStr = null;
			var nqKB = new nqTextKeyboard();
			if (hint != null)
			{
				nqKB.tbxHint.Text = hint;
				// Narrows and shifts the display box so the hint fits to its left, e.g. width
				// 507-115-5=387 and left 10+115+5=130.
				nqKB.tbxTextDisplay.Width = nqKB.tbxTextDisplay.Width - nqKB.tbxHint.Width - 5;
				nqKB.tbxTextDisplay.Left = nqKB.tbxTextDisplay.Left + nqKB.tbxHint.Width + 5;
				nqKB.tbxHint.Visible = !string.IsNullOrWhiteSpace(hint);
			}
			nqKB.nqKeyButtonPercent.Visible = Keys.HasFlag(AdditionalKeys.Percent);
			nqKB.nqKeyButtonColon.Visible = Keys.HasFlag(AdditionalKeys.Colon);
			nqKB.nqKeyButtonBackslash.Visible = Keys.HasFlag(AdditionalKeys.Backslash);
			if (onTextChanged != null)
			{
				// Subscribed before Text is assigned, so the callback also sees the initial value
				// when it differs from the empty start.
				nqKB.TextChanged += (o, e)=> onTextChanged(nqKB.Text);
			}
			nqKB.Text = initialString;
			if (HelperMethods.ShowModal(nqKB) == DialogResult.OK)
			{
				retStr = nqKB.Text;
			}
			nqKB.Dispose();
			return retStr;
		}

		string initialString = string.Empty;
		public nqTextKeyboard()
		{
			InitializeComponent();
			KeyPress += OnKeyPress;
			tbxTextDisplay.KeyPress += OnKeyPress;
			ActiveControl = tbxTextDisplay;
		}

		void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				e.Handled = true;
				butOK_Click(null, null);
			}
			else if (e.KeyChar == 27)
			{
				e.Handled = true;
				butESC_Click(null, null);
			}
		}

		void nqTextKeyboard_Load(object sender, System.EventArgs e)
		{
			// Captured at Load, after the caller's assignment, so Escape can restore it.
			initialString = Text;
		}

		void nqTextKeyboard_TextChanged(object sender, EventArgs e)
		{
			// The inequality check stops the two TextChanged handlers from re-triggering each
			// other.
			if (string.Compare(Text, tbxTextDisplay.Text, false) != 0)
			{
				tbxTextDisplay.Text = Text;
			}
		}

		void tbxTextDisplay_TextChanged(object sender, EventArgs e)
		{
			if (string.Compare(Text, tbxTextDisplay.Text, false) != 0)
			{
				Text = tbxTextDisplay.Text;
			}
		}

		void nqKeyButton_Click(object sender, System.EventArgs e)
		{
			RemoveSelection(tbxTextDisplay);
			var button = sender as Button;
			if (button != null)
			{
				// Always appends at the end, not at the caret.
				Text = Text + button.Text;
			}
		}

		void butLetDel_Click(object sender, System.EventArgs e)
		{
			if (tbxTextDisplay.SelectionLength > 0)
			{
				RemoveSelection(tbxTextDisplay);
				return;
			}
			if (tbxTextDisplay.Text.Length > 0)
			{
				// Text and the box's text match through mirroring, so either length gives the last
				// index.
				Text = tbxTextDisplay.Text.Substring(0, Text.Length - 1);
			}
		}

		void RemoveSelection(TextBox tb)
		{
			if (tb.SelectionLength <= 0) return;
			var index = tb.SelectionStart;
			var lenght = tb.SelectionLength;
			string retStr = tb.Text.Substring(0, index);
			retStr += tb.Text.Substring(index + lenght);
			tb.SelectionStart = 0;
			tb.SelectionLength = 0;
			Text = retStr;
		}

		void butESC_Click(object sender, System.EventArgs e)
		{
			Text = initialString;
			DialogResult = DialogResult.Cancel;
			Close();
		}

		void butOK_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
