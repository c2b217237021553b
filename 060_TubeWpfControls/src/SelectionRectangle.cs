/*
 * Draws a translucent rectangle that marks a region. Through Symbol it switches between a
 * light-blue selection look and filled auto-waste, disabled-lane or outside styles, and OnRender
 * paints a centred zoom line mark or letter on top. Brushes, pens and letter texts are static and
 * shared by every instance. The static constructor freezes the brushes and pens, and the texts are
 * rebuilt for the current pixels-per-DIP whenever an instance sees a new scale. The disabled-lane
 * colour comes from the zone processing settings' MaskColor when those settings exist.
 */
using System;
using AuxiliaryFunctions.Extensions;
using JalbeNix.ServiceRegistry;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TubeContracts.Infrastructure;
using TubeContracts.Configuration;

namespace TubeWpfControls
{
	public sealed class SelectionRectangle : Border
	{
		/// <summary>
		/// Alpha 128 of 255 makes these colours about half transparent.
		/// </summary>
		private static Color colorZoom = Color.FromArgb((byte)128, (byte)255, (byte)0, (byte)0);
		private static Color colorUserWaste = Color.FromArgb((byte)128, (byte)0, (byte)0, (byte)255);
		private static Color colorAutoWaste = Colors.Coral.SetTransparency(128);
		private static Color colorDisabledLane = Colors.IndianRed.SetTransparency(128);
		private static Pen symbolPenZoom;
		internal static Pen symbolPenUserWaste;
		internal static Pen symbolPenAutoWaste;
		internal static Brush symbolDisabledBrush;
		/// <summary>
		/// The default brush used to paint the waste (W) and ignore (I) symbols
		/// </summary>
		private static Brush symbolDefaultBrush;
		/// <summary>
		/// The default brush to paint the AutoWaste (W) symbols
		/// </summary>
		private static Brush symbolAutoWasteBrush;
		/// <summary>
		/// The default brush to display the area of an AutoWaste symbol (coral, half transparent)
		/// </summary>
		private static Brush backgroundAutoWasteBrush;
		private static Brush backgroundDisabledLaneBrush;
		private static Brush backgroundOutsideLaneBrush;
		/// <summary>
		/// Every letter symbol uses this heavy typeface at size 30, except the AutoWasteScale
		/// letter, whose size follows the rectangle.
		/// </summary>
		private static Typeface font = new Typeface(new FontFamily("Arial Black"), FontStyles.Normal, FontWeights.UltraBold, FontStretches.Normal);
		private const string wasteLetter = "W";
		private const string ignoreLetter = "I";
		private const string disabledLetter = "D";
		/// <summary>
		/// Formatted text symbol for waste (W)
		/// </summary>
		public static FormattedText wasteText;
		/// <summary>
		/// Formatted text symbol for AutoWaste (W)
		/// </summary>
		internal static FormattedText autoWasteText;
		internal static FormattedText disabledLaneText;
		/// <summary>
		/// Formatted text symbol for ignore (I)
		/// </summary>
		internal static FormattedText ignoreText;
		/// <summary>
		/// Half the length of each zoom line, so a drawn line is 10 units long.
		/// </summary>
		private static double halfSymbolSizeZoom = 5;
		internal static double halfSymbolSizeWaste;
		private static double halfSymbolSizeAutoWaste;
		private static double halfSymbolSizeDisabledLane;
		internal static double halfSymbolSizeIgnore;
		/// <summary>
		/// Filled once by CalculateDPI; zero means not yet measured.
		/// </summary>
		private static double dpiX;
		private static double dpiY;

		private SelectionSymbol m_Symbol;
		/// <summary>
		/// Shared by all instances and starting at 1, so the letter texts match the most recently
		/// detected scale.
		/// </summary>
		private static double m_PixelsPerDip = 1;
		private static Thickness ZeroThickness = new Thickness(0);
		private static CornerRadius ZeroRadius = new CornerRadius(0);

		#region class methods
		static SelectionRectangle()
		{
			symbolPenZoom = new Pen(new SolidColorBrush(colorZoom), 1.5);
			// Frozen freezables are read-only, so one object can be shared by every rectangle and
			// used across threads.
			symbolPenZoom.Freeze();
			symbolPenUserWaste = new Pen(new SolidColorBrush(colorUserWaste), 2.5);
			symbolPenUserWaste.Freeze();
			symbolDefaultBrush = new SolidColorBrush(Colors.Green);
			symbolDefaultBrush.Freeze();
			backgroundAutoWasteBrush = new SolidColorBrush(colorAutoWaste);
			backgroundAutoWasteBrush.Freeze();
			// Without zone processing settings the disabled-lane colour stays half-transparent
			// IndianRed.
			if (ZoneProcessingSystemSettings != null)
			{
				colorDisabledLane = ZoneProcessingSystemSettings.MaskColor.ToWpfColor().SetTransparency(128);
			}
			backgroundDisabledLaneBrush = new SolidColorBrush(colorDisabledLane);
			backgroundDisabledLaneBrush.Freeze();
			// Same colour with alpha 192, so the outside-lane brush is more opaque than the
			// disabled-lane brush at 128.
			backgroundOutsideLaneBrush = new SolidColorBrush(colorDisabledLane.SetTransparency(192));
			backgroundOutsideLaneBrush.Freeze();
			symbolAutoWasteBrush = new SolidColorBrush(Colors.Orange);
			symbolAutoWasteBrush.Freeze();
			symbolPenAutoWaste = new Pen(new SolidColorBrush(Colors.Firebrick), 2.5);
			symbolPenAutoWaste.Freeze();
			symbolDisabledBrush = new SolidColorBrush(Colors.DarkOrange);
			symbolDisabledBrush.Freeze();
			// The initial texts are built for 1 pixel per DIP; instances on other scales rebuild
			// them.
			UpdateFormattedText(m_PixelsPerDip);
		}
		private static double CalculateSymbolSize(FormattedText text)
		{
			// Half the larger of width and inked height, plus 4 units of padding: width 20, height
			// 30 and OverhangAfter 2 give max(10, 14) + 4 = 18.
			return Math.Max(text.WidthIncludingTrailingWhitespace / 2, (text.Height - text.OverhangAfter) / 2) + 4;
		}
		#endregion

		#region instance properties
		/// <summary>
		/// Type of the special symbol applied to the control
		/// </summary>
		public SelectionSymbol Symbol
		{
			get { return m_Symbol; }
			set
			{
				m_Symbol = value;
				switch (value)
				{
					// Any value without its own case, such as Zoom or Waste, gets the light-blue
					// selection look.
					default:
					case SelectionSymbol.None:
						BorderBrush = Brushes.Green;
						BorderThickness = new Thickness(1);
						Background = Brushes.LightBlue;
						CornerRadius = new CornerRadius(1);
						this.Opacity = 0.5;
						this.ClipToBounds = false;
						break;
					// These styles set neither Opacity nor BorderBrush, so values left by an
					// earlier None style remain; ClipToBounds keeps drawn letters inside the
					// rectangle.
					case SelectionSymbol.AutoWaste:
					case SelectionSymbol.AutoWasteScale:
						BorderThickness = ZeroThickness;
						Background = backgroundAutoWasteBrush;
						CornerRadius = ZeroRadius;
						this.ClipToBounds = true;
						break;
					case SelectionSymbol.DisabledLane:
						BorderThickness = ZeroThickness;
						Background = backgroundDisabledLaneBrush;
						CornerRadius = ZeroRadius;
						this.ClipToBounds = true;
						break;
					case SelectionSymbol.Outside:
						BorderThickness = ZeroThickness;
						Background = backgroundOutsideLaneBrush;
						CornerRadius = ZeroRadius;
						this.ClipToBounds = true;
						break;
				}
			}
		}
		/// <summary>
		/// Controls how symbol is drawn (single symbol or as a cross with horizontal and vertical lines)
		/// </summary>
		public SelectionSymbolMode SymbolMode { get; set; }
		#endregion

		#region constructors
		public SelectionRectangle() : base()
		{
			// Rebuilds only when this instance reports a scale different from the stored one;
			// because the texts are static, the rebuild affects every rectangle.
			var dpi = VisualTreeHelper.GetDpi(this);
			if (dpi.PixelsPerDip == m_PixelsPerDip)
			{
				return;
			}
			else
			{
				m_PixelsPerDip = dpi.PixelsPerDip;
				UpdateFormattedText(m_PixelsPerDip);
			}
		}
		#endregion

		private static void UpdateFormattedText(double pixelsPerDip)
		{
			// All texts are rebuilt together and their half sizes recomputed from them, so sizes
			// and texts stay consistent.
			wasteText = new FormattedText(SelectionRectangle.wasteLetter,
				CultureInfo.CurrentUICulture,
				FlowDirection.LeftToRight,
				font,
				30, symbolDefaultBrush, pixelsPerDip);
			ignoreText = new FormattedText(SelectionRectangle.ignoreLetter,
				CultureInfo.CurrentUICulture,
				FlowDirection.LeftToRight,
				font,
				30, symbolDefaultBrush, pixelsPerDip);
			autoWasteText = new FormattedText(SelectionRectangle.wasteLetter,
				CultureInfo.CurrentUICulture,
				FlowDirection.LeftToRight,
				font,
				30, symbolAutoWasteBrush, pixelsPerDip);
			disabledLaneText = new FormattedText(SelectionRectangle.disabledLetter,
				CultureInfo.CurrentUICulture,
				FlowDirection.LeftToRight,
				font,
				30, symbolDisabledBrush, pixelsPerDip);

			halfSymbolSizeWaste = CalculateSymbolSize(wasteText);
			halfSymbolSizeIgnore = CalculateSymbolSize(ignoreText);
			halfSymbolSizeAutoWaste = CalculateSymbolSize(autoWasteText);
			halfSymbolSizeDisabledLane = CalculateSymbolSize(disabledLaneText);
		}

		protected override void OnDpiChanged(DpiScale oldDpiScaleInfo, DpiScale newDpiScaleInfo)
		{
			// A scale change on any rectangle replaces the shared texts for all of them.
			m_PixelsPerDip = newDpiScaleInfo.PixelsPerDip;
			UpdateFormattedText(m_PixelsPerDip);
		}

		private void CalculateDPI()
		{
			// Cached in static fields, so the first rectangle with a presentation source fixes the
			// DPI for later ones; without a source the fields stay zero and the next render tries
			// again.
			if (dpiX != 0)
				return;
			PresentationSource source = PresentationSource.FromVisual(this);
			if (source != null)
			{
				// The device transform scale converts DIPs to device pixels: a scale of 1.25 gives
				// 120 DPI.
				dpiX = 96 * source.CompositionTarget.TransformToDevice.M11;
				dpiY = 96 * source.CompositionTarget.TransformToDevice.M22;
			}

		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			switch (this.Symbol)
			{
				default:
					break;
				case SelectionSymbol.Zoom:
					// The horizontal line is always drawn; Plus mode adds a vertical one through
					// the same centre.
					dc.DrawLine(SelectionRectangle.symbolPenZoom,
						new Point(this.Width / 2 - halfSymbolSizeZoom, this.Height / 2),
						new Point(this.Width / 2 + halfSymbolSizeZoom, this.Height / 2));
					if (this.SymbolMode == SelectionSymbolMode.Plus)
						dc.DrawLine(SelectionRectangle.symbolPenZoom,
							new Point(this.Width / 2, this.Height / 2 - halfSymbolSizeZoom),
							new Point(this.Width / 2, this.Height / 2 + halfSymbolSizeZoom));
					break;
				case SelectionSymbol.Waste:
					if (this.SymbolMode == SelectionSymbolMode.Single)
					{
						// Letters are centred by subtracting half their size from the rectangle
						// centre: width 100 and a 24-wide letter give x = 38.
						dc.DrawText(wasteText,
							new Point(this.Width / 2 - wasteText.WidthIncludingTrailingWhitespace / 2,
							this.Height / 2 - wasteText.Height / 2));

					}
					else
					{
						dc.DrawText(wasteText,
							new Point(this.Width / 2 - wasteText.WidthIncludingTrailingWhitespace / 2,
							this.Height / 2 - wasteText.Height / 2));

					}
					break;
				case SelectionSymbol.AutoWaste:
					halfSymbolSizeAutoWaste = CalculateSymbolSize(autoWasteText);
					dc.DrawText(autoWasteText,
						new Point(this.Width / 2 - autoWasteText.WidthIncludingTrailingWhitespace / 2,
						this.Height / 2 - autoWasteText.Height / 2));
					break;
				case SelectionSymbol.DisabledLane:
					halfSymbolSizeDisabledLane = CalculateSymbolSize(disabledLaneText);
					dc.DrawText(disabledLaneText,
						new Point(this.Width / 2 - disabledLaneText.WidthIncludingTrailingWhitespace / 2,
						this.Height / 2 - disabledLaneText.Height / 2));
					break;
				case SelectionSymbol.AutoWasteScale:
					CalculateDPI();
					// The letter size is a third of the smaller side in inches times 72: a 96 by
					// 192 rectangle at 96 DPI gives 72 * 1 / 3 = 24.
					double fontSize = 72 * Math.Min(this.Width / dpiX, this.Height / dpiY) / 3;
					// Zero and NaN sizes fail this test, so nothing is drawn.
					if (fontSize > 0)
					{
						FormattedText wasteText = new FormattedText(SelectionRectangle.wasteLetter,
							CultureInfo.CurrentUICulture,
							FlowDirection.LeftToRight,
							font,
							fontSize, symbolAutoWasteBrush, m_PixelsPerDip);
						halfSymbolSizeAutoWaste = CalculateSymbolSize(wasteText);
						dc.DrawText(wasteText,
							new Point(this.Width / 2 - wasteText.WidthIncludingTrailingWhitespace / 2,
							this.Height / 2 - wasteText.Height / 2));
					}
					break;
			}
		}
		#region static properties
		private static TubeContracts.Configuration.IZoneProcessingSystemSettings ZoneProcessingSystemSettings
		{
			get
			{
				// Looked up on every access; the as-cast yields null when the entry is not an
				// IZoneProcessingSystemSettings.
				return ServiceExtensions.Settings[SettingsType.ZoneProcessing] as IZoneProcessingSystemSettings;
			}
		}

		#endregion
	}
}
