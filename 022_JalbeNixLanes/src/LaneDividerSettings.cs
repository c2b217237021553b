/*
 * Holds the job-stored lane layout: divider positions in mm, indexes of disabled lanes, minimum
 * lane width, maximum lane count and a dialog flag. The values derived from pixels come from
 * services and settings that Initialize fetches from the registry. Until they are present,
 * Initialized is false and ValidatePositions returns its input unchanged. Each setter raises
 * PropertyChanged with its own name, and only when the stored value really changes.
 */
namespace JalbeNix.Lanes
{
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using JalbeNix.ServiceRegistry;

using TubeContracts.IO;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

using AuxiliaryFunctions.Extensions;

using static JalbeNix.ServiceRegistry.ServiceExtensions;

[StoreIn(StoreIn.Job)]
public class LaneDividerSettings : ILaneDividerSettings, IInitializableSettings, IAssignableSetting
{
	private IScanModeInspectionSetting m_ScanModeInspectionSettings;
	private IDistortionService m_DistortionService;
	private IUserControlScaleService m_UserControlScaleService;
	private double[] m_PositionsMM = Array.Empty<double>();
	private int[] m_DisabledLanes = Array.Empty<int>();
	private double m_MinLaneWidthMM = 20;
	private int m_MaxNumberOfLanes = 20;
	private bool m_UseEnhancedLaneSettings = true;

	#region ISettings Members

	public IEnumerable<SettingsType> Types
	{
		get
		{
			return new[]
					{
						SettingsType.LaneDivider
					};
		}
	}

	[Description("Sum of used pixels of all cameras.")]
	public int StripeWidthTotalNumberOfUsedPixels
	{
		get
		{
			return this.m_ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels;
		}
	}

	[Description("Width of reference image control.")]
	public int UserControlWindowWidth
	{
		get
		{
			return this.m_UserControlScaleService.UserControlWindowWidth;
		}
	}

	[Description("Scale between UserControlWindowWidth and StripeWidthTotalNumberOfUsedPixels.")]
	public double UserControlScale
	{
		get
		{
			// The scale is window width over used pixels. For example, 800 / 4000 gives 0.2. If
			// the pixel count is 0, the double division gives infinity or NaN instead of throwing.
			return (double)this.UserControlWindowWidth/(double)this.StripeWidthTotalNumberOfUsedPixels;
		}
	}

	[Description("Lane divider positions in housing coordinates.")]
	public double[] PositionsMM
	{
		get
		{
			return this.m_PositionsMM;
		}

		set
		{
			// Validation runs before the comparison, so the stored array is either the given one
			// or the defaults. Equal contents raise no notification.
			value = this.ValidatePositions(value);

			if (!value.SequenceEqual(this.m_PositionsMM))
			{
				this.m_PositionsMM = value;
				this.NotifyPropertyChange();
			}
		}
	}

	[Description("Indexes of disabled lanes.")]
	public int[] DisabledLanes
	{
		get
		{
			return this.m_DisabledLanes;
		}

		set
		{
			// Disabled lane indexes are not range-checked here; the array is kept as given.
			if (!value.SequenceEqual(this.m_DisabledLanes))
			{
				this.m_DisabledLanes = value;
				this.NotifyPropertyChange();
			}
		}
	}

	#region MinLaneWidthMM

	[Description("Minimum lane width in mm.")]
	public double MinLaneWidthMM
	{
		get { return this.m_MinLaneWidthMM; }
		set
		{
			if (value != this.m_MinLaneWidthMM)
			{
				this.m_MinLaneWidthMM = value;
				this.NotifyPropertyChange();
			}
		}
	}

	#endregion MinLaneWidthMM

	#region MaxNumberOfLanes

	[Description("Maximum number of lanes. Shouldn't be higher than 31. Values greater than 20 haven't been tested yet.")]
	public int MaxNumberOfLanes
	{
		get { return this.m_MaxNumberOfLanes; }
		set
		{
			// The value is clamped to 1..64. For example, 100 is stored as 64 and 0 as 1.
			if (value > 64)
			{
				value = 64;
			}

			if (value < 1)
			{
				value = 1;
			}

			if (value != this.m_MaxNumberOfLanes)
			{
				this.m_MaxNumberOfLanes = value;
				this.NotifyPropertyChange();
			}
		}
	}

	#endregion MaxNumberOfLanes

	#region UseEnhancedLaneSettings

	[Description("Show enhanced lane setting dialog instead of numeric key pad.")]
	public bool UseEnhancedLaneSettings
	{
		get { return this.m_UseEnhancedLaneSettings; }
		set
		{
			if (value != this.m_UseEnhancedLaneSettings)
			{
				this.m_UseEnhancedLaneSettings = value;
				this.NotifyPropertyChange();
			}
		}
	}

	#endregion UseEnhancedLaneSettings

	#endregion ISettings Members

	#region INotifyPropertyChanged Members

	/// <summary>
	/// The event starts with an empty handler, so NotifyPropertyChange can invoke it with no null
	/// check.
	/// </summary>
	public event PropertyChangedEventHandler PropertyChanged = (e, l) => { };

	#endregion

	#region IInitializableSettings Members

	public bool Initialized
	{
		get 
		{
			// All three registry lookups must have resolved, and Initialize sets them.
			return (this.m_DistortionService != null 
					&& this.m_ScanModeInspectionSettings != null 
					&& this.m_UserControlScaleService != null);
		}
	}

	#endregion IInitializableSettings Members

	#region IAssignableSetting Members

	public void AssignAs(object source, StoreIn storeIn)
	{
		if (storeIn == StoreIn.Job)
		{
			if (source is LaneDividerSettings ldiSource)
			{
				// PositionsMM is assigned last, and it is validated on the way in. The closing
				// empty property name tells listeners that all properties may have changed.
				this.MaxNumberOfLanes = ldiSource.MaxNumberOfLanes;
				this.MinLaneWidthMM = ldiSource.MinLaneWidthMM;
				this.DisabledLanes = ldiSource.DisabledLanes;
				this.PositionsMM = ldiSource.PositionsMM;
				this.NotifyPropertyChange(string.Empty);
			}
		}
	}

	#endregion

	#region Verification

	/// <summary>
	/// Validates lane divider positions.
	/// If divider positions are unset or out of range the function
	/// returns default divider positions to cover the used section
	/// of the web.
	/// </summary>
	public double[] ValidatePositions(double[] positions)
	{
		// Before initialization there is no pixel-to-mm mapping, so the input passes through
		// untouched, even when it is null.
		if (this.m_DistortionService == null)
		{
			return positions;
		}

		// Input counts as invalid when it is null, has fewer than two entries, or holds NaN or
		// infinity.
		bool invalid = positions == null || positions.Length < 2 || positions.Any(x => double.IsNaN(x) || double.IsInfinity(x));

		if (invalid)
		{
			// The default is one lane spanning the used pixel range, from pixel 0 to the total
			// used pixels, converted to mm. It is ordered ascending because the mapping may run in
			// reverse. For example, 0 → 500 mm and 4000 → 100 mm gives {100, 500}.
			double left = this.m_DistortionService.GetAbsolutePositionOutsideMM(0);
			double right = this.m_DistortionService.GetAbsolutePositionOutsideMM(this.StripeWidthTotalNumberOfUsedPixels);

			return new[] { Math.Min(left, right), Math.Max(left, right) };
		}
		else
		{
			double left = this.m_DistortionService.GetAbsolutePositionOutsideMM(0);
			double right = this.m_DistortionService.GetAbsolutePositionOutsideMM(this.StripeWidthTotalNumberOfUsedPixels);

			// A single position outside that range discards the whole array, and the recursive
			// call with null returns the defaults.
			if (positions.Any(x => x < Math.Min(left, right) || x > Math.Max(left, right)))
			{
				return ValidatePositions(null);
			}
		}

		return positions;
	}

	#endregion

	#region Notifications

	private void NotifyPropertyChange([CallerMemberName] string propertyName = "")
	{
		this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
	}

	#endregion Notifications

	#region IInitializable

	public void Initialize()
	{
		// A repeat call does nothing once all three references are set. Otherwise all three are
		// fetched again, and `as` leaves a reference null if the registry entry has another type.
		if (this.Initialized)
		{
			return;
		}

		this.m_ScanModeInspectionSettings = Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
		this.m_DistortionService = Services[ServiceType.Distortion] as IDistortionService;
		this.m_UserControlScaleService = Services[ServiceType.UserControlScale] as IUserControlScaleService;
	}

	#endregion IInitializable
}
}
