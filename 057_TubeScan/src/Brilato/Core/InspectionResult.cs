/*
 * Holds the outcome of inspecting one registered repeat: waste states, defect flags, per-step
 * results, blob defect data and feature results (barcode, OCR, DeltaE, measurement). Result masks
 * are created on first read from ring buffers of an inspection service that is looked up once and
 * shared by all instances. Setting Features or BlobDefectFlags rebuilds the defect matrix from
 * both, and DefectType merges the feature defect types with flags added by callers.
 * TypedDefectAreas flattens blob defects and failed feature results into one sequence of typed
 * rectangles.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NLog;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.Features.DeltaE;
using TubeContracts.Inspection.Features.Measurement;
using TubeContracts.Inspection.Features.OCR;
using TubeContracts.Pharma;
using TubeRecorder;
using TubeRecorder.DefectFile;
using ExclusiveNativeBuffer = Native.ExclusiveNativeBuffer;

namespace Brilato.Core
{
    public class InspectionResult : IInspectionResult
    {
        /// <summary>
        /// Null objects shared by all instances, so the feature and matrix fields start non-null
        /// before real results are assigned.
        /// </summary>
        private static readonly NullLaneImageDefectMatrix s_NullDefectMatrix = new NullLaneImageDefectMatrix();
        private static readonly NullFeatureInspectionResults s_NullFeatures = new NullFeatureInspectionResults();

        /// <summary>
        /// Public field read by BlobData, WaitForAsyncOperationsToBeFinsished and TypedDefectAreas;
        /// each of them treats null as no blob data.
        /// </summary>
        public DefectStreamInfo m_BlobData;
        /// <summary>
        /// Flags accumulated by AddInspectionDefectType and OR-ed into DefectType alongside the
        /// feature defect types.
        /// </summary>
        private InspectionDefectType m_inspectionDefectType;

        private ILaneImageDefectMatrix m_DefectMatrix = s_NullDefectMatrix;
        private IFeatureInspectionResults m_Features = s_NullFeatures;
        private FlagedMasks<nqDefectBlobFlags> m_BlobDefectFlags = FlagedMasks<nqDefectBlobFlags>.Empty;

        /// <summary>
        /// Created on first read of the mask properties; when subsampling is off, the upsampled
        /// field holds the same object as the subsampled one.
        /// </summary>
        private ExclusiveNativeBuffer m_UpsampledResultMask;
        private ExclusiveNativeBuffer m_SubsampledResultMask;

        /// <summary>
        /// Shared by all instances and filled from the service registry by the constructor.
        /// </summary>
        private static InspectionService s_InspectionService;

        public PharmaState PharmaState { get; set; }

        public WasteState WasteState { get; set; }

        public uint WasteMask { get; set; }

        public bool Inspected { get; set; }

        public int DefectsInRow { get; set; }

        public ILaneDefectSizeClassification DefectSizes { get; set; }

        public IRegisteredRepeat RegisteredRepeat { get; protected set; }

        public Dictionary<InspectionDefectType, IInspectionStep> InspectionSteps { get; private set; } =
            new Dictionary<InspectionDefectType, IInspectionStep>();

        public Rectangle? DefectBoundingBox { get; set; }

        public WasteState[] WasteStates { get; set; }

        public WasteState WebWasteState { get; set; }

        public WasteState AllLanesWasteState { get; set; }

        public InspectionResult(IRegisteredRepeat repeat, WasteState[] wasteStates)
        {
            // Only a construction that finds the field null queries the registry; the as cast
            // leaves null if the registered service is not an InspectionService, so the next
            // construction tries again.
            if (s_InspectionService == null)
            {
                s_InspectionService = ServiceExtensions.Services[ServiceType.Inspection] as InspectionService;
            }

            RegisteredRepeat = repeat;
            // Each result starts with its own new size classification; callers can replace it
            // through the setter.
            DefectSizes = new TubeRecorder.DefectFile.LaneDefectSizeClassification();
            WasteStates = wasteStates;
        }


        public IExclusiveNativeBuffer SubSampledResultMask
        {
            get
            {
                if (m_SubsampledResultMask == null)
                {
                    var inspectionSettings = RegisteredRepeat.RepeatSettings[SettingsType.Inspection] as IInspectionSettings;
                    m_SubsampledResultMask = s_InspectionService.ResultMaskRingBuffer.CreateBasedSnapshot(
                        RegisteredRepeat.Snapshot.TopLine / inspectionSettings.SubsamplingVertical,
                        RegisteredRepeat.Snapshot.Height / inspectionSettings.SubsamplingVertical, 0);
                }

                return m_SubsampledResultMask;
            }
        }

        public IExclusiveNativeBuffer UpsampledResultMask
        {
            get
            {
                // Only created when the result is defective; before that the property returns
                // null, and a later read that finds the result defective creates it then.
                if (m_UpsampledResultMask == null && IsDefective)
                {
                    var inspectionSettings = RegisteredRepeat.RepeatSettings[SettingsType.Inspection] as IInspectionSettings;
                    if (inspectionSettings.SubsamplingIsEnabled)
                    {
                        var upsampledMask = s_InspectionService.UpsampledResultMaskRingBuffer.CreateBasedSnapshot(
                            RegisteredRepeat.Snapshot.TopLine, RegisteredRepeat.Snapshot.Height, 0);
                        // Reads the field rather than SubSampledResultMask, so
                        // SubSampledResultMask must have been read first for the source mask to
                        // exist; both subsampling factors are passed to scale it up to the full
                        // snapshot.
                        upsampledMask.UpsampleNN(m_SubsampledResultMask, 0, inspectionSettings.SubsamplingHorizontal,
                            inspectionSettings.SubsamplingVertical, true);
                        m_UpsampledResultMask = upsampledMask;
                    }
                    else
                    {
                        // Both mask properties then return the same buffer instance.
                        m_UpsampledResultMask = m_SubsampledResultMask;
                    }
                }

                return m_UpsampledResultMask;
            }
        }

        public IDefectStreamInfo BlobData
        {
            get { return m_BlobData; }
        }

        public bool IsDefective
        {
            // True when any feature defect type or any added flag is set, since both are OR-ed
            // into DefectType.
            get { return DefectType != InspectionDefectType.NoDefect; }
        }

        public void AddInspectionDefectType(InspectionDefectType type)
        {
            // Bitwise OR, so adding a flag twice has no effect and flags are never removed.
            m_inspectionDefectType |= type;
        }

        public void WaitForAsyncOperationsToBeFinsished()
        {
            // Blocks until the blob data signals it is completely written; returns at once when
            // there is no blob data.
            m_BlobData?.CompletelyWritten.WaitOne();
        }

        /// <summary>
        /// Lazy iterator: the sources are read when the sequence is enumerated, not when the
        /// property is read. Order is blob defects, then barcode, OCR, DeltaE and measurement
        /// results.
        /// </summary>
        public IEnumerable<TypedInspectionRect> TypedDefectAreas
        {
            get
            {
                if (m_BlobData?.DefectAreas != null)
                {
                    foreach (var defect in m_BlobData.DefectAreas)
                    {
                        // Every blob area counts as an inspection defect; areas without data also
                        // carry InspectionError, and the blob header's defect flags become the
                        // subtype.
                        yield return new TypedInspectionRect()
                        {
                            Rect = defect.EnhancedRect,
                            DefectType = InspectionDefectType.InspectionDefect
                                         | (defect.HasData == false ? InspectionDefectType.InspectionError : 0),
                            SubType =
                                (uint) defect.Header.DefectFlags,
                            LaneImageMask = defect.Header.LaneImageMask
                        };
                    }
                }

                if (Features?.Barcode?.Results != null)
                {
                    foreach (var barcodeDefect in Features.Barcode.Results)
                    {
                        // Successful reads are skipped, so only failed barcode results produce
                        // rectangles; the OCR and DeltaE loops below follow the same rule.
                        if (barcodeDefect.DefectCode == BarcodeDetectionErrorId.NoError)
                            continue;
                        yield return new TypedInspectionRect()
                        {
                            Rect = barcodeDefect.InspectedRect,
                            DefectType = InspectionDefectType.BarcodeDefect,
                            SubType = (uint) barcodeDefect.DefectCode,
                            LaneImageMask = barcodeDefect.LaneMask
                        };
                    }
                }

                if (Features?.OCR?.Results != null)
                {
                    foreach (var ocrDefect in Features.OCR.Results)
                    {
                        if (ocrDefect.DefectCode == NumberRecognitionErrorId.NoError)
                            continue;
                        yield return new TypedInspectionRect()
                        {
                            Rect = ocrDefect.InspectedRect,
                            DefectType = InspectionDefectType.OCRDefect,
                            SubType = (uint) ocrDefect.DefectCode,
                            LaneImageMask = ocrDefect.LaneMask
                        };
                    }
                }

                if (Features?.DeltaE?.Results != null)
                {
                    foreach (var deltaEDefect in Features.DeltaE.Results)
                    {
                        if (deltaEDefect.DefectCode == DeltaEDefectType.Success)
                            continue;
                        yield return new TypedInspectionRect()
                        {
                            Rect = deltaEDefect.InspectedRect,
                            DefectType = InspectionDefectType.DeltaEDefect,
                            SubType = (uint) deltaEDefect.DefectCode,
                            LaneImageMask = deltaEDefect.LaneMask
                        };
                    }
                }

                if (Features?.Measurement?.Results != null)
                {
                    foreach (var measurementDefect in Features.Measurement.Results)
                    {
                        // The default failure value counts as passed; a failed measurement yields
                        // one rectangle per inspected rect, all sharing its error subtype and lane
                        // mask.
                        if (measurementDefect.MeasurementError == default(MeasurementFailure))
                            continue;
                        foreach (var rect in measurementDefect.InspectedRects)
                        {
                            yield return new TypedInspectionRect()
                            {
                                Rect = rect,
                                DefectType = InspectionDefectType.MeasurementDefect,
                                SubType = (uint) measurementDefect.MeasurementError,
                                LaneImageMask = measurementDefect.LaneMask
                            };
                        }
                    }
                }
            }
        }

        public ILaneImageDefectMatrix DefectMatrix
        {
            get { return m_DefectMatrix; }
        }

        public IFeatureInspectionResults Features
        {
            get { return m_Features; }
            // Assigning rebuilds DefectMatrix from the new features and the current blob flags.
            set
            {
                m_Features = value;
                UpdateDefectMatrix();
            }
        }

        public FlagedMasks<nqDefectBlobFlags> BlobDefectFlags
        {
            get { return m_BlobDefectFlags; }
            set
            {
                m_BlobDefectFlags = value;
                UpdateDefectMatrix();
            }
        }

        /// <summary>
        /// Creates a new matrix object each time instead of changing the old one, so earlier
        /// references to DefectMatrix still point to the previous object.
        /// </summary>
        private void UpdateDefectMatrix()
        {
            m_DefectMatrix = new LaneImageDefectMatrix()
            {
                Barcode = m_Features.Barcode.DefectMask,
                DeltaE = m_Features.DeltaE.DefectMask,
                Measurement = m_Features.Measurement.DefectMask,
                NumberRecognition = m_Features.OCR.DefectMask,
                Inspection = m_BlobDefectFlags
            };
        }

        public InspectionDefectType DefectType
        {
            get
            {
                // Example: features reporting BarcodeDefect plus an added InspectionDefect yield
                // both flags.
                return Features.DefectTypes | m_inspectionDefectType;
            }
        }

        public bool HasError
        {
            // Depends only on InspectionSteps, not on DefectType; an empty dictionary gives false.
            get { return InspectionSteps.Values.Any(x => x.InspectionError != null); }
        }

        public bool HasDefect
        {
            // Like HasError, this looks only at the steps, so it can differ from IsDefective.
            get { return InspectionSteps.Values.Any(x => x.IsDefective); }
        }
    }
}
