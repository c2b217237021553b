using System.Collections.Generic;
using System.Linq;
using TubeSystem.Workflow.NetCounters;

namespace TubeSystem.Objects
{
    /// <summary>
    /// A list of repeat errors
    /// </summary>
    public class RepeatErrorList
    {
        DefectsData m_defectsData;
        List<LaneError> m_wasteLaneErrorCache = new List<LaneError>();
        /// <summary>
        /// The key is the repeated meter position, so every meter covered by an error's counting
        /// length gets its own entry.
        /// </summary>
        Dictionary<double, RepeatError> m_repeats = new Dictionary<double, RepeatError>();

        /// <summary>
        /// Creates a new RepeatErrorList
        /// </summary>
        /// <param name="defectData">Necessary to get Counting length (lane errors,...) </param>
        public RepeatErrorList(DefectsData defectData)
        {
            m_defectsData = defectData;
        }

        /// <summary>
        /// Initializes the list with the repeats part of the defects data
        /// </summary>
        public void InitializeErrors(int activeLanes)
        {
            m_repeats.Clear();
            AddLaneErrors(m_defectsData.Defects.GetAllRepeats(activeLanes));
        }

        /// <summary>
        /// Adds a list of lane errors. Gets splitted by Repeat position
        /// </summary>
        public void AddLaneErrors(IEnumerable<LaneError> errors)
        {
            foreach (LaneError laneError in errors)
            {
                var countingLength = laneError.GetCount(m_defectsData);
                // Errors whose counting length reaches the roll end are kept in the cache and are
                // also added now, so a later flush adds them again with their updated count.
                if (countingLength + laneError.DefectPosition >= m_defectsData.Maximum)
                {
                    // it is possible that a new lane error is added lateron.
                    // the count could change so we cache and add again later
                    m_wasteLaneErrorCache.Add(laneError);
                }
                for (int i = 0; i < countingLength; i++)
                {
                    // For example, an error at 10 with a counting length of 3 adds repeats at 10,
                    // 11 and 12.
                    double repeatPos = laneError.DefectPosition + i;
                    if (m_repeats.ContainsKey(repeatPos))
                    {
                        m_repeats[repeatPos].Add(laneError);
                    }
                    else
                    {
                        m_repeats.Add(repeatPos, new RepeatError(repeatPos, laneError));
                    }
                }
            }
        }

        /// <summary>
        /// Userd to flush the errors which counting length reached tube end.
        /// </summary>
        public void FlushWasteLaneErrorCache()
        {
            var previousCache = m_wasteLaneErrorCache;
            // The cache is replaced before it is re-added, because AddLaneErrors may put errors
            // back into the new list.
            m_wasteLaneErrorCache = new List<LaneError>();
            AddLaneErrors(previousCache);
        }

        /// <summary>
        /// Returns repeats in waste zones
        /// </summary>
        public IEnumerable<RepeatError> In(IEnumerable<UserWasteZone> wasteZones)
        {
            // A sorted set removes duplicate keys when waste zones overlap and returns the repeats
            // in position order.
            SortedSet<double> notNeededKeys = new SortedSet<double>();
            foreach (UserWasteZone wasteZone in wasteZones)
            {
                // Waste zone bounds are inclusive at both ends.
                foreach (double key in m_repeats.Keys.Where(p => p >= wasteZone.Start && p <= wasteZone.Stop))
                {
                    notNeededKeys.Add(key);
                }
            }

            foreach (double key in notNeededKeys)
            {
               // Because this uses yield, the zones are evaluated only when the result is
               // enumerated, against m_repeats as it is at that time.
               yield return m_repeats[key];
            }
        }

        /// <summary>
        /// Retruns repeats not within waste zones
        /// </summary>
        public IEnumerable<RepeatError> NotIn(IEnumerable<UserWasteZone> wasteZones)
        {
            List<RepeatError> retValue = new List<RepeatError>(m_repeats.Values);
            foreach (UserWasteZone wasteZone in wasteZones)
            {
                // The loop walks backwards so that RemoveAt does not shift the indexes that are
                // still to be checked.
                for (int i = retValue.Count - 1; i >= 0; i--)
                {
                    if (wasteZone.Start <= retValue[i].DefectPosition && retValue[i].DefectPosition <= wasteZone.Stop)
                        retValue.RemoveAt(i);
                }
            }
            return retValue;
        }        
    }
}
