namespace JalbeNix.Lanes
{
using System;
using System.Collections.Generic;
using System.Linq;

using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

using static JalbeNix.ServiceRegistry.ServiceExtensions;

public static class LaneDividerSettingsExtensions
{
	/// <summary>
	/// Stores one more position than there are lanes: every left edge plus the right edge of the
	/// last lane. Lanes must not be empty.
	/// </summary>
	public static void SetLanes(this ILaneDividerSettings me, List<Lane> lanes)
	{
		double[] positions = new double[lanes.Count + 1];

		List<int> disabledLanes = new List<int>();

		for (int i = 0, cnt = lanes.Count; i < cnt; i++)
		{
			positions[i] = lanes[i].LeftMM;

			if (!lanes[i].Enabled)
			{
				disabledLanes.Add(i);
			}
		}

		//set last position
		positions[lanes.Count] = lanes.Last().RightMM;

		// Disabled lanes are written before positions, so listeners of the position change already
		// see the matching disabled set.
		me.DisabledLanes = disabledLanes.ToArray();
		me.PositionsMM = positions;
	}

	/// <summary>
	/// Returns a collection of Lane objects based on the lane divider position settings.
	/// </summary>
	/// <param name="offset">Offset in mm. This value is added to each lane divider position.</param>
	public static List<Lane> GetLanes(this ILaneDividerSettings me, LaneService owner, double offset = 0)
	{
		// A zero offset passes the stored array unchanged instead of building a shifted copy.
		if (offset == 0)
		{
			return me.GetLanes(me.PositionsMM, owner);
		}
		else
		{
			return me.GetLanes(me.PositionsMM.Select(x => x + offset).ToArray(), owner);
		}
	}

	public static List<Lane> GetLanes(this ILaneDividerSettings me, double[] positions, LaneService owner)
	{
		List<double> widths = new List<double>();
		double left = 0;

		for (var i = 0; i < positions.Length - 1; i++)
		{
			double curr = me.LimitPosition(positions[i]);
			// Width is measured between clamped positions, so a divider outside the used pixels
			// yields a zero or negative width that is dropped below.
			double width = me.LimitPosition(positions[i + 1]) - curr;

			if (i == 0)
			{
				left = curr; 
				widths.Add(width);
			}
			else
			{
				widths.Add(width);
			}
		}

		widths.RemoveAll(x => x <= 0);

		// Too-narrow lanes are merged into their right neighbour; the last lane, having none, is
		// merged into its left one. Example with minimum 20: widths 5, 30, 10 become 35 and 10,
		// then 45.
		while (widths.Count > 1 && widths.Any(x => x < me.MinLaneWidthMM))
		{
			for (var i = 0; i < widths.Count - 1;)
			{
				if (widths[i] < me.MinLaneWidthMM)
				{
					widths[i] += widths[i + 1];
					widths.RemoveAt(i + 1);
				}

				// Only advance once the merged lane is wide enough, so a run of narrow lanes keeps
				// folding into the same lane.
				if (widths[i] >= me.MinLaneWidthMM)
				{
					i++;
				}
			}

			if (widths.Count > 1 && widths[widths.Count - 1] < me.MinLaneWidthMM)
			{
				widths[widths.Count - 2] += widths[widths.Count - 1];
				widths.RemoveAt(widths.Count - 1);
			}
		}

		if (widths.Count == 1 && widths[0] < me.MinLaneWidthMM)
		{
			// A lone lane narrower than the minimum is widened, with the minimum passed through
			// the position clamp.
			widths[0] = me.LimitPosition(me.MinLaneWidthMM);
		}

		// Extra lanes beyond the maximum are cut from the right, so the total width can shrink.
		if (widths.Count > me.MaxNumberOfLanes)
		{
			widths.RemoveRange(me.MaxNumberOfLanes, widths.Count - me.MaxNumberOfLanes);
		}

		// With no usable widths left, one lane covers the whole used section of the web.
		if (widths.Count < 1)
		{
			double leftAbs = DistortionService.GetAbsolutePositionOutsideMM(0);
			double rightAbs = DistortionService.GetAbsolutePositionOutsideMM(me.StripeWidthTotalNumberOfUsedPixels);

			double width = Math.Abs(leftAbs - rightAbs);

			left = Math.Min(leftAbs, rightAbs);

			widths.Add(width);
		}

		List<Lane> result = new List<Lane>();

		for (int i = 0, cnt = widths.Count; i < cnt; i++)
		{
			if (i == 0)
			{
				result.Add(new Lane(owner, left, widths[0], true));
			}
			else
			{
				// Each later lane is chained to the previous one and takes its left edge from it,
				// so only the first lane holds a left position.
				result.Add(new Lane(owner, result.Last(), widths[i], true));
			}
		}

		// create disabled lanes.
		if (me.DisabledLanes.Length > 0)
		{
			// Disabling goes through the Enabled setter, which keeps at least one lane enabled.
			foreach (int idx in me.DisabledLanes) 
			{
				// i need to see if ther is a Lane found in result with matching index because
				// the existence of a lane is dependent on the positions array not what is 
				// stored for what lanes should be disabled possibly if listed lanes are 
				// removed when nonexisting therefore out of range
				Lane l = result.FirstOrDefault(x => x.Index == idx);
				if (l != null)
				{
					l.Enabled = false;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Limits the position into the area of used pixel on the web. This applies only for
	/// overscan.
	/// </summary>
	public static double LimitPosition(this ILaneDividerSettings me, double position)
	{
		double px = DistortionService.GetAbsolutePositionOutsidePX(position);

		// Positions mapping outside 0 to the used pixel count are snapped to the matching web edge
		// in mm.
		if (px < 0)
		{
			return DistortionService.GetAbsolutePositionOutsideMM(0);
		}

		if (px > me.StripeWidthTotalNumberOfUsedPixels)
		{
			return DistortionService.GetAbsolutePositionOutsideMM(me.StripeWidthTotalNumberOfUsedPixels);
		}

		return position;
	}

	private static IDistortionService DistortionService
	{
		get { return Services[ServiceType.Distortion] as IDistortionService; }
	}
}
}
