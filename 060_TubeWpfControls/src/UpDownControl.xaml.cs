using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TubeWpfControls
{
	public partial class UpDownControl : UserControl
	{
		/// <summary>
		/// Value
		/// </summary>
		public static DependencyProperty ValueProperty = DependencyProperty.Register("Value",
			 typeof(int), // type of property
			 typeof(UpDownControl), // type of owner
			 new FrameworkPropertyMetadata(new PropertyChangedCallback(ValueProperty_PropertyChanged)) { BindsTwoWayByDefault = true });

		static void ValueProperty_PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var control = (UpDownControl)obj;
			if (control.textBox.Text != e.NewValue.ToString())
			{
				control.textBox.Text = e.NewValue.ToString();
			}
			control.ValueChanged((obj), (int)e.NewValue);
		}

		/// <summary>
		/// Gets/sets minimum allowed value.
		/// </summary>
		public static DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(int), typeof(UpDownControl));
		/// <summary>
		///  Gets/sets maximum allowed value.
		/// </summary>
		public static DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), typeof(UpDownControl));
		/// <summary>
		///  Gets/sets increment/decrement step.
		/// </summary>
		public static DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(int), typeof(UpDownControl));

		public int MinValue
		{
			get { return (int)GetValue(MinValueProperty); }
			set { SetValue(MinValueProperty, value); }
		}

		public int MaxValue
		{
			get { return (int)GetValue(MaxValueProperty); }
			set { SetValue(MaxValueProperty, value); }
		}

		public int Step
		{
			get { return (int)GetValue(StepProperty); }
			set { SetValue(StepProperty, value); }
		}
		/// <summary>
		/// Writes Text only when it differs, to avoid looping through textBox_TextChanged.
		/// </summary>
		public int Value
		{
			get
			{
				return (int)GetValue(ValueProperty);
			}
			set
			{
				SetValue(ValueProperty, value);
				if (textBox.Text != value.ToString())
				{
					textBox.Text = value.ToString();
				}
			}
		}


		public UpDownControl()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Checks the text the box would hold after the keystroke. A number can still grow, so only
		/// the bound it cannot come back from rejects it: MaxValue for a positive number, MinValue
		/// for a negative one. A lone minus sign is allowed when MinValue is negative.
		/// </summary>
		private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			int resultValue;
			var text = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.ControlText + e.Text);
			var isValid = text == "-" ? MinValue < 0 : Int32.TryParse(text, out resultValue)
				&& (resultValue < 0 ? resultValue >= MinValue : resultValue <= MaxValue);
			e.Handled = !isValid;
		}

		private void textBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			var newValue = GetValue(textBox.Text);
			int typed;
			// A number short of the range may be the start of a longer one, so it is not clamped yet.
			if (Value != newValue && !(Int32.TryParse(textBox.Text, out typed) && (typed < 0 ? typed > MaxValue : typed < MinValue)))
			{
				Value = newValue;
			}
		}

		/// <summary>
		/// Text that does not parse, such as an empty box, keeps the current Value. Parsed values
		/// are clamped to MinValue..MaxValue.
		/// </summary>
		private int GetValue(string text)
		{
			int result;
			if (Int32.TryParse(text, out result))
			{
				if (result < MinValue)
				{
					return MinValue;
				}
				if (result > MaxValue)
				{
					return MaxValue;
				}
				return result;
			}
			return Value;
		}


		/// <summary>
		/// Pasting is blocked because PreviewTextInput does not see it.
		/// </summary>
		private void textBox_Pasting(object sender, DataObjectPastingEventArgs e)
		{
			e.CancelCommand();
		}

		/// <summary>
		/// No step is taken if it would pass the limit, so the value stays where it is and is not
		/// clamped.
		/// </summary>
		private void buttonMinus_Click(object sender, RoutedEventArgs e)
		{
			if (Value - Step >= MinValue)
			{
				Value -= Step;
			}
		}

		private void buttonPlus_Click(object sender, RoutedEventArgs e)
		{
			if (Value + Step <= MaxValue)
			{
				Value += Step;
			}
		}
		/// <summary>
		/// Starts with an empty handler, so it can be raised without a null check.
		/// </summary>
		public event EventHandler<int> ValueChanged = delegate { };

	}
}
