/*
 * Extends TextBox into a numeric field whose double Value binds two-way and is kept in step with
 * Text. Each text change is parsed into Value. Value is coerced by rounding (integer input only)
 * and clamping to Minimum..Maximum. It is then written back to Text through a mm or m conversion
 * service or invariant formatting, with NaN shown as NaNText. Both directions compare values after
 * rounding, so each side rewrites the other only when they differ. A mouse press calls
 * nqNumKeyboard with the current text, clamps what it returns and writes it to Text between the
 * BeginInput and EndInput routed events.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TubeContracts.Infrastructure;
using TubeControls;
using JalbeNix.ServiceRegistry;

namespace TubeWpfControls
{
	public class NumericTextBox : TextBox
	{
		public enum InputType
		{
			Integer,
			FloatingPoint
		}
		public enum UnitType
		{
			None,
			UnitMM,  // mm
			UnitM    // meter
		}
		public static readonly RoutedEvent BeginInputEvent =
			EventManager.RegisterRoutedEvent("BeginInput",
				RoutingStrategy.Bubble, typeof(RoutedEventArgs), typeof(NumericTextBox));
		public static readonly RoutedEvent EndInputEvent =
			EventManager.RegisterRoutedEvent("EndInput",
				RoutingStrategy.Bubble, typeof(RoutedEventArgs), typeof(NumericTextBox));

		public event RoutedEventHandler BeginInput
		{
			add { AddHandler(BeginInputEvent, value); }
			remove { RemoveHandler(BeginInputEvent, value); }
		}
		public event RoutedEventHandler EndInput
		{
			add { AddHandler(EndInputEvent, value); }
			remove { RemoveHandler(EndInputEvent, value); }
		}
		/// <summary>
		/// Resolved from the service registry for each new box; the as-cast leaves it null if the
		/// registered entry is not an IUserIOConversionService.
		/// </summary>
		private IUserIOConversionService m_UserIOConversionService = ServiceExtensions.Services[ServiceType.UserIOConversion] as IUserIOConversionService;
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public NumericTextBox()
		{
			// The Int32 range is the default for integer input; OnInputPropertyChanged widens it
			// only while it still holds exactly these values.
			Minimum = Int32.MinValue;
			Maximum = Int32.MaxValue;
		}

		public static readonly DependencyProperty InputProperty =
			DependencyProperty.Register("Input", typeof(InputType), typeof(NumericTextBox),
				new PropertyMetadata(InputType.Integer, OnInputPropertyChanged));
		public InputType Input
		{
			get { return (InputType)GetValue(InputProperty); }
			set { SetValue(InputProperty, value); }
		}
		public static readonly DependencyProperty UnitProperty =
			DependencyProperty.Register("Unit", typeof(UnitType), typeof(NumericTextBox),
				new PropertyMetadata(UnitType.None));
		public UnitType Unit
		{
			get { return (UnitType)GetValue(UnitProperty); }
			set { SetValue(UnitProperty, value); }
		}
		public static readonly DependencyProperty NotifyOnlyWhenChangedProperty =
			 DependencyProperty.Register("NotifyOnlyWhenChanged", typeof(bool), typeof(NumericTextBox),
				 new PropertyMetadata(true));
		public bool NotifyOnlyWhenChanged
		{
			get { return (bool)GetValue(NotifyOnlyWhenChangedProperty); }
			set { SetValue(NotifyOnlyWhenChangedProperty, value); }
		}
		/// <summary>
		/// A negative Precision, the default -1, leaves floating-point values unrounded.
		/// </summary>
		public static readonly DependencyProperty PrecisionProperty =
			DependencyProperty.Register("Precision",
				typeof(int), typeof(NumericTextBox),
				new PropertyMetadata(-1));
		public static readonly DependencyProperty MinimumProperty =
			DependencyProperty.Register("Minimum", typeof(double), typeof(NumericTextBox));
		public static readonly DependencyProperty MaximumProperty =
			DependencyProperty.Register("Maximum", typeof(double), typeof(NumericTextBox));
		public static readonly DependencyProperty NaNTextProperty =
			DependencyProperty.Register("NaNText", typeof(string), typeof(NumericTextBox),
				new PropertyMetadata("-"));
		/// <summary>
		/// Value starts as NaN, binds two-way and pushes each change to its source immediately;
		/// ValueChanging coerces it and ValueChanged refreshes Text.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(double), typeof(NumericTextBox),
				new FrameworkPropertyMetadata(Double.NaN,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
					ValueChanged, ValueChanging, true, UpdateSourceTrigger.PropertyChanged));

		public double Minimum
		{
			get { return (double)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}
		public double Maximum
		{
			get { return (double)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}
		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}
		public int Precision
		{
			get { return (int)GetValue(PrecisionProperty); }
			set { SetValue(PrecisionProperty, value); }
		}
		public string NaNText
		{
			get { return (string)GetValue(NaNTextProperty); }
			set { SetValue(NaNTextProperty, value); }
		}

		static void OnInputPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NumericTextBox parent = d as NumericTextBox;
			if (parent != null)
			{
				var input = e.NewValue;
				if (input is InputType)
				{
					InputType IT = (InputType)input;
					if (IT == InputType.FloatingPoint)
					{
						// Bounds already changed from the integer defaults are kept; only
						// untouched ones become the full double range.
						if (parent.Minimum == Int32.MinValue)
						{
							parent.Minimum = Double.MinValue;
						}
						if (parent.Maximum == Int32.MaxValue)
						{
							parent.Maximum = Double.MaxValue;
						}
					}
				}
			}
		}
		static object ValueChanging(DependencyObject sender, object val)
		{
			NumericTextBox numericBox = sender as NumericTextBox;
			if (numericBox != null)
			{
				double value = (double)val;
				if (numericBox.Input == InputType.Integer)
				{
					// Math.Round rounds halves to even, so 2.5 becomes 2; with Minimum 0 and
					// Maximum 10, 12.6 rounds to 13 and is clamped to 10. NaN passes through both
					// steps as NaN.
					value = Math.Round(value);
				}
				// Clamp value
				value = Math.Max(numericBox.Minimum, Math.Min(numericBox.Maximum, value));
				return value;
			}
			else
			{
				return val;
			}
		}
		static void ValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			NumericTextBox numericBox = sender as NumericTextBox;
			if (numericBox != null)
			{
				// Text that already parses to the new value is left as typed, e.g. "5.0" for 5
				// with integer input; since NaN never equals NaN, a NaN Value always sets Text to
				// NaNText.
				double newVal = numericBox.GetRoundedValue((double)e.NewValue);
				double curVal = numericBox.GetRoundedValue(numericBox.GetSystemValue(numericBox.Text));
				if (curVal != newVal)
				{
					numericBox.Text = numericBox.GetUserText(newVal);
				}
			}
		}
		public override void EndInit()
		{
			// Builds Text from the final Value once markup properties are applied, before base
			// initialization completes.
			Text = GetUserText(GetRoundedValue(Value));
			base.EndInit();
		}
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			// With integer input and Maximum 100, typing 150 parses to 150 and differs from Value;
			// setting Value coerces it to 100, and Text is rewritten to "100".
			double val = GetRoundedValue(GetSystemValue(Text));
			double currVal = GetRoundedValue(Value);
			if (val != currVal)
			{
				Value = val;
				Text = GetUserText(GetRoundedValue(Value));
			}
		}
		private double GetRoundedValue(double val)
		{
			if (Input == InputType.Integer)
			{
				return Math.Round(val);
			}
			else if (Input == InputType.FloatingPoint && Precision >= 0)
			{
				// With Precision 2, 3.14159 is scaled to 314.159, rounded to 314 and divided back
				// to 3.14.
				double multiplier = Math.Pow(10, Precision);
				return Math.Round(val * multiplier) / multiplier;
			}
			return val;
		}

		private double GetRoundedValue(string val)
		{
			double sysValue;
			if (double.TryParse(Text, out sysValue)) return GetRoundedValue(sysValue);
			else return double.NaN;
		}

		private string GetUserText(double value)
		{
			// Unit None formats with the invariant culture, so the decimal separator is always
			// '.'.
			if (double.IsNaN(value)) return NaNText;
			switch (Unit)
			{
				case UnitType.UnitMM:
					return m_UserIOConversionService.MMToUser(value);
				case UnitType.UnitM:
					return m_UserIOConversionService.MToUser(value);
				default:
					break;
			}
			return value.ToString(CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Text equal to NaNText means NaN. An embedded NaNText is removed from text that does not
		/// parse as a number, so a leading "-" still gives a negative number.
		/// </summary>
		private double GetSystemValue(string value)
		{
			if (NaNText == value) return double.NaN;
			double parsed;
			// With the default "-", "5-" fails to parse, loses the minus and reads as 5.
			if (!value.StartsWith(NaNText) && value.Contains(NaNText)
				&& !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed)) value = value.Replace(NaNText, "");

			switch (Unit)
			{
				case UnitType.UnitMM:
					return m_UserIOConversionService.UserToMM(value);
				case UnitType.UnitM:
					return m_UserIOConversionService.UserToM(value);
				default:
					break;
			}
			double result;
			// Text that still fails to parse, including empty text, yields NaN.
			if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result)) return result;
			return double.NaN;
		}

		protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			// BeginInput comes before base handling and the nqNumKeyboard call; EndInput follows
			// once the new text is applied.
			RaiseCustomRoutedEvent(BeginInputEvent);
			base.OnPreviewMouseDown(e);

			string newText;
			if (Input == InputType.FloatingPoint)
			{
				// A null result leaves Text as it is; otherwise the number is clamped to
				// Minimum..Maximum and formatted with the unit conversion.
				double? val = nqNumKeyboard.GetDoubleFromNumericalKeyboard(Text);
				if (val.HasValue)
				{
					double newval = Math.Max(Minimum, Math.Min(Maximum, val.Value));
					newText = GetUserText(newval);          // update with Unit text
				}
				else
				{
					newText = Text;
				}
			}
			else
			{
				// Bounds are cast to int, truncating toward zero, so Minimum 1.7 clamps at 1.
				int? val = nqNumKeyboard.GetIntFromNumericalKeyboard(Text, false);
				if (val.HasValue)
				{
					// clamp
					int newval = Math.Max((int)Minimum, Math.Min((int)Maximum, val.Value));
					newText = GetUserText(newval);          // update with Unit text
				}
				else
				{
					newText = Text;
				}
			}

			// With NotifyOnlyWhenChanged false the text is written and pushed even when unchanged;
			// writing Text also runs OnTextChanged, which updates Value.
			if (!NotifyOnlyWhenChanged || !newText.Equals(Text, StringComparison.Ordinal))
			{
				SetValue(TextBox.TextProperty, newText);
				// If Text itself is bound, its source is updated explicitly as well.
				BindingExpression expression = GetBindingExpression(TextBox.TextProperty);
				if (expression != null)
				{
					expression.UpdateSource();
				}
			}
			// Marking the press handled stops further handling of this mouse press along its
			// route.
			e.Handled = true;
			RaiseCustomRoutedEvent(EndInputEvent);
			BringToFront();
		}
		private void BringToFront()
		{
			Window parentWindow = Window.GetWindow(this);
			if (parentWindow != null)
			{
				parentWindow.Activate();
				// Clearing and then setting Topmost re-applies it, lifting the window above others
				// even when it was already topmost.
				parentWindow.Topmost = false;
				parentWindow.Topmost = true;
				parentWindow.Focus();
			}
		}
		private void RaiseCustomRoutedEvent(RoutedEvent e)
		{
			RaiseEvent(new RoutedEventArgs(e));
		}
	}
}
