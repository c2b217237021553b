/*
 * Provides LINQ helpers over the typed defect rectangles of an inspection step. They merge
 * rectangles, pick the largest one, filter by lane or image through each rectangle's
 * `LaneImageMask`, count the results and read lane information from the step's `DefectMatrix`.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TubeContracts.Enums;

namespace TubeContracts.Inspection
{
    public static class IInspectionStepExtensions
    {
        public static TypedInspectionRect? Union(this IEnumerable<TypedInspectionRect> rects)
        {
            // Returns null for an empty sequence and returns a single rectangle unchanged.
            TypedInspectionRect? result = null;
            foreach (TypedInspectionRect rect in rects)
            {
                if (result.HasValue)
                {
                    // The type, mask and subtype flags are ORed and the rectangles joined.
                    // (0,0,10,10) and (5,5,10,10) give a rectangle from (0,0) to (15,15).
                    result = new TypedInspectionRect()
                    {
                        DefectType = rect.DefectType | result.Value.DefectType,
                        LaneImageMask = rect.LaneImageMask | result.Value.LaneImageMask,
                        Rect = Rectangle.Union(rect.Rect, result.Value.Rect),
                        SubType = rect.SubType | result.Value.SubType,
                    };
                }
                else
                {
                    result = rect;
                }
            }
            return result;
        }
        /// <summary>
        /// The rect of the largest defect area, to zoom in on; null when there is none.
        /// </summary>
        public static Rectangle? GetSingleZoomRect(this IEnumerable<TypedInspectionRect> rects)
        {
            // The nullable cast makes `FirstOrDefault` yield null. The sort is stable, so the
            // first of two equal areas wins. For example, 10×5 and 8×8 give the 8×8 rectangle.
            return rects.Select(r => (Rectangle?)r.Rect).OrderByDescending(r => r.Value.Width * r.Value.Height).FirstOrDefault();
        }

        public static IEnumerable<TypedInspectionRect> GetTypedDefectAreas(this IInspectionStep me, int lane)
        {
            // Each call queries `GetTypedDefectAreas` again; the results are not cached.
            return me.GetTypedDefectAreas().Where(r => r.LaneImageMask.IsLaneSet(lane));
        }

        public static IEnumerable<TypedInspectionRect> GetTypedDefectAreas(this IInspectionStep me, int lane, int image)
        {
            return me.GetTypedDefectAreas().Where(r => r.LaneImageMask.IsSet(lane, image));
        }

        public static int GetDefectCount(this IInspectionStep me, int lane)
        {
            // Counts defect areas, not pixels.
            return me.GetTypedDefectAreas(lane).Count();
        }

        public static int GetDefectCount(this IInspectionStep me, int lane, int image)
        {
            return me.GetTypedDefectAreas(lane, image).Count();
        }

        public static LaneType GetDefectLanes(this IInspectionStep me)
        {
            // Reads the lanes of the step's defect matrix directly, without going through
            // `GetTypedDefectAreas`.
            return me.DefectMatrix.LaneMask;
        }
            
        public static LaneImageMask GetDefectLaneImages(this IInspectionStep me)
        {
            return me.DefectMatrix.LaneImageMask;
        }
    }
}
