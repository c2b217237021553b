/*
 * Full result of inspecting one repeat: pharma state, and waste states overall, per lane, for the
 * web and for all lanes. It also holds defect sizes, types, matrix and bounding box, feature
 * results, result masks, the registered repeat, blob data and per-type inspection steps.
 */
using System.Collections.Generic;
using System.Drawing;
using TubeContracts.Enums;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Inspection.Features;
using TubeContracts.Pharma;

namespace TubeContracts.Inspection
{
    public interface IInspectionResult
    {
        PharmaState PharmaState { get; set; }
        int DefectsInRow { get; }
        ILaneDefectSizeClassification DefectSizes { get; }
        InspectionDefectType DefectType { get; }
        bool Inspected { get; }
        bool IsDefective { get; }
        WasteState WasteState { get; }
        uint WasteMask { get; set; }
        IFeatureInspectionResults Features { get; }
        IEnumerable<TypedInspectionRect> TypedDefectAreas { get; }
        WasteState[] WasteStates { get; set; }
        WasteState WebWasteState { get; set; }
        WasteState AllLanesWasteState { get; set; }
        ILaneImageDefectMatrix DefectMatrix { get; }
        IExclusiveNativeBuffer SubSampledResultMask { get; }
        IExclusiveNativeBuffer UpsampledResultMask { get; }
        Rectangle? DefectBoundingBox { get; set; }
        IRegisteredRepeat RegisteredRepeat { get; }
        IDefectStreamInfo BlobData { get; }
        /// <summary>
        /// IInspectionStep declares the same wait method, so each step has it too.
        /// </summary>
        void WaitForAsyncOperationsToBeFinsished();
        /// <summary>
        /// Keyed by defect type, so there is at most one step per type.
        /// </summary>
        Dictionary<InspectionDefectType, IInspectionStep> InspectionSteps { get; }
        bool HasError { get; }
        bool HasDefect { get; }
    }

}
