/*
 * Each divider is tied to one lane and stands for that lane's left edge, or its right edge when it
 * is the last divider. Screen, Reference and UndistortedReference read the matching edge in
 * screen, camera or undistorted camera units. Setting any of them goes through Move. Move either
 * sets that one edge property by reflection, or, with MoveTogether on, turns the change into a
 * millimetre delta that shifts all lanes or the web offset. A moved edge is then shown in a timed
 * status message.
 */
namespace JalbeNix.Lanes
{
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

using JalbeNix.ServiceRegistry;

using TubeContracts.Configuration;
using TubeContracts.Inspection;
using TubeContracts.Infrastructure;

using static JalbeNix.ServiceRegistry.ServiceExtensions;

internal class LaneDivider : ILaneDivider
{
	private readonly int m_index;
	private readonly RotatingLane m_Lane;
	private readonly double m_ScreenToCamScaling;
	private readonly bool m_IsLastDivider;

	public LaneDivider(int index, RotatingLane lane, bool lastDivider, double screenToCamScaling)
	{
		this.m_index = index;
		this.m_Lane = lane;
		this.m_IsLastDivider = lastDivider;
		this.m_ScreenToCamScaling = screenToCamScaling;
	}

	public double MM
	{
		get
		{
			return this.m_IsLastDivider ? this.m_Lane.RightMM : this.m_Lane.LeftMM;
		}
	}

	public bool MoveTogether
	{
		get;
		set;
	}

	public bool MoveWeb
	{
		get;
		set;
	}

	public void Remove()
	{
		this.m_Lane.Remove(this.m_index);
	}

	public void ForceRefresh()
	{
		this.m_Lane.m_Lane.FireLaneChanged();
	}

	private static ILaneService LaneService
	{
		get
		{
			return Services[ServiceType.Lane] as ILaneService;
		}
	}

	private static IDistortionService DistortionService
	{
		get
		{
			return Services[ServiceType.Distortion] as IDistortionService;
		}
	}

	private static IDistortionOffsetSettings DistortionOffsetSettings
	{
		get
		{
			return Settings[SettingsType.DistortionOffset] as IDistortionOffsetSettings;
		}
	}

	private IUserIOConversionService UserIOConversionService
	{
		get
		{
			return Services[ServiceType.UserIOConversion] as IUserIOConversionService;
		}
	}

	private IStatusMessageService StatusMessageService
	{
		get
		{
			return Services[ServiceType.StatusMessage] as IStatusMessageService;
		}
	}

	public int Screen
	{
		get
		{
			return (this.m_IsLastDivider ? this.m_Lane.RightScreen : this.m_Lane.LeftScreen);
		}

		set
		{
			if (Screen != value)
			{
				if (this.m_IsLastDivider)
				{
					Move(nameof(Lane.RightScreen), value);
				}
				else
				{
					Move(nameof(Lane.LeftScreen), value);
				}
			}
		}
	}

	public int Reference
	{
		get
		{
			return (this.m_IsLastDivider ? this.m_Lane.RightCam : this.m_Lane.LeftCam);
		}

		set
		{
			if (value != Reference)
			{
				if (this.m_IsLastDivider)
				{
					Move(nameof(Lane.RightCam), value);
				}
				else
				{
					Move(nameof(Lane.LeftCam), value);
				}
			}
		}
	}

	public int UndistortedReference
	{
		get
		{
			return (this.m_IsLastDivider ? this.m_Lane.UndistortedRightCam : this.m_Lane.UndistortedLeftCam);
		}

		set
		{
			if (value != this.UndistortedReference)
			{
				if (this.m_IsLastDivider)
				{
					Move(nameof(Lane.UndistortedRightCam), value);
				}
				else
				{
					Move(nameof(Lane.UndistortedLeftCam), value);
				}
			}
		}
	}

	/// <summary>
	/// The edge property is looked up by name on the lane's runtime type. The caller name comes
	/// from CallerMemberName and is only used to tell whether the value is in screen units.
	/// </summary>
	private void Move(string propertyName, int value, [CallerMemberName] string caller = "")
	{
		PropertyInfo property = this.m_Lane.GetType().GetProperty(propertyName);

		if (this.MoveTogether)
		{
			int v2 = (int)property.GetValue(this.m_Lane);

			// Screen values are divided by m_ScreenToCamScaling so the delta is worked out in
			// camera pixels. For example, with scaling 0.5, screen values 200 and 180 become 400
			// and 360.
			if (caller == nameof(Screen))
			{
				value = (int)Math.Round(value / this.m_ScreenToCamScaling);
				v2 = (int)Math.Round(v2 / this.m_ScreenToCamScaling);
			}

			// Both values are mirrored against MaxRightCam before they are converted to mm. For
			// example, with MaxRightCam 4000, 400 becomes 3600.
			if (this.m_Lane.Rotated)
			{
				int maxCam = LaneService.MaxRightCam;
				value = maxCam - value;
				v2 = maxCam - v2;
			}

			double v2Abs = DistortionService.GetAbsolutePositionOutsideMM(v2);
			double v1Abs = DistortionService.GetAbsolutePositionOutsideMM(value);

			// The delta is the target minus the current edge, both in absolute mm.
			double delta = v1Abs - v2Abs;

			// The delta is first limited by the lane service, and the web offset is then moved the
			// opposite way. Any exception in this block resets the offset to zero.
			if (this.MoveWeb && DistortionOffsetSettings.AllowWebMovement)
			{
				try
				{
					delta = LaneService.LimitMoveDistanceMM(delta);
					DistortionOffsetSettings.WebOffsetMM -= delta;
				}
				catch
				{
					// if ALOT is not configured for web movements, we set it to zero
					DistortionOffsetSettings.WebOffsetMM = 0;
				}
			}
			else
			{
				// Without web movement, every lane shifts by the delta, and the status shows the
				// lane service's new left edge.
				this.m_Lane.MoveAllLanesMM(delta);
				this.UpdateStatusMessage(LaneService.LeftMM);
			}
		}
		else
		{
			// A single move changes only this edge, and the status shows this divider's own MM.
			property.SetValue(this.m_Lane, value);
			this.UpdateStatusMessage(this.MM);
		}
	}

	private void UpdateStatusMessage(double pos)
	{
		string position = this.UserIOConversionService.MMToUser(pos);
		string unit = UserIOConversionService.UserUnitMM;

		this.StatusMessageService.SetText($"{Resources.LANE_POSITION}: {position} {unit}", 3);
	}
}
}
