using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;

namespace JalbeNix.PdfValidation.Confirmation
{
	/// <summary>
	/// Persisted settings for the confirmation view. Properties marked XmlIgnore hold the current
	/// view state only and are not serialized. The others keep their defaults until they are set.
	/// </summary>
	[StoreIn(StoreIn.System)]
	public class PdfConfirmationSettings : ISettings, INotifyPropertyChanged
	{
		/// <inheritdoc/> 
		public event PropertyChangedEventHandler PropertyChanged;

		/// <inheritdoc/> 
		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			// The name is passed explicitly by every setter, so CallerMemberName only applies when
			// this is called without an argument.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private double m_minimumGridElementSize_mm = 5;

		/// <summary>
		/// Minimum grid element size in mm.
		/// </summary>
		public double MinimumGridElementSize_mm
		{
			get { return m_minimumGridElementSize_mm; }
			set
			{
				// Exact double comparison is used, so only a value that differs bit for bit raises
				// PropertyChanged.
				if (m_minimumGridElementSize_mm != value)
				{
					m_minimumGridElementSize_mm = value;
					OnPropertyChanged(nameof(MinimumGridElementSize_mm));
				}
			}
		}

		private double m_gridElementSize_mm = 30;

		/// <summary>
		/// Size of each grid element in mm.
		/// </summary>
		public double GridElementSize_mm
		{
			get { return m_gridElementSize_mm; }
			set
			{
				if (m_gridElementSize_mm != value)
				{
					m_gridElementSize_mm = value;
					OnPropertyChanged(nameof(GridElementSize_mm));
				}
			}
		}

		private int m_maxNumberOfGridElementSizeEntries = 10;

		/// <summary>
		/// Maximum number of grid element size entries.
		/// </summary>
		public int MaxNumberOfGridElementSizeEntries
		{
			get { return m_maxNumberOfGridElementSizeEntries; }
			set
			{
				if (m_maxNumberOfGridElementSizeEntries != value)
				{
					m_maxNumberOfGridElementSizeEntries = value;
					OnPropertyChanged(nameof(MaxNumberOfGridElementSizeEntries));
				}
			}
		}

		/// <summary>
		/// Not serialized, so after a load this is always 0 no matter what was selected before.
		/// </summary>
		private int m_selectedGridElementSizeIndex;

		/// <summary>
		/// Index of the selected grid element size.
		/// </summary>
		[XmlIgnore]
		public int SelectedGridElementSizeIndex
		{
			get { return m_selectedGridElementSizeIndex; }
			set
			{
				if (m_selectedGridElementSizeIndex != value)
				{
					m_selectedGridElementSizeIndex = value;
					OnPropertyChanged(nameof(SelectedGridElementSizeIndex));
				}
			}
		}

		/// <summary>
		/// The default of 1 maps to the medium duration in CurrentFadingDuration_ms.
		/// </summary>
		private int m_fadingSpeedIndex = 1;

		/// <summary>
		/// Index of the fading speed.
		/// </summary>
		public int FadingSpeedIndex
		{
			get { return m_fadingSpeedIndex; }
			set
			{
				if (m_fadingSpeedIndex != value)
				{
					m_fadingSpeedIndex = value;
					OnPropertyChanged(nameof(FadingSpeedIndex));
				}
			}
		}

		/// <summary>
		/// Blink speed interval for slow blinking (in ms).
		/// </summary>
		public int BlinkSpeedIntervalSlow_ms { get; set; } = 1500;

		/// <summary>
		/// Blink speed interval for medium blinking (in ms).
		/// </summary>
		public int BlinkSpeedIntervalMedium_ms { get; set; } = 1000;

		/// <summary>
		/// Blink speed interval for fast blinking (in ms).
		/// </summary>
		public int BlinkSpeedIntervalFast_ms { get; set; } = 500;

		/// <summary>
		/// Duration of slow fading (in ms).
		/// </summary>
		public int FadingDurationSlow_ms { get; set; } = 3000;

		/// <summary>
		/// Duration of medium fading (in ms).
		/// </summary>
		public int FadingDurationMedium_ms { get; set; } = 2000;

		/// <summary>
		/// Duration of fast fading (in ms).
		/// </summary>
		public int FadingDurationFast_ms { get; set; } = 1000;

		/// <summary>
		/// Current duration of fading transition.
		/// </summary>
		public int CurrentFadingDuration_ms
		{
			get
			{
				// Index 1 is medium, 2 is fast, and every other value, including 0 and any out of
				// range value, falls back to slow. With the defaults that gives 2000, 1000 and
				// 3000 ms.
				switch (FadingSpeedIndex)
				{
					case 1:
						return FadingDurationMedium_ms;
					case 2:
						return FadingDurationFast_ms;
					default:
						return FadingDurationSlow_ms;
				}
			}
		}

		private bool m_faingModeAutoReverse = true;

		/// <summary>
		/// Whether the fading mode is auto reverse.
		/// </summary>
		public bool FadingModeAutoReverse
		{
			get { return m_faingModeAutoReverse; }
			set
			{
				if (m_faingModeAutoReverse != value)
				{
					m_faingModeAutoReverse = value;
					OnPropertyChanged(nameof(FadingModeAutoReverse));
				}
			}
		}

		private DisplayModes m_displayMode;

		/// <summary>
		/// Display mode used during confirmation.
		/// </summary>
		public DisplayModes DisplayMode
		{
			get { return m_displayMode; }
			set
			{
				if (m_displayMode != value)
				{
					m_displayMode = value;
					OnPropertyChanged(nameof(DisplayMode));
				}
			}
		}

		/// <summary>
		/// Index of the display mode used during confirmation.
		/// </summary>
		[XmlIgnore]
		public int DisplayModeIndex
		{
			// This mirrors DisplayMode as an integer for index based bindings. It has no storage
			// of its own, so its changes are reported under the DisplayMode property name.
			get { return (int)DisplayMode; }
			// The cast is not range checked, so an index that has no DisplayModes member is stored
			// as it is.
			set { DisplayMode = (DisplayModes)value; }
		}

		private bool m_defectMarkerHidden;

		/// <summary>
		/// Whether the defect marker is hidden.
		/// </summary>
		public bool DefectMarkerHidden
		{
			get { return m_defectMarkerHidden; }
			set
			{
				if (m_defectMarkerHidden != value)
				{
					m_defectMarkerHidden = value;
					OnPropertyChanged(nameof(DefectMarkerHidden));
				}
			}
		}

		private int m_gridElementExpansionPercentageIndex;

		/// <summary>
		/// Index of the grid element expansion percentage.
		/// </summary>
		public int GridElementExpansionPercentageIndex
		{
			get { return m_gridElementExpansionPercentageIndex; }
			set
			{
				if (m_gridElementExpansionPercentageIndex != value)
				{
					m_gridElementExpansionPercentageIndex = value;
					OnPropertyChanged(nameof(GridElementExpansionPercentageIndex));
				}
			}
		}

		private int m_totalNumberOfGridElements;

		/// <summary>
		/// Total number of grid elements.
		/// </summary>
		[XmlIgnore]
		public int TotalNumberOfGridElements
		{
			get { return m_totalNumberOfGridElements; }
			set
			{
				if (m_totalNumberOfGridElements != value)
				{
					m_totalNumberOfGridElements = value;
					OnPropertyChanged(nameof(TotalNumberOfGridElements));
				}
			}
		}

		private int m_numberOfGridDefects;

		/// <summary>
		/// Number of grid defects.
		/// </summary>
		[XmlIgnore]
		public int NumberOfGridDefects
		{
			get { return m_numberOfGridDefects; }
			set
			{
				if (m_numberOfGridDefects != value)
				{
					m_numberOfGridDefects = value;
					OnPropertyChanged(nameof(NumberOfGridDefects));
				}
			}
		}

		private int m_selectedGridDefect;

		/// <summary>
		/// Currently selected grid defect index.
		/// </summary>
		[XmlIgnore]
		public int SelectedGridDefect
		{
			get { return m_selectedGridDefect; }
			set
			{
				if (m_selectedGridDefect != value)
				{
					m_selectedGridDefect = value;
					OnPropertyChanged(nameof(SelectedGridDefect));
				}
			}
		}

		/// <summary>
		/// The defect details are kept as strings so they can be shown without further formatting.
		/// They start as null.
		/// </summary>
		private string m_gridElementDefectArea;

		/// <summary>
		/// Defect area of the grid element.
		/// </summary>
		[XmlIgnore]
		public string GridElementDefectArea
		{
			get { return m_gridElementDefectArea; }
			set
			{
				if (m_gridElementDefectArea != value)
				{
					m_gridElementDefectArea = value;
					OnPropertyChanged(nameof(GridElementDefectArea));
				}
			}
		}

		private string m_gridElementDefectAreaRatio;

		/// <summary>
		/// Ratio of defect area of the grid element.
		/// </summary>
		[XmlIgnore]
		public string GridElementDefectAreaRatio
		{
			get { return m_gridElementDefectAreaRatio; }
			set
			{
				if (m_gridElementDefectAreaRatio != value)
				{
					m_gridElementDefectAreaRatio = value;
					OnPropertyChanged(nameof(GridElementDefectAreaRatio));
				}
			}
		}

		private string m_gridElementWidth;

		/// <summary>
		/// Width of the grid element.
		/// </summary>
		[XmlIgnore]
		public string GridElementWidth
		{
			get { return m_gridElementWidth; }
			set
			{
				if (m_gridElementWidth != value)
				{
					m_gridElementWidth = value;
					OnPropertyChanged(nameof(GridElementWidth));
				}
			}
		}

		private string m_gridElementHeight;

		/// <summary>
		/// Height of the grid element.
		/// </summary>
		[XmlIgnore]
		public string GridElementHeight
		{
			get { return m_gridElementHeight; }
			set
			{
				if (m_gridElementHeight != value)
				{
					m_gridElementHeight = value;
					OnPropertyChanged(nameof(GridElementHeight));
				}
			}
		}

		/// <inheritdoc/> 
		public IEnumerable<SettingsType> Types
		{
			// These settings are reported only as user settings.
			get { return new[] { SettingsType.PDFConfirmation }; }
		}
	}
}
