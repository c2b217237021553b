using System;
using System.Collections.Generic;
using System.Linq;

using TubeContracts.Inspection;

namespace TubeRecorder
{
    /// <summary>
    /// Used to search for defect areas to much faster since defect can have many coordinates.
    /// Compares a new defect and removes intersecting defects and stores the union defect.
    /// Puts defects that do not intersection in front of the defect list to have those
    /// defects compared first.
    /// </summary>
    public class DefectAreaList
    {
        /// <summary>
        /// Counts every area added without overlapping an earlier area that has data, and every
        /// area without data. When it equals the list count, no area overlaps another.
        /// </summary>
        private int m_CountNotIntersecting;

        /// <summary>Amount of defects that do not intersect with any defect.</summary>
        internal int CountNotIntersecting
        {
            get { return m_CountNotIntersecting; }
        }

        private List<DefectArea> m_DefectAreas = new List<DefectArea>();
        public IEnumerable<DefectArea> DefectAreas
        {
            get
            {
                // If all defects do not intersect, we can stop here and use the list.
                if (m_CountNotIntersecting == m_DefectAreas.Count)
                {
                    // Returns the live list, not a copy.
                    return m_DefectAreas;
                }

                // copy the all the defect regions to temporary variable to avoid modification after enumeration error
                List<DefectArea> copyList = new List<DefectArea>(m_DefectAreas);

                // Create a temporary list to store the areas that do not intersect with any other area.
                List<DefectArea> tempList = new List<DefectArea>();

                // Start the repeat loop from the first and optimize the Rectangular list. 
                foreach (var item in m_DefectAreas.Where(x => x.HasData))
                {
                    // Copy all the intersecting regions in the list "dr" and remove it from "copyList".
                    // The "copyList" will have only the areas without any intersections. These areas will also
                    // go in the "tempList", which will be referenced by, when no more intersection exists in "copyList".
                    List<DefectArea> dr = RemoveIntersecting(copyList, item);

                    // accumulate and create a Union Rectangular region and store it in "ds". This region
                    // will be inserted to "copyList" during every iteration. 
                    // Repeat these steps (for loop) for every area.
                    DefectArea ds = Union(dr);

                    // Add all the rectangular region that returned 0 Intersections to the "tempList". 
                    tempList.AddRange(dr.Where(a => a.Count == 0));
                    // The union goes back into copyList, so later items can merge with it.
                    copyList.Add(ds);
                }

                // creating another temporary list "watchList" and copying all the areas having more than one Intersections
                List<DefectArea> watchList = new List<DefectArea>(copyList.Where(a => a.Count > 1));

                // Now we use this "watchList" to refer and determine any possible intersection in the "TempList" that
                // with respect to rectangular intersection, so that we do not consider the One Intersection to be 
                // a valid intersecting condition (As that is the reason why this exception appeared)

                List<DefectArea> windList = new List<DefectArea>(watchList);      //wind List is copy of watchList

                foreach (var item in tempList)
                {
                    // An area that never merged but still touches a merged area keeps only its
                    // border.
                    if (Intersects(watchList, item))
                    {
                        DefectArea a = item;
                        {
                            a.HasData = false;
                        }
                        windList.Add(a);
                    }
                    else
                    {
                        windList.Add(item);
                    }
                }

                // Border-only areas are appended without merging.
                windList.AddRange(m_DefectAreas.Where(x => !x.HasData));
                return windList;
            }
        }

        /// <summary>Checks if any defects intersects with the area.</summary>
        /// <param name="area"></param>
        /// <returns>true if defect intersects with the area.</returns>
        internal bool Intersects(List<DefectArea> areas, DefectArea area)
        {
            foreach (DefectArea item in areas)
            {
                // Now, we check if there is any intersection of rectangles in watchList
                System.Drawing.Rectangle r = item.EnhancedRect;
                if (r.IntersectsWith(area.EnhancedRect))
                {
                    return true;
                }
            }
            return false;
        }

        private List<DefectArea> RemoveIntersecting(List<DefectArea> areas, DefectArea area)
        {
            List<DefectArea> ret = new List<DefectArea>();
            // Walking backwards keeps RemoveAt from skipping the next element.
            for (int i = (areas.Count - 1); i >= 0; i--)
            {
                var item = areas[i];
                if (item.EnhancedRect.IntersectsWith(area.EnhancedRect))
                {
                    ret.Add(areas[i]);
                    areas.RemoveAt(i);
                }
            }

            return ret;
        }

        /// <summary>
        /// areas must not be empty, because Last() throws otherwise. Count tallies the merged
        /// originals, so three fresh areas give 1 + 1 + 1 = 3.
        /// </summary>
        private DefectArea Union(List<DefectArea> areas)
        {
            DefectArea ret = areas.Last();
            if (ret.Count == 0)
            {
                ret.Count = 1;
            }

            for (int i = 0, cnt = areas.Count - 1; i < cnt; i++)
            {
                var item = areas[i];
                if (item.Count == 0)
                {
                    ret.Count++;
                }
                else
                {
                    ret.Count += item.Count;
                }

                // A merged area belongs to no single blob header, so its offset is reset.
                ret.BlobHeaderOffset = 0;
                ret.HasData = true;
                ret.EnhancedRect = System.Drawing.Rectangle.Union(ret.EnhancedRect, item.EnhancedRect);
                ret.Header.DefectFlags |= item.Header.DefectFlags;
                ret.Header.LaneMask |= item.Header.LaneMask;
                ret.Header.ImageMask |= item.Header.ImageMask;
            }

            return ret;
        }

        internal void AddRange(DefectAreaList areas)
        {
            // ToList snapshots the source, so adding a list to itself does not modify it during
            // enumeration.
            foreach (DefectArea item in areas.m_DefectAreas.ToList())
            {
                Add(item);
            }
        }

        /// <summary>
        /// An area with data that overlaps one already held is stored without being counted, which
        /// later sends DefectAreas through the merge path.
        /// </summary>
        internal void Add(DefectArea item)
        {
            if (item.HasData)
            {
                foreach (DefectArea a in m_DefectAreas.Where(x => x.HasData))
                {
                    System.Drawing.Rectangle r = a.EnhancedRect;
                    if (r.IntersectsWith(item.EnhancedRect))
                    {
                        m_DefectAreas.Add(item);
                        return;
                    }
                }
            }

            m_DefectAreas.Add(item);
            m_CountNotIntersecting++;
        }
    }
}
