namespace JalbeNix.Lanes
{
using System;
using System.Collections.Generic;
using System.Linq;

using JalbeNix.ServiceRegistry;

using TubeContracts;
using TubeContracts.Inspection;
using TubeContracts.Infrastructure;
using System.Diagnostics;

using static JalbeNix.ServiceRegistry.ServiceExtensions;

[DebuggerDisplay("Index={Index}, LeftMM={LeftMM}, WidthMM={WidthMM}, LeftCam={LeftCam}, WidthCam={WidthCam}")]
public class Lane : IWebLane, ILane
{
	#region Data Members

	private readonly LaneService m_Owner;
	private readonly int m_Index;
	private double m_LeftMM;
	private double m_WidthMM;
	private readonly Lane m_Previous;
	private Lane m_Next;
	internal bool m_Enabled = true;
	private bool m_NotificationEnabled = true;

	private readonly IDistortionService m_DistortionService = Services[ServiceType.Distortion] as IDistortionService;

	#endregion

	#region Constructors

	/// <summary>
	/// First lane: the only one that stores its own left position, with index 0.
	/// </summary>
	public Lane(LaneService owner, double leftMM, double widthMM, bool enabled = true)
	{
		this.m_Owner = owner;
		this.m_Index = 0;
		this.m_LeftMM = leftMM;
		this.m_WidthMM = widthMM;
		this.m_Enabled = enabled;
	}

	/// <summary>
	/// Links itself after previous; its left edge is derived from the previous lane's right edge.
	/// </summary>
	public Lane(LaneService owner, Lane previous, double widthMM, bool enabled = true)
	{
		this.m_Owner = owner;
		this.m_Index = previous.Index + 1;
		this.m_WidthMM = widthMM;
		this.m_Previous = previous;
		this.m_Previous.m_Next = this;
		this.m_Enabled = enabled;
	}

	#endregion

	public bool Enabled
	{
		get
		{
			return this.m_Enabled;
		}

		set
		{
			// Disabling is refused when no other lane in the chain is enabled, so at least one
			// lane stays enabled.
			bool found = false;

			if (!value)
			{
				for (Lane l = this.m_Previous; l != null; l = l.m_Previous)
				{
					if (l.Enabled)
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					for (Lane l = this.m_Next; l != null; l = l.m_Next)
					{
						if (l.Enabled)
						{
							found = true;
							break;
						}
					}
				}

				if (!found)
				{
					value = true;
				}
			}

			if (this.m_Enabled != value)
			{
				this.m_Enabled = value;

				this.FireLaneChanged();
			}
		}
	}

	#region ILane Members

	public int Index
	{
		get { return this.m_Index; }
	}

	public bool EquallyOriented
	{
		get { return this.m_DistortionService.EquallyOriented; }
	}

	/// <summary>
	/// Removes a divider by rebuilding all lanes from the first left edge and widths. Divider 0
	/// drops the first lane and moves the left edge right; divider LaneCount drops the last lane;
	/// others merge the two lanes beside it.
	/// </summary>
	public void Remove(int dividerIndex, bool rotated = false)
	{
		if (this.LaneCount > 1)
		{
			Lane l = this.FirstLane;

			double lm = l.m_LeftMM;
			List<(double width, bool enabled)> positions = new List<(double, bool)>()
			{
				(l.m_WidthMM, l.m_Enabled)
			};

			while (l.m_Next != null)
			{
				l = l.m_Next;

				positions.Add((l.m_WidthMM, l.m_Enabled));
			}

			// Divider indices are mirrored when rotated and again when the camera order runs right
			// to left; both together cancel out.
			if (rotated)
			{
				dividerIndex = this.LaneCount - dividerIndex;
			}

			if (this.FirstLane.LeftCam > this.LastLane.LeftCam)
			{
				dividerIndex = this.LaneCount - dividerIndex;
			}

			if (dividerIndex == 0)
			{
				lm += positions[0].width;
				positions.RemoveAt(0);
			}
			else if (dividerIndex == this.LaneCount)
			{
				positions.RemoveAt(positions.Count - 1);
			}
			else
			{
				// Add enabled Information if one of the connecting lanes are enabled
				positions[dividerIndex - 1] = (positions[dividerIndex - 1].width + positions[dividerIndex].width, 
					positions[dividerIndex - 1].enabled || positions[dividerIndex].enabled);
				positions.RemoveAt(dividerIndex);
			}

			this.m_Owner.SetLanes(lm, positions);
		}
	}

	public double LeftMM
	{
		get
		{
			// Only the first lane stores a left edge; later lanes add up widths along the chain.
			return (m_Index > 0) ? m_Previous.LeftMM + m_Previous.WidthMM : m_LeftMM;
		}

		set
		{
			if (this.m_Index == 0)
			{
				// fixed left.
				if (this.m_LeftMM != value)
				{
					double delta = value - this.m_LeftMM;

					// Moving the fixed left edge changes width by the opposite amount; the width
					// floor is applied before the web-edge limit, which may override it.
					if (this.m_WidthMM - delta < this.m_Owner.MinLaneWidthMM)
					{
						delta = this.m_WidthMM - this.m_Owner.MinLaneWidthMM;
					}

					if (this.m_LeftMM + delta < this.m_Owner.MinLeftMM)
					{
						delta = this.m_Owner.MinLeftMM - this.m_LeftMM;
					}

					this.m_WidthMM -= delta;
					this.m_LeftMM += delta;

					this.FireLaneChanged();
				}
			}
			else
			{
				// Move right edge of previous to new location.

				double oldLeft = LeftMM;

				if (oldLeft != value)
				{
					double delta = value - oldLeft;
					if (this.WidthMM - delta < this.Settings.MinLaneWidthMM)
					{
						delta = this.WidthMM - this.Settings.MinLaneWidthMM;
					}

					// Notifications are muted while both neighbours change, so listeners get one
					// event for the combined move, not two half-done states.
					this.m_Previous.m_NotificationEnabled = false;
					double oldWidth = this.m_Previous.WidthMM;
					this.m_Previous.WidthMM += delta;
					// The previous width may have been clamped, so this lane shrinks only by what
					// the previous lane actually grew.
					delta = this.m_Previous.WidthMM - oldWidth;
					this.m_Previous.m_NotificationEnabled = true;

					this.m_NotificationEnabled = false;
					this.WidthMM -= delta;
					this.m_NotificationEnabled = true;

					// Fires only if the edge really moved after all clamping.
					if (oldLeft != this.LeftMM)
					{
						this.FireLaneChanged();
					}
				}
			}
		}
	}

	/// <summary>
	/// Moves all lanes at once by adding the distance value to each lane. If
	/// the left most lane reached its left limit, the move is limited by the
	/// actual move of the left most lane.
	/// </summary>
	/// <param name="distance">Distance to move all lanes in mm.</param>
	public void MoveAllLanesMM(double distance)
	{
		Lane firstLane = this.FirstLane;

		double oldLeftMM = firstLane.LeftMM;
		double newLeftMM = oldLeftMM + distance;

		// The visible web in mm; the mapping may run either way, hence min and max.
		double left = this.m_DistortionService.GetAbsolutePositionOutsideMM(0);
		double right = this.m_DistortionService.GetAbsolutePositionOutsideMM(this.Settings.StripeWidthTotalNumberOfUsedPixels);
		var minMM = Math.Min(left, right);
		var maxMM = Math.Max(left, right);

		if (newLeftMM < minMM)
		{
			newLeftMM = minMM;
		}

		if (newLeftMM > maxMM)
		{
			newLeftMM = maxMM;
		}

		// Moving left only needs the first lane's clamped left; moving right is also held back so
		// the last lane's right edge stays within the web.
		if (newLeftMM <= firstLane.m_LeftMM)
		{
			firstLane.m_LeftMM = newLeftMM;
		}
		else
		{
			double moveDistance = newLeftMM - firstLane.m_LeftMM;
			double newRightMM = this.LastLane.RightMM + moveDistance;

			if (newRightMM > maxMM)
			{
				moveDistance -= newRightMM - maxMM;
			}

			firstLane.m_LeftMM += moveDistance;
		}

		this.FireLaneChanged();
	}

	public double WidthMM
	{
		get
		{
			return this.m_WidthMM;
		}

		set
		{
			if (this.m_WidthMM != value)
			{
				if (value < this.m_Owner.MinLaneWidthMM)
				{
					value = this.m_Owner.MinLaneWidthMM;
				}

				// Width is capped so the right edge stays inside the owner's maximum.
				if (this.LeftMM + value > this.m_Owner.MaxRightMM)
				{
					value = this.m_Owner.MaxRightMM - this.LeftMM;
				}

				if (value != this.m_WidthMM)
				{
					this.m_WidthMM = value;
					this.FireLaneChanged();
				}
			}
		}
	}

	public double RightMM
	{
		get { return LeftMM + WidthMM; }
	}

	public int LeftCam
	{
		get 
		{
			// When the camera is not equally oriented, mm left and right map to camera right and
			// left, so the edges swap.
			if (this.EquallyOriented == false)
			{
				return (int)Math.Round(this.m_DistortionService.GetAbsolutePositionOutsidePX(RightMM));
			}

			return (int)Math.Round(this.m_DistortionService.GetAbsolutePositionOutsidePX(LeftMM)); 
		}
		set 
		{
			if (this.EquallyOriented)
			{
				SetLeftMM(value);
			}
			else
			{
				SetRightMM(value);
			}
		}
	}

	public int WidthCam { get { return Math.Abs(RightCam - LeftCam); } }

	public int RightCam
	{
		get 
		{
			if (this.EquallyOriented == false)
			{
				return (int)Math.Round(this.m_DistortionService.GetAbsolutePositionOutsidePX(LeftMM));
			}

			return (int)Math.Round(this.m_DistortionService.GetAbsolutePositionOutsidePX(RightMM)); 
		}
		set 
		{
			int currentValue = RightCam;

			if (value != currentValue)
			{
				if (EquallyOriented)
				{
					SetRightMM(value);
				}
				else
				{
					SetLeftMM(value);
				}
			}
		}
	}

	private void SetLeftMM(int value)
	{
		// Because we are exactly one-to-one mapped we can directly use relative
		// position values that were returned by the positioner.
		var newLeftAbsMM = this.m_DistortionService.GetAbsolutePositionOutsideMM(value);
		var deltaMM = newLeftAbsMM - LeftMM;

		this.LeftMM += deltaMM;
	}

	private void SetRightMM(int value)
	{
		// Because we are exactly one-to-one mapped we can directly use relative
		// position values that were returned by the positioner.
		var newRightAbsMM = this.m_DistortionService.GetAbsolutePositionOutsideMM(value);
		var deltaMM = newRightAbsMM - RightMM;

		// A right edge is shared with the next lane's left, so it is moved there; only the last
		// lane changes its own width.
		if (m_Next != null)
		{
			m_Next.LeftMM += deltaMM;
		}
		else
		{
			this.WidthMM = this.WidthMM + deltaMM;
		}
	}

	public int LeftScreen
	{
		// Screen units are camera pixels times the control scale, rounded; setters divide back, so
		// round trips may shift by a pixel.
		get { return (int)Math.Round((LeftCam * this.Settings.UserControlScale)); }

		set
		{
			LeftCam = (int) Math.Round(value / this.Settings.UserControlScale);
		}
	}

	public int WidthScreen
	{
		get { return (int)Math.Round((WidthCam * this.Settings.UserControlScale)); }
	}

	public int RightScreen
	{
		get { return (int)Math.Round((RightCam * this.Settings.UserControlScale)); }

		set
		{
			RightCam = (int)Math.Round(value / this.Settings.UserControlScale);
		}
	}

	#endregion ILane Members

	#region Properties

	internal ILaneDividerSettings Settings
	{
		get { return this.m_Owner.LaneDividerSettings; }
	}

	#endregion

	#region Event: LaneChanged

	internal event Action LaneChanged = () => { };

	#endregion

	#region Private Utility Methods

	private Lane FirstLane
	{
		get
		{
			Lane l = this;
			while (l.m_Previous != null)
			{
				l = l.m_Previous;
			}

			return l;
		}
	}

	private Lane LastLane
	{
		get
		{
			Lane l = this;
			while (l.m_Next != null)
			{
				l = l.m_Next;
			}

			return l;
		}
	}

	internal void FireLaneChanged()
	{
		if (m_NotificationEnabled)
		{
			LaneChanged();
		}
	}

	private int LaneCount
	{
		get
		{
			// Indices run 0..n-1 along the chain, so the count is the last index plus one.
			return this.LastLane.Index + 1;
		}
	}

	public int UndistortedLeftCam
	{
		get
		{
			// Because we are exactly one-to-one mapped the buffer index
			// represents the ABSOLUTE coordinate relative to the global origin, 
			// so no need to shift anymore.
			
			return (int)Math.Round(this.m_DistortionService.Undistort(LeftCam));
		}

		set
		{
			// Because we are exactly one-to-one mapped the buffer index
			// represents the ABSOLUTE coordinate relative to the global origin, 
			// so no need to shift anymore.

			if (value != this.UndistortedLeftCam)
			{
				int positionPX = (int)Math.Round(this.m_DistortionService.Distort(value));
				LeftCam = positionPX;
			}
		}
	}

	public int UndistortedRightCam
	{
		get
		{
			// Because we are exactly one-to-one mapped the buffer index
			// represents the ABSOLUTE coordinate relative to the global origin, 
			// so no need to shift anymore.
			
			return (int)Math.Round(this.m_DistortionService.Undistort(RightCam));
		}

		set
		{
			// Because we are exactly one-to-one mapped the buffer index
			// represents the ABSOLUTE coordinate relative to the global origin, 
			// so no need to shift anymore.

			if (value != this.UndistortedRightCam)
			{
				int positionPX = (int)Math.Round(this.m_DistortionService.Distort(value));
				RightCam = positionPX;
			}
		}
	}
	public int UndistortedWidthCam
	{
		get
		{
			return UndistortedRightCam - UndistortedLeftCam;
		}
	}

	#endregion Private Utilities
}
}
