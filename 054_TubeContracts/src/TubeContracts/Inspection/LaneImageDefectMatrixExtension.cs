/*
 * Combines the masks of a matrix's five `FlagedMasks` categories: inspection, DeltaE, barcode,
 * number recognition and measurement. `GetMasks` returns them either unfiltered or filtered per
 * category. `GetDefectMask` ORs the returned masks into one. `GetDefectTypes` reports which
 * categories hold any entries.
 */
using System.Collections.Generic;
using System.Linq;
using TubeContracts.Enums;

namespace TubeContracts.Inspection
{
    public static class LaneImageDefectMatrixExtension
    {
        public static DefectMask GetDefectMask(this ILaneImageDefectMatrix me)
        {
            // With no masks, the default `DefectMask` is returned.
            DefectMask result = default(DefectMask);
            foreach (DefectMask mask in me.GetMasks())
            {
                result |= mask;
            }
            return result;
        }

        public static DefectMask GetDefectMask(this ILaneImageDefectMatrix me, ImageDefectMatrixFilter filter)
        {
            var result = default(DefectMask);
            foreach (DefectMask mask in me.GetMasks(filter))
            {
                result |= mask;
            }
            return result;
        }

        public static IEnumerable<DefectMask> GetMasks(this ILaneImageDefectMatrix me)
        {
            // `Enumerable.Union` drops masks that compare equal. Duplicates would not change the
            // OR in `GetDefectMask` anyway.
            return me.Inspection.AllMasks
                .Union(me.DeltaE.AllMasks)
                .Union(me.Barcode.AllMasks)
                .Union(me.NumberRecognition.AllMasks)
                .Union(me.Measurement.AllMasks);
        }

        public static IEnumerable<DefectMask> GetMasks(this ILaneImageDefectMatrix me, ImageDefectMatrixFilter filter)
        {
            // A zero filter field skips that category without enumerating it. For example,
            // `INSPECTION_MINOR` reads only the inspection entries.
            if (filter.Inspection != 0)
            {
                foreach ((nqDefectBlobFlags flags, var mask) in me.Inspection.AllTypedMasks)
                {
                    // Stored keys are single bits, so this tests whether that bit is in the
                    // filter. Masks are not deduplicated here.
                    if ((flags & filter.Inspection) != 0)
                        yield return mask;
                }
            }

            if (filter.DeltaE != 0)
            {
                foreach ((DeltaEDefectType flags, var mask) in me.DeltaE.AllTypedMasks)
                {
                    if ((flags & filter.DeltaE) != 0)
                        yield return mask;
                }
            }

            if (filter.Barcode != 0)
            {
                foreach ((BarcodeDetectionErrorId flags, var mask) in me.Barcode.AllTypedMasks)
                {
                    if ((flags & filter.Barcode) != 0)
                        yield return mask;
                }
            }

            if (filter.NumberRecognition != 0)
            {
                foreach ((NumberRecognitionErrorId flags, var mask) in me.NumberRecognition.AllTypedMasks)
                {
                    if ((flags & filter.NumberRecognition) != 0)
                        yield return mask;
                }
            }

            if (filter.Measurement != 0)
            {
                foreach ((MeasurementFailure flags, var mask) in me.Measurement.AllTypedMasks)
                {
                    if ((flags & filter.Measurement) != 0)
                        yield return mask;
                }
            }
        }

        public static InspectionDefectType GetDefectTypes(this ILaneImageDefectMatrix me)
        {
            // A category counts as defective when it has any entry, whatever that entry's mask
            // contains.
            InspectionDefectType result = InspectionDefectType.NoDefect;
                
            if (me.Barcode.Count > 0)
            {
                result |= InspectionDefectType.BarcodeDefect;
            }
            if (me.DeltaE.Count > 0)
            {
                result |= InspectionDefectType.DeltaEDefect;
            }
            if (me.Inspection.Count > 0)
            {
                result |= InspectionDefectType.InspectionDefect;
            }
            if (me.Measurement.Count > 0)
            {
                result |= InspectionDefectType.MeasurementDefect;
            }
            if (me.NumberRecognition.Count > 0)
            {
                result |= InspectionDefectType.OCRDefect;
            }
            return result;

        }
    }
}
