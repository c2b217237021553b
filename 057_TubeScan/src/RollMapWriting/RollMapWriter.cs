/*
 * Records one inspected repeat in the defect file through the defect-file service taken from the
 * service registry, and times the work with performance measures. AppendRollMap acts only when
 * fine inspection is on. In that case it first adds the reference entry once. For a defective
 * repeat it widens the registration precision, waits for the result's asynchronous work and can
 * dump debug images. It then adds an inspection entry, the per-lane defects, the web waste and the
 * feature defects. For a defect-free repeat with auto waste on, it records only lanes with quality
 * waste and the web waste. Every call ends with a flush.
 */
using AuxiliaryFunctions;
using AuxiliaryFunctions.Extensions;
using AuxiliaryFunctions.IO;
using Native;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using PerformanceMonitoring;
using System.Collections;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeRecorder;
using TubeRecorder.DefectFile;
using System.IO;
using System.Collections.Generic;

namespace TubeScan.RollMapWriting
{
    /// <summary>
    /// This class is a service, providing an interface for analyzing the controllers' results and writing that data to a rollmap file.
    /// </summary>
    class RollMapWriter
    {
        public void AppendRollMap(IRegisteredRepeat registeredRepeat, IInspectionResult inspectionResults, int notInspectedRepeats)
        {
            // The overall measure is stopped only after the flush, so it covers the bookmark
            // measure nested inside it.
            this.m_RollmapProcessing.StartMeasure();

            var defectType = inspectionResults.DefectType;
            // All three settings blocks come from the repeat's own RepeatSettings, so each call
            // uses the settings attached to that repeat.
            var inspectionSettings = registeredRepeat.RepeatSettings[SettingsType.Inspection] as IInspectionSettings;
            var autoWasteSettings = registeredRepeat.RepeatSettings[SettingsType.AutoWaste] as IAutoWasteSettings;
            var defectViewSettings = registeredRepeat.RepeatSettings[SettingsType.DefectViewEnhancement] as IDefectViewEnhancementSettings;
            // This local function captures defectViewSettings. It saves each defect area of the
            // repeat's snapshot as a separate PNG in the debug defect-area directory.
            void WriteDebugImages(IRegisteredRepeat reg, IInspectionResult result)
            {
                if (defectViewSettings.GenerateDebugDefectAreaImages && result.Features.DefectAreas != null)
                {
                    // cnt numbers the areas from 1 within one repeat. For example, the second area
                    // of repeat 12 at (100,40) with size 32x16 is saved as
                    // "12.AdditionalRectangle.2.100,40,32,16.png".
                    int cnt = 1;
                    foreach (DefectAreaHeaderV3 dah in GetDefectAreas(result.Features.DefectAreas))
                    {
                        var rect = dah.Rect;
                        // The buffer is sized exactly to the rectangle, with 4 bytes per pixel,
                        // and receives the copied pixels from the snapshot.
                        ExclusiveNativeBuffer tmp = new ExclusiveNativeBuffer(nameof(WriteDebugImages), rect.Width, rect.Height, 4, false, cacheMemory: false, releaseMemoryImmediately: true)
                        {
                            ColumnsInUse = rect.Width,
                            RowsInUse = rect.Height,
                        };
                        ((TubeContracts.Inspection.Buffers.IExclusiveNativeBuffer)reg.Snapshot).GetRectangle(rect, tmp.MemoryPtr);
                        tmp.ToBitmap().Save(Path.Combine(Directories.PathDebugDefectAreas, string.Format("{0}.AdditionalRectangle.{1}.{2},{3},{4},{5}.png", 
                            reg.RepeatIndex, cnt, rect.Left, rect.Top, rect.Width, rect.Height)));
                        cnt++;
                    }
                }
            }

            // With fine inspection off, nothing is added and only the flush and the timing run.
            if (inspectionSettings.UseFineInspection)
            {

                // This runs before the defect check, so a defect-free repeat can still supply the
                // reference entry.
                WriteReference(registeredRepeat);

                // Any defect type above NoDefect counts as defective here, whichever flags it
                // carries.
                if (defectType > InspectionDefectType.NoDefect)
                {
                    // The precision is widened for each axis that failed registration: 2 for X and
                    // 4 for Y. For example, a precision of 1.5 with neither axis registered gives
                    // 7.5.
                    double precision = registeredRepeat.Precision;

                    // additional uncertainty due to invalid registration
                    if (!registeredRepeat.XRegistered)
                    {
                        precision += 2;
                    }
                    if (!registeredRepeat.YRegistered)
                    {
                        precision += 4;
                    }

                    // This blocks until the result's asynchronous operations end, before its
                    // features, blob data and defect matrix are read below.
                    inspectionResults.WaitForAsyncOperationsToBeFinsished();

                    // The debug images are written only for defective repeats, and only after the
                    // wait above.
                    WriteDebugImages(registeredRepeat, inspectionResults);

                    // GetDefectAreas turns a null DefectAreas into an empty sequence, so the entry
                    // is still added when there are no areas.
                    m_DefectFileService.AddInspectionEntry(
                            (ulong)registeredRepeat.Line,
                            (ulong)registeredRepeat.RepeatIndex,
                            notInspectedRepeats,
                            registeredRepeat.RegistrationInfo.RegX,
                            registeredRepeat.RegistrationInfo.RegY,
                            precision,
                            registeredRepeat.Snapshot,
                            inspectionResults.DefectSizes,
                            GetDefectAreas(inspectionResults.Features.DefectAreas),
                            defectType,
                            inspectionResults.BlobData,
                            inspectionResults,
                            inspectionResults.DefectMatrix);

                    // The bookmark measure covers the per-lane defects, the web waste and the
                    // feature defects of this repeat.
                    this.m_RollmapBookmarkProcessing.StartMeasure();
                    if (defectType.HasFlag(InspectionDefectType.InspectionDefect))
                    {
                        foreach (ILane lane in registeredRepeat.RepeatSettings.Lanes)
                        {
                            int laneIndex = lane.Index;
                            // A lane is defective when its bit is set in the defective-image set,
                            // and both the waste state and the defect size are looked up by
                            // lane.Index.
                            bool isDefect = inspectionResults.BlobData.DefectiveImages.IsSetLane(laneIndex);
                            LaneDefectSize defectSize = inspectionResults.DefectSizes.GetLaneDefectSize(laneIndex);

                            WasteState wasteState = inspectionResults.WasteStates[laneIndex];
                            // In web mode every lane takes the web waste state, and a web Waste
                            // flag marks the lane as defective even without a defect of its own.
                            if (autoWasteSettings.AutoWasteMode.IsWebMode())
                            {
                                wasteState = inspectionResults.WebWasteState;
                                isDefect |= wasteState.HasFlag(WasteState.Waste);
                            }
                            if (isDefect)
                            {
                                // Without auto waste, each defective lane is recorded as Waste
                                // with the last argument true. With auto waste, it is recorded
                                // only if its state has Waste, Chunk or RejectWaste.
                                if (!autoWasteSettings.AutoWasteEnabled)
                                {
                                    m_DefectFileService.AddInspectionDefect(laneIndex, WasteState.Waste, defectSize, inspectionResults.DefectMatrix, true);
                                }
                                else if((wasteState & (WasteState.Waste | WasteState.Chunk | WasteState.RejectWaste)) != 0)
                                {
                                    m_DefectFileService.AddInspectionDefect(laneIndex, wasteState, defectSize, inspectionResults.DefectMatrix, false);
                                }
                            }
                            else if (wasteState.HasFlag(WasteState.QualityWaste))
                            {
                                m_DefectFileService.AddInspectionDefect(laneIndex, wasteState, defectSize, inspectionResults.DefectMatrix, false);
                            }
                        }
                    }

                    // The web waste state is added for every defective repeat, whatever its defect
                    // flags.
                    m_DefectFileService.AddWebWaste(inspectionResults.WebWasteState);
                    if ((defectType & (InspectionDefectType.InspectionDefect | InspectionDefectType.InspectionDefect | InspectionDefectType.InspectionDefect |
                                      InspectionDefectType.InspectionDefect | InspectionDefectType.InspectionDefect)) != 0)
                    {
                        // Feature defects are recorded only when the defect type shares a bit with
                        // the mask tested above.
                        m_DefectFileService.AddFeatureDefectsOnCurrentPosition(defectType, inspectionResults.DefectMatrix);
                    }
                    this.m_RollmapBookmarkProcessing.StopMeasure();
                }
                else if (autoWasteSettings.AutoWasteEnabled)
                {
                    // A defect-free repeat gets no inspection entry and no debug images, only its
                    // quality-waste lanes and the web waste state.
                    foreach (ILane lane in registeredRepeat.RepeatSettings.Lanes)
                    {
                        int laneIndex = lane.Index;
                        WasteState wasteState = inspectionResults.WasteStates[laneIndex];
                        if (autoWasteSettings.AutoWasteMode.IsWebMode())
                        {
                            wasteState = inspectionResults.WebWasteState;
                        }
                        if (wasteState.HasFlag(WasteState.QualityWaste))
                        {
                            LaneDefectSize defectSize = inspectionResults.DefectSizes.GetLaneDefectSize(laneIndex);
                            m_DefectFileService.AddInspectionDefect(laneIndex, wasteState, defectSize, inspectionResults.DefectMatrix, false);
                        }
                    }
                    m_DefectFileService.AddWebWaste(inspectionResults.WebWasteState);
                }
            }

            // The flush runs on every call, including calls where nothing was added.
            m_DefectFileService.Flush();
            this.m_RollmapProcessing.StopMeasure();
        }

        /// <summary>
        /// The reference entry is added only while the defect-file service reports none and the
        /// repeat's reference info is not empty, so at most one is written per defect file. The
        /// reference line is the sum of two values: for example, 5000 plus a CameraRepeatY of 1200
        /// gives 6200.
        /// </summary>
        private void WriteReference(IRegisteredRepeat registeredRepeat)
        {
            var currentProperties = registeredRepeat.RepeatSettings.ReferenceImageInfo;
            if (!m_DefectFileService.HasReferenceImage && !currentProperties.IsEmpty)
            {
                m_DefectFileService.AddReferenceEntry(
                    (ulong)registeredRepeat.Line, 
                    (ulong)registeredRepeat.RepeatIndex,
                    currentProperties.FineRegistrationPrecision,
                    currentProperties.CurrentSelection,
                    ((ulong)currentProperties.LineNumberOfReferenceImage + (ulong)currentProperties.CameraRepeatY),
                    (ulong)currentProperties.RepeatNumber,
                    (uint)currentProperties.ColumnsInUse);
            }
        }

        /// <summary>
        /// This lazily yields each element cast to DefectAreaHeaderV3 and yields nothing for null.
        /// An element of another type throws InvalidCastException only when it is reached during
        /// enumeration.
        /// </summary>
        private IEnumerable<DefectAreaHeaderV3> GetDefectAreas(IEnumerable defectAreas)
        {
            if (defectAreas != null)
            {
                foreach (DefectAreaHeaderV3 defectAreaHeader in defectAreas)
                {
                    yield return defectAreaHeader;
                }
            }
        }

        //References
        private TubeRecorder.DefectFileService m_DefectFileService = JalbeNix.ServiceRegistry.ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.DefectFile] as TubeRecorder.DefectFileService;
        private IReferenceImageProvider m_ReferenceImageService = JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageProvider;

        //Performance measurement
        private static IPerformanceMonitoringService PerfMonService => JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.PerformanceMonitoring] as IPerformanceMonitoringService;
        /// <summary>
        /// The measures are fetched from the registry when the writer is constructed, so
        /// performance monitoring must be registered by then. The last argument links Rollmap
        /// Processing to Repeat Processing and Rollmap Bookmark Processing to Rollmap Processing,
        /// which matches how AppendRollMap nests its StartMeasure calls.
        /// </summary>
        private IMeasure m_RollmapProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Rollmap Processing", "µs", 1_000_000, null, "Repeat Processing");
        private IMeasure m_RollmapBookmarkProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Rollmap Bookmark Processing", "µs", 1_000_000, null, "Rollmap Processing");
    }
}
