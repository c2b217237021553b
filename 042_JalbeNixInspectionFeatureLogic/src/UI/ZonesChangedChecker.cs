using System.Collections.Generic;
using System.Windows;

namespace JalbeNix.InspectionFeatureLogic.UI
{
	/// <summary>
	/// Snapshot of zone rectangles and their PAZ flags, compared later to spot edits.
	/// </summary>
	public class ZonesChangedChecker
	{
		private readonly System.Func<List<(Rect, bool)>> m_getZoneSpec = null;
		// List of zone specs, (Rect, bool) 
		// bool == true if zone is inside paz
		List<(Rect, bool)> m_savedState = new List<(Rect, bool)>();


		public ZonesChangedChecker(
			System.Func<List<(Rect, bool)>> GetZoneSpec)
		{
			m_getZoneSpec = GetZoneSpec;
		}

		public void SaveState()
		{
			// With no spec provider SaveState keeps the previous snapshot; CheckChanged calls the
			// provider without this guard.
			if (null == m_getZoneSpec)
				return;

			m_savedState = m_getZoneSpec();
		}

		// Returns true if the list zone specs has changed
		// by position, size, or if the zones in or out of PAZ (PAZ-Size scenario)
		public bool CheckChanged()
		{
			var checkingState = m_getZoneSpec();
			// Zones are compared by position in the list, so reordering the same zones counts as a
			// change.
			if (checkingState.Count != m_savedState.Count)
				return true;

			for (int i = 0, count = checkingState.Count; i < count; ++i)
			{
				var newZoneState = checkingState[i];
				var oldZoneState = m_savedState[i];
				// Rect equality is exact, so any position or size difference, however small,
				// reports a change.
				if (newZoneState.Item1 != oldZoneState.Item1
					|| newZoneState.Item2 != oldZoneState.Item2)
				{
					return true;
				}
			}
			return false;
		}
	}
}
