namespace JalbeNix.PdfValidation.BitmapMerge
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Runtime.CompilerServices;
	using System.Windows;
	using System.Xml.Serialization;
	using JalbeNix.ServiceRegistry;
	using TubeContracts.Configuration;
	using TubeContracts.Converter;
	using TubeContracts.IO;
	using TubeContracts.Localization;

	/// <summary>
	/// Mask settings for PDF validation functions
	/// </summary>
	[ObsoleteFileName("PDFValidation_ReferenceValidation_DifferenceMarkerSettings.xml")]
	[StoreIn(StoreIn.System)]
	public class PdfComparisonInspectionSettings : ISettings, INotifyPropertyChanged
    {
		/// <summary>
		/// Reference validation types to store
		/// </summary>
		/// <value>The types.</value>
		public IEnumerable<SettingsType> Types => new[] { SettingsType.DifferenceMarker };

		/// <summary>
		/// If true, the migrated pdf will be inspected during validation
		/// </summary>
		/// <value><c>true</c> if [inspection enabled]; otherwise, <c>false</c>.</value>
		[Description("Stores inspection state of pdf validation. See also InspectionEnabledEnabled.")]
		public bool InspectionEnabled { get { return m_inspectionEnabled; } set { if (value != m_inspectionEnabled) { m_inspectionEnabled = value; NotifyPropertyChange(); } } }

		/// <summary>
		/// If true, the InspectionEnabled modifier (toolbox) is available at all
		/// </summary>
		/// <value><c>true</c> if [inspection enabled enabled]; otherwise, <c>false</c>.</value>
		[Description("If set to true, PDF Validation will store InspectionEnabled state, if not it will always start with disabled pdf inspection")]
		public bool InspectionEnabledEnabled { get { return m_inspectionEnabledEnabled; } set { if (value != m_inspectionEnabledEnabled) { m_inspectionEnabledEnabled = value; NotifyPropertyChange(); } } }

		/// <summary>
		/// Maps Tolerance from 0..1 linearly between the min and max limits. Example: min 0.1, max
		/// 0.8 and Tolerance 0.5 give 0.45.
		/// </summary>
		public double ColorTolerance => MinColorTolerance + ((MaxColorTolerance - MinColorTolerance) * Tolerance);
		public double LightTolerance => MinBrightnessTolerance + ((MaxBrightnessTolerance - MinBrightnessTolerance) * Tolerance);

		public Color DefectMaskColor { get { return m_defectMaskColor; } set { if (value != m_defectMaskColor) { m_defectMaskColor = value; NotifyPropertyChange(); } } }

		/// <summary>
		/// Not serialized; it only routes to OnWhiteOpacity or Opacity, depending on ErrorsOnWhite.
		/// </summary>
		[XmlIgnore]
		public double SelectedOpacity
		{
			get
			{
				return ErrorsOnWhite ? OnWhiteOpacity : Opacity;
			}
			set
			{
				if (ErrorsOnWhite)
					OnWhiteOpacity = value;
				else
					Opacity = value;
			}
		}

		public bool CompareGrey { get { return m_compareGrey; } set { if (value != m_compareGrey) { m_compareGrey = value; NotifyPropertyChange(); } } }
		public bool IgnoreGaps { get { return m_ignoreGaps; } set { if (value != m_ignoreGaps) { m_ignoreGaps = value; NotifyPropertyChange(); } } }

		public bool ErrorsOnWhite
		{
			get { return m_errorsOnWhite; }
			set
			{
				if (value != m_errorsOnWhite)
				{
					m_errorsOnWhite = value;
					NotifyPropertyChange();
					// SelectedOpacity only changes its value when the two opacities differ, so the
					// extra notification is only raised then.
					if (Opacity != OnWhiteOpacity)
						NotifyPropertyChange(nameof(SelectedOpacity));
				}
			}
		}

		/// <summary>
		/// Inspection parameter
		/// </summary>
		/// <value>The tolerance.</value>
		public double Tolerance { get { if (m_tolerance > 1) { m_tolerance = 1; } if (m_tolerance < 0) { m_tolerance = 0; } return m_tolerance; } set { if (value != m_tolerance) { m_tolerance = value; NotifyPropertyChange(); NotifyPropertyChange("LightTolerance"); NotifyPropertyChange("ColorTolerance"); } } }

		// ---- Color tolerance limits ----
		private double m_maxColorTolerance = 0.8;

		/// <summary>
		/// Gets or sets the min color tolerance. Used for color inspection
		/// </summary>
		/// <value>The min color tolerance.</value>
		public double MinColorTolerance { get { return m_minColorTolerance; } set { if (value < 0) { value = 0; } if (value > 1) { value = 1; } if (value > m_maxColorTolerance) { value = m_maxColorTolerance; } if (value != m_minColorTolerance) { m_minColorTolerance = value; NotifyPropertyChange(); NotifyPropertyChange("ColorTolerance"); } } }
		/// <summary>
		/// Min is clamped to 0..1 and kept at or below max, and max is kept at or above min, so
		/// ColorTolerance never moves backwards as Tolerance grows.
		/// </summary>
		private double m_minColorTolerance = 0.1;

		/// <summary>
		/// Gets or sets the max color tolerance. Used for color inspection
		/// </summary>
		/// <value>The max color tolerance.</value>
		public double MaxColorTolerance { get { return m_maxColorTolerance; } set { if (value < 0) { value = 0; } if (value > 1) { value = 1; } if (value < m_minColorTolerance) { value = m_minColorTolerance; } if (value != m_maxColorTolerance) { m_maxColorTolerance = value; NotifyPropertyChange(); NotifyPropertyChange("ColorTolerance"); } } }

		// ---- Brightness tolerance limits ----
		private double m_maxBrightnessTolerance = 0.8;

		/// <summary>
		/// Gets or sets the min brightness tolerance. Used for brightness inspection
		/// </summary>
		/// <value>The min brightness tolerance.</value>
		public double MinBrightnessTolerance { get { return m_minBrightnessTolerance; } set { if (value < 0) { value = 0; } if (value > 1) { value = 1; } if (value > m_maxBrightnessTolerance) { value = m_maxBrightnessTolerance; } if (value != m_minBrightnessTolerance) { m_minBrightnessTolerance = value; NotifyPropertyChange(); NotifyPropertyChange("LightTolerance"); } } }
		private double m_minBrightnessTolerance = 0.1;

		/// <summary>
		/// Gets or sets the max brightness tolerance. Used for brightness inspection
		/// </summary>
		/// <value>The max brightness tolerance.</value>
		public double MaxBrightnessTolerance { get { return m_maxBrightnessTolerance; } set { if (value < 0) { value = 0; } if (value > 1) { value = 1; } if (value < m_minBrightnessTolerance) { value = m_minBrightnessTolerance; } if (value != m_maxBrightnessTolerance) { m_maxBrightnessTolerance = value; NotifyPropertyChange(); NotifyPropertyChange("LightTolerance"); } } }

		/// <summary>
		/// Values outside 0..1 throw instead of being clamped, unlike the tolerance limits.
		/// </summary>
		public double Opacity
		{
			get { return m_opacity; }
			set
			{
				if ((value < 0) || (value > 1))
				{
					throw new ArgumentException("Opacity must be between 0 and 1");
				}
				if (value != m_opacity)
				{
					m_opacity = value;
					NotifyPropertyChange();
					// SelectedOpacity only changes when this opacity is the active one.
					if (!ErrorsOnWhite)
						NotifyPropertyChange(nameof(SelectedOpacity));
				}
			}
		}
		private double m_opacity = 0.5;

		public double OnWhiteOpacity
		{
			get
			{
				return m_onWhiteOpacity;
			}
			set
			{
				if ((value < 0) || (value > 1))
				{
					throw new ArgumentException("OnWhite Opacity must be between 0 and 1");
				}
				if (value != m_onWhiteOpacity)
				{
					m_onWhiteOpacity = value;
					NotifyPropertyChange();
					if (ErrorsOnWhite)
						NotifyPropertyChange(nameof(SelectedOpacity));
				}
			}
		}
		private double m_onWhiteOpacity = 1;

		/// <summary>
		/// Gets or sets the size of the erosion kernel in pixel. Increasing this value will produce 
		/// less "noise" in the difference mask but will also render the parameter 'Tolerance' less useful since 
		/// distortions are ignored with increasing erosion kernel size.
		/// </summary>
		/// <value>The size of the erosion kernel in pixel.</value>
		/// <exception cref="ArgumentException">ErosionSizeInPixel must be between 0 and 10</exception>
		public int ErosionSizeInPixel
		{
			get { return m_erosionSizeInPixel; }
			set
			{
				if ((value < 0) || (value > 10))
				{
					throw new ArgumentException("ErosionSizeInPixel must be between 0 and 10");
				}
				if (value != m_erosionSizeInPixel)
				{
					m_erosionSizeInPixel = value;
					NotifyPropertyChange();
				}
			}
		}

		// Vector2(x,y) = Offset(x,y)
		public Vector VdpOffset => new Vector(VdpOffsetX, VdpOffsetY);
		// Size2(x,y) = DistortionInflate(x,y)
		public System.Windows.Size VdpInflate => new System.Windows.Size(VdpInflateX, VdpInflateY);

		/// <summary>Offset in pixels to apply to PDF before rendering image on the Reference side</summary>
		public int VdpOffsetX { get { return m_vdpOffsetX; } set { if (value != m_vdpOffsetX) { m_vdpOffsetX = value; NotifyPropertyChange(); NotifyPropertyChange("VdpOffset"); } } }

		/// <summary>Offset in pixels to apply to PDF before rendering image on the Reference side</summary>
		public int VdpOffsetY { get { return m_vdpOffsetY; } set { if (value != m_vdpOffsetY) { m_vdpOffsetY = value; NotifyPropertyChange(); NotifyPropertyChange("VdpOffset"); } } }

		public int BlinkTimeMS { get { return m_BlinkTimeMS; } set { if (value != m_BlinkTimeMS) { m_BlinkTimeMS = value; NotifyPropertyChange(); } } }

		/// <summary>Pixels that PDF is smaller that image on the reference side on each size (X direction) in pixels to apply to PDF before rendering image on the Reference side</summary>
		public int VdpInflateX { get { return m_vdpInflateX; } set { if (value != m_vdpInflateX) { m_vdpInflateX = value; NotifyPropertyChange(); NotifyPropertyChange("VdpInflate"); } } }

		/// <summary>Pixels that PDF is smaller that image on the reference side on each size (Y direction) in pixels to apply to PDF before rendering image on the Reference side</summary>
		public int VdpInflateY { get { return m_vdpInflateY; } set { if (value != m_vdpInflateY) { m_vdpInflateY = value; NotifyPropertyChange(); NotifyPropertyChange("VdpInflate"); } } }

		/// <summary>
		/// The handler is initialized to an empty delegate, so it is never null and needs no check.
		/// </summary>
		protected void NotifyPropertyChange([CallerMemberName] string propertyName = "")
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

#pragma warning disable 67
		public event PropertyChangedEventHandler PropertyChanged = delegate { };
#pragma warning restore 67

		private bool m_inspectionEnabled;
		private int m_erosionSizeInPixel;
		private bool m_errorsOnWhite;
		private int m_vdpInflateX;
		private int m_vdpInflateY;
		private int m_vdpOffsetY;
		private int m_vdpOffsetX;
		private bool m_inspectionEnabledEnabled;
		private double m_tolerance = 0.5;

		private bool m_ignoreGaps = true;

		private Color m_defectMaskColor = Color.Red;
		private bool m_compareGrey = true;
		private int m_BlinkTimeMS = 250;
	}
} // end namespace BitmapMerge
