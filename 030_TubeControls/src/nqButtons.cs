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
    /// A text box for numbers between MinimumValue and MaximumValue: an entered value is clamped,
    /// passed to ValueChanged and the accepted value is shown in FloatingPointFormat.
    /// </summary>
    public class nqNumericTextBox : TextBox
    {
        public string FloatingPointFormat { get; set; } = "0";

        public string MinimumValue { get; set; } = int.MinValue.ToString(CultureInfo.InvariantCulture);

        public string MaximumValue { get; set; } = int.MaxValue.ToString(CultureInfo.InvariantCulture);

        public event ValueEventHandler ValueChanged;

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            if (!double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var entered))
            {
                return;
            }
            var min = double.Parse(MinimumValue, CultureInfo.InvariantCulture);
            var max = double.Parse(MaximumValue, CultureInfo.InvariantCulture);
            object value = (int)Math.Round(Math.Max(min, Math.Min(max, entered)));
            object accepted = value;
            ValueChanged?.Invoke(this, value, out accepted);
            Text = Convert.ToDouble(accepted, CultureInfo.InvariantCulture).ToString(FloatingPointFormat, CultureInfo.CurrentCulture);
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
