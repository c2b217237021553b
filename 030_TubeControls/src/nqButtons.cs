using System;
using System.Globalization;
using System.Windows.Forms;

namespace TubeControls
{
    /// <summary>
    /// A button drawn flat (no 3D border).
    /// </summary>
    public class FlatButton : Button
    {
        public FlatButton()
        {
            FlatStyle = FlatStyle.Flat;
        }
    }

    /// <summary>
    /// A button showing a count (e.g. the defects of a lane).
    /// </summary>
    public class nqIntButton : Button
    {
        private int m_Value;

        /// <summary>
        /// The count shown as the button text.
        /// </summary>
        public int Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                Text = value.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// A check box whose state can be set without its handler running.
    /// </summary>
    public class nqCheckBox : CheckBox
    {
        public void SetCheckProgrammatically(EventHandler checkedChangedHandler, bool value)
        {
            CheckedChanged -= checkedChangedHandler;
            Checked = value;
            CheckedChanged += checkedChangedHandler;
        }
    }

    /// <summary>
    /// A touch box for whole numbers between MinimumValue and MaximumValue: a click opens the
    /// numeric keyboard, the entered value is clamped, passed to ValueChanged and the accepted
    /// value is shown as the whole number the callers parse.
    /// </summary>
    public class nqNumericTextBox : TextBox
    {
        public string FloatingPointFormat { get; set; } = "0";

        public string MinimumValue { get; set; } = int.MinValue.ToString(CultureInfo.InvariantCulture);

        public string MaximumValue { get; set; } = int.MaxValue.ToString(CultureInfo.InvariantCulture);

        public event ValueEventHandler ValueChanged;

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            var entered = nqNumKeyboard.GetIntFromNumericalKeyboard(Text);
            if (!entered.HasValue)
            {
                return;
            }
            var min = int.Parse(MinimumValue, CultureInfo.InvariantCulture);
            var max = int.Parse(MaximumValue, CultureInfo.InvariantCulture);
            object value = Math.Max(min, Math.Min(max, entered.Value));
            object accepted = value;
            ValueChanged?.Invoke(this, value, out accepted);
            Text = Convert.ToInt32(accepted).ToString();
        }
    }

    /// <summary>
    /// Sets a combo box's selection without its SelectedIndexChanged handler running.
    /// </summary>
    public static class VisualHelper
    {
        public static void SetSelectedKeyProgrammatically(nqComboBox comboBox, EventHandler selectedIndexChangedHandler, string key)
        {
            comboBox.SelectedIndexChanged -= selectedIndexChangedHandler;
            comboBox.SelectedKey = key;
            comboBox.SelectedIndexChanged += selectedIndexChangedHandler;
        }
    }

    public partial class nqComboBox
    {
        public void SetIndexProgrammatically(EventHandler selectedIndexChangedHandler, int index)
        {
            SelectedIndexChanged -= selectedIndexChangedHandler;
            SelectedIndex = index;
            SelectedIndexChanged += selectedIndexChangedHandler;
        }
    }
}
