/*
 * Runs the per-repeat inspection pipeline and the inspection on/off and reference-image handling
 * around it. For each repeat it takes a circular snapshot from the striped ring buffer and
 * registers it. It then records missed repeats and camera stripe events and bundles everything
 * into one registered-repeat record. That record drives the debug defects, inspection, the roll
 * map and the live window in that order. Shared fields link the steps: machineStopRepeat and
 * repeatContainsMachineStop carry a machine stop into later repeats, and
 * m_suppressRefreshReference blocks reference refreshes from DiscardReferenceImage until
 * ShowNewReference clears it. UI entry points re-invoke themselves on the form's thread before
 * touching controls.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using AuxiliaryFunctions;
using ImageUI.WpfControls;
using Microsoft.Win32;
using JalbeNix.Barcode.Configuration;
using Brilato.Core;
using static Brilato.Core.SequentialTasks;
using Brilato.Licensing;
using TubeSystem.Objects.Bookmarks;
using TubeSystem.Objects.Orders;
using JalbeNix.Controller;
using JalbeNix.Controller.Contracts;
using JalbeNix.DeltaE.Configuration;
using JalbeNix.LibraryLoader;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Inspection.ReferenceImage;
using TubeControls;
using TubeForms;
using TubeHardware;
using TubeInterop;
using TubeLog;
using TubeRecorder;
using TubeResources;
using TubeScan.Commands;
using TubeSpeedAlgorithms;
using TubeUpdate;
using TubeUtilities;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;
using Image = System.Drawing.Image;
using Rectangle = System.Drawing.Rectangle;

namespace TubeScan
{
    public partial class TubeScanMain : Form, ITSDebug
    {
        /// <summary>
        /// Fills the offsets array with all defined offsets.
        /// </summary>
        /// <param name="xDistance">The x distance.</param>
        /// <param name="yDistance">The y distance.</param>
        /// <returns>Filled offsets array</returns>
        static private int[,] FillOffsets(int xDistance, int yDistance)
        {
            // Row 0 holds x offsets and row 1 holds y offsets, one column per cell of the
            // (2·x+1)×(2·y+1) window; for xDistance 1 and yDistance 1 that is 9 columns, with
            // column 0 = (-1,-1), column 4 = (0,0) and column 8 = (1,1).
            int[,] offs = new int[2, (xDistance * 2 + 1) * (yDistance * 2 + 1)];
            int count = 0;
            // y is the outer loop, so offsets run row by row, left to right, and count ends
            // exactly at the array width.
            for (int y = -yDistance; y <= yDistance; ++y)
            {
                for (int x = -xDistance; x <= xDistance; ++x)
                {
                    offs[0, count] = x;
                    offs[1, count] = y;
                    count++;
                }
            }
            return offs;
        }

        /// <summary>
        /// This method retrieves the zone settings.
        /// </summary>
        /// <value> Zone DeltaE settings.</value>
        private DeltaEZoneSettings DeltaEZoneSettings => ServiceExtensions.Settings[SettingsType.DeltaEZones] as DeltaEZoneSettings;

        /// <summary>
        /// This method retrieves the barcode zone settings.
        /// </summary>
        /// <value> Barcode zone settings.</value>
        private BarcodeZoneSettings BarcodeZoneSettings => ServiceExtensions.Settings[SettingsType.BarcodeZones] as BarcodeZoneSettings;

        /// <summary>
        /// This method retrieves the number recognition zone settings.
        /// </summary>
        /// <value> Number recognition zone settings.</value>
        private NumberRecognitionZoneSettings NumberRecognitionZoneSettings => ServiceExtensions.Settings[SettingsType.NumberRecognitionZones] as NumberRecognitionZoneSettings;

        /// <summary>
        /// This method is used to process a striped bitmap ring buffer snapshot.
        /// </summary>
        /// <param name="repeatCounterTotal">The repeat counter total.</param>
        /// <param name="processedLines">The processed lines.</param>
        /// <param name="nextLine">The next line.</param>
        /// <param name="blobFilters">The blob filters.</param>
        /// <returns>A value of type "Native.ExclusiveNativeSnapshotBuffer"</returns>
        private Native.ExclusiveNativeSnapshotBuffer ProcessStripedBitmapRingBufferSnapshot(int repeatCounterTotal, long processedLines, long nextLine, nqBlobFilter blobFilters)
        {
            // Preparation
            CameraStripeInfo cameraStripeInfo = m_cameraInfoService.LastCameraStripe;
            // Gathers the inspection flag, reference info, roll ticket, lanes and disabled-lane
            // mask into one settings object, so registration, reference handling, inspection and
            // the roll map all work from the same values for this repeat.
            RepeatSettings repeatSettings = new RepeatSettings { InspectionEnabled = m_InspectionService.InspectionEnabled, ReferenceImageInfo = m_ReferenceImageService.ReferenceImageInfo, RollTicket = m_OrderService.CurrentRollTicket, Lanes = m_RepeatReferenceHandling.MinMaxImageLanes, WebLanes = m_RepeatReferenceHandling.MinMaxImagesWebLanes, DisabledLanesMask = m_RepeatReferenceHandling.DisabledLanesMask };
            // The settings indexer is cast with 'as', so the type stored for ImageAcquisition must
            // implement IImageAcquisitionSettings or the next line dereferences null.
            IImageAcquisitionSettings settings = repeatSettings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;
            // The snapshot is LiveSnapshotHeight rows tall and is handed back to the caller at the
            // end, after the live window has used it.
            Native.ExclusiveNativeSnapshotBuffer snapshot = Brilato.Core.tsMemory.Instance.StripedBitmapRingBuffer.CreateCircularSnapShot(nextUsedLine, settings.LiveSnapshotHeight);

            // Cleared on every processed repeat; ActivateInspection later reads this flag when it
            // shows the defect queue.
            tsProductionData.Instance.MachineStopped = false;

            // Registration
            m_RepeatRegistration.RegisterRepeat(ref processedLines, repeatCounterTotal, snapshot, repeatSettings, out bool flashOff, out bool processThisRepeat, out bool viewThisRepeat);

            // A vertical registration offset past half the snapshot means the repeat start was
            // found in its lower half, which is treated as one skipped repeat; e.g. with 2000 rows
            // in use, RegY 1100 > 1000 records a missed repeat and bumps repeatCounterTotal by
            // one. This is not done while the state machine waits for re-sync.
            if (m_RepeatRegistration.Registration.RegY > 0.5 * snapshot.RowsInUse && !m_PharmaStateMachine.WaitingForReSync)
            {
                // Taken before AddMissedRepeat increments the counter through ref, so the
                // diagnostic shows old => new.
                int previousRepeat = repeatCounterTotal;
                log.Warn("Registration probably skipped one repeat");
                AddMissedRepeat(repeatSettings, ref repeatCounterTotal);
                CrashDiagnostic.Add("MissedRepeat", $"RepeatCounterTotal: {previousRepeat} => {repeatCounterTotal}");
            }
            // The film records the snapshot before any CameraRepeatY shift is applied.
            RecordFilm((Native.ExclusiveNativeSnapshotBuffer)snapshot);
            if (m_ReferenceImageService.CameraRepeatY != 0)
            {
                // Shifting the image and advancing processedLines by the same amount keeps the
                // line-based queries below (stripe infos, signal line) aligned with the shifted
                // rows.
                snapshot.Shift(m_ReferenceImageService.CameraRepeatY);
                processedLines += m_ReferenceImageService.CameraRepeatY;
            }

            // Stripe events are looked up for the line range this snapshot covers, starting at
            // processedLines for RowsInUse rows.
            StripeInfo[] stripeInfos = m_cameraInfoService.GetStripeInfos(processedLines, snapshot.RowsInUse);

            // Reference handling may move processedLines and veto processing; the returned
            // reference info is checked at the end for a pending second grab.
            m_RepeatReferenceHandling.HandleReference(repeatCounterTotal, ref processedLines, snapshot, repeatSettings, ref processThisRepeat, out IReferenceRepeatInfo referenceRepeatInfo, stripeInfos);

            // Evaluate
            // The stop flag outlives this repeat, so the resume delay covers the repeats after it.
            if (stripeInfos.Length != 0)
            {
                // The OR keeps a stop sticky: once set, the flag stays until VerifyMachineStop
                // clears it after the resume delay.
                EvaluateStripeInfos(repeatSettings, repeatCounterTotal, stripeInfos, out bool machineStopped, out double notInspectableRepeats);
                repeatContainsMachineStop |= machineStopped;
                // Only a loss of more than one repeat counts; e.g. 2.4 lost repeats rounds up to
                // 3, and AddMissedRepeats adds 2 not-inspected repeats.
                if (notInspectableRepeats > 1.0)
                {
                    // The inspection-active output is dropped unless the IO settings keep it on
                    // for repeats that cannot be processed.
                    if (!(repeatSettings[SettingsType.IOControl] as IIOControlSettings).InspectionActiveIfNotProcessible)
                    {
                        HandleInspectionOnOff(inspectionEnabled: false);
                    }
                    AddMissedRepeats(notInspectableRepeats);
                }
                // Every stripe info in the range gets a StripeEvent bookmark tagged with the
                // current repeat index, whether or not EvaluateStripeInfos had already seen it.
                foreach (StripeInfo stripeInfo in stripeInfos)
                {
                    BookmarkStripeEvent bookmark = CustomizableBookmarkFactory.Create(CustomizableBookmarkType.StripeEvent, repeatCounterTotal) as BookmarkStripeEvent;
                    bookmark.EventData = stripeInfo;
                    m_DefectFileService.AddBookmark(bookmark);
                }
            }

            // Check
            processThisRepeat = VerifyMachineStop(repeatSettings, repeatCounterTotal, processThisRepeat, stripeInfos, ref repeatContainsMachineStop);
            IRegistrationSettings registrationSettings = repeatSettings[SettingsType.Registration] as IRegistrationSettings;
            // This record is the single input for the debug defect painter, the RepeatRegistered
            // event, inspection, the roll map and the live window.
            IRegisteredRepeat registeredRepeat = new RegisteredRepeat
            {
                RepeatIndex = repeatCounterTotal,
                Line = processedLines,
                SignalLine = m_cameraInfoService.QuerySignalLine(processedLines),
                CameraSignalLineBeforeInspection = cameraStripeInfo.SignalLine,
                IsProcessible = processThisRepeat,
                IsViewable = viewThisRepeat,
                RegistrationInfo = m_RepeatRegistration.Registration,
                Precision = m_RepeatRegistration.CurrentFineRegistrationPrecision,
                XRegistered = !registrationSettings.DisableXSynchronisation,
                YRegistered = !registrationSettings.DisableYSynchronisation,
                FineRegistered = registrationSettings.EnableRegistrationFineTuning,
                FineRegistrationBad = (registrationSettings.EnableRegistrationFineTuning && (m_RepeatRegistration.CurrentFineRegistrationPrecision <= RepeatRegistration.FINE_REGISTRATION_PRECISION_THRESHOLD)),
                Snapshot = snapshot,
                FeatureMap = Brilato.Core.tsMemory.Instance.FeatureMapByte,
                ReferenceImage = m_ReferenceImageService.ReferenceImage,
                PreviousTopLine = m_RepeatRegistration.PreviousTopLine,
                PreviousRegistration = m_RepeatRegistration.PreviousGoodRegistration,
                StripeInfos = stripeInfos,
                FlashOffLine = (flashOff ? processedLines : long.MaxValue),
                RepeatSettings = repeatSettings
            };

            // The output follows the inspection flag, but only for processible repeats unless
            // InspectionActiveIfNotProcessible keeps it on regardless.
            HandleInspectionOnOff(repeatSettings.InspectionEnabled && ((repeatSettings[SettingsType.IOControl] as IIOControlSettings).InspectionActiveIfNotProcessible || registeredRepeat.IsProcessible));

            // Test defects are painted into the snapshot before the event and InspectRepeat run,
            // so they are inspected like real print defects.
            HandleAddDefectCommand(registeredRepeat);

            m_InspectionService.FireRepeatRegistered(registeredRepeat);

            // The overall timing covers only InspectRepeat.
            m_OverallInspectionProcessing.StartMeasure();

            IInspectionResult inspectionResult = m_RepeatInspection.InspectRepeat(registeredRepeat, blobFilters);

            m_OverallInspectionProcessing.StopMeasure();

            // The roll map gets a row only when not waiting for re-sync, the roll map is dynamic
            // and a defect file is open; the not-inspected count goes along with it.
            if (!m_PharmaStateMachine.WaitingForReSync && IsDynamicRollMap && m_DefectFileService.IsFileOpen)
            {
                m_RollmapWriter.AppendRollMap(registeredRepeat, inspectionResult, m_RollCounter.NotInspectedRepeats);
            }

            // The strobe timing covers building and pushing the live window update.
            m_StrobeProcessing.StartMeasure();

            LiveWindowUpdateInfo liveWindowUpdateInfo = new LiveWindowUpdateInfo(registeredRepeat, inspectionResult, blobFilters, m_StatisticsService.SystemOverloaded);
            m_StrobeWindowUpdater.UpdateLiveImage((LiveWindowUpdateInfo)liveWindowUpdateInfo);
            m_StrobeProcessing.StopMeasure();

            // Update reference
            if (!referenceRepeatInfo.IsEmpty && m_ReferenceImageService.NeedsSecondGrab)
            {
                m_ReferenceImageService.NeedsSecondGrab = false;
                m_ReferenceImageService.TakeNewReference = true;
            }

            return snapshot;
        }

        /// <summary>
        /// Paints the queued AddDefect test defects into the snapshot as solid colour rectangles.
        /// It acts only on processible repeats.
        /// </summary>
        private unsafe void HandleAddDefectCommand(IRegisteredRepeat repeat)
        {
            if (repeat.IsProcessible)
            {
                if (!(AddDefectCommand.Defects.IsEmpty))
                {
                    foreach (Defect defect in AddDefectCommand.Defects.GetDefects())
                    {
                        // A defect fires on repeats where (RepeatIndex + Offset) is a multiple of
                        // Mod; e.g. Mod 5 and Offset 2 fire on repeats 3, 8, 13 and so on.
                        if ((repeat.RepeatIndex + defect.Offset) % defect.Mod == 0)
                        {
                            // Defects whose lane index has no matching lane are skipped.
                            ILane lane = repeat.RepeatSettings.Lanes.GetIndexLane(defect.Lane);
                            if (lane != null)
                            {
                                // Size is clipped to the lane width and to one image height; e.g.
                                // a 3000-row snapshot with 3 images per lane gives imgHeight 1000.
                                int width = Math.Min(lane.WidthCam, defect.Width);
                                int imgHeight = repeat.Snapshot.Height / m_RollSettings.ImagesPerLane;
                                int height = Math.Min(imgHeight, defect.Height);
                                // A negative X centres the defect in the lane. A negative Y
                                // centres it in image number defect.Image; e.g. imgHeight 1000 and
                                // Image 2 give y = 2500.
                                int x = defect.X > -1 ? defect.X : lane.LeftCam + lane.WidthCam / 2;
                                int y = defect.Y > -1 ? defect.Y : imgHeight * defect.Image + imgHeight / 2;
                                // The rectangle is centred on (x, y), so half of it extends up and
                                // left of that point.
                                var area = new Rectangle(x - width / 2, y - height / 2, width, height);
                                Color newColor = defect.Color.Value;
                                if (!area.IsEmpty && !area.IsAreaEmpty())
                                {
                                    // The iterator is built with the registration RegX, so the
                                    // rows it walks follow the registered x position in the
                                    // snapshot.
                                    RowIterator rowIterator = new RowIterator(area, repeat.Snapshot, repeat.RegistrationInfo.RegX);
                                    int lineLength = rowIterator.LineLength;
                                    while (rowIterator.HasLine)
                                    {
                                        // Writes the colour as a 32-bit ARGB int at every fourth
                                        // offset across LineLength.
                                        for (int i = 0; i < lineLength; i += 4)
                                        {
                                            int* rowPtr = (int*)(rowIterator.Line + i);
                                            *rowPtr = newColor.ToArgb();
                                        }
                                        rowIterator.NextLine();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the repeat may be processed. While a machine stop is pending, repeats
        /// are blocked until ResumeAfterStart_repeats have passed; e.g. a stop at repeat 100 with a
        /// delay of 3 blocks 100–102 and clears the flag at 103. Without a pending stop, any stripe
        /// event in this repeat makes it unprocessible.
        /// </summary>
        private bool VerifyMachineStop(IRepeatSettings repeatSettings, int repeatCounterTotal, bool processThisRepeat, StripeInfo[] stripeInfos, ref bool repeatContainsMachineStop)
        {
            if (repeatContainsMachineStop)
            {
                IPlacementSettings settings = repeatSettings[SettingsType.Placement] as IPlacementSettings;
                if (machineStopRepeat + settings.ResumeAfterStart_repeats > repeatCounterTotal)
                {
                    processThisRepeat = false;
                }
                else
                {
                    // Clearing the ref flag ends the stop, so later repeats are judged only by
                    // their own stripe events.
                    repeatContainsMachineStop = false;
                }
            }
            else if (processThisRepeat && stripeInfos.Length != 0)
            {
                processThisRepeat = false;
            }

            return processThisRepeat;
        }

        private void AddMissedRepeats(double notInspectableRepeats)
        {
            // With no lanes known yet, nothing is recorded.
            ILane[] minMaxImageLanes = m_RepeatReferenceHandling.MinMaxImageLanes;
            if (minMaxImageLanes != null)
            {
                Brilato.Core.tsProductionData.Instance.InspectionHasRunOnLastRepeat = false;
                // Counts from ceil(n) down to 2, adding ceil(n) − 1 not-inspected repeats; e.g.
                // 2.4 gives i = 3 and 2, so two repeats are added, and moves the live position
                // once for each.
                for (int i = (int)Math.Ceiling(notInspectableRepeats); i > 1; i--)
                {
                    m_RollCounter.AddNotInspectedRepeat(minMaxImageLanes);
                    m_DefectFileService.LivePositionIncrementToMaximum();
                }
            }
        }

        /// <summary>
        /// Records one skipped repeat: it drops the inspection output unless settings keep it
        /// active, counts a not-inspected repeat and adds a RegistrationMissed bookmark at the old
        /// index. Only then does it increment the caller's counter.
        /// </summary>
        private void AddMissedRepeat(RepeatSettings repeatSettings, ref int currentRepeat)
        {
            ILane[] minMaxImageLanes = m_RepeatReferenceHandling.MinMaxImageLanes;
            if (minMaxImageLanes != null)
            {
                if (!(repeatSettings[SettingsType.IOControl] as IIOControlSettings).InspectionActiveIfNotProcessible)
                {
                    HandleInspectionOnOff(inspectionEnabled: false);
                }
                m_RollCounter.AddNotInspectedRepeat(minMaxImageLanes);
                m_DefectFileService.LivePositionIncrementToMaximum();
                Brilato.Core.tsProductionData.Instance.InspectionHasRunOnLastRepeat = false;
                ICustomizableBookmark bookmark = CustomizableBookmarkFactory.Create(CustomizableBookmarkType.RegistrationMissed, currentRepeat);
                m_DefectFileService.AddBookmark(bookmark);
                currentRepeat++;
            }
        }

        /// <summary>
        /// Reads each unseen stripe info once and marks it Processed, so the same event is not
        /// counted again when a later snapshot covers its lines. Machine stops set the out flag and
        /// store the repeat index that VerifyMachineStop measures its resume delay from.
        /// </summary>
        private void EvaluateStripeInfos(IRepeatSettings repeatSettings, int repeatCounterTotal, StripeInfo[] stripeInfos, out bool machineStopped, out double notInspectableRepeats)
        {
            machineStopped = false;
            notInspectableRepeats = 0.0;
            foreach (StripeInfo stripeInfo in stripeInfos)
            {
                if (!stripeInfo.Processed)
                {
                    switch (stripeInfo.InfoType)
                    {
                        case StripeInfoType.MachineWasStopped:
                            machineStopped = true;
                            machineStopRepeat = repeatCounterTotal;
                            break;
                        case StripeInfoType.Error:
                            // An Error info must carry an EmergencyError in Data; the nullable
                            // cast and .Value throw otherwise.
                            EmergencyError value = ((EmergencyError?)stripeInfo.Data).Value;
                            if (value.Type == EmergencyError.ErrorType.CameraResetOrOverload || value.Type == EmergencyError.ErrorType.CameraResetOrOverload)
                            {
                                // After a camera reset or overload, the running min/max averaging
                                // is restarted.
                                mAveragingMinMaxCreator.Reset();
                                IRollSettings rollSettings = repeatSettings[SettingsType.Roll] as IRollSettings;
                                // Converts lost metres to repeats; e.g. 0.6 m lost with a 300 mm
                                // repeat gives 1000·0.6/300 = 2 repeats.
                                double lostRepeats = 1000.0 * value.LostMeters / rollSettings.PhysicalRepeatHeight_mm;
                                notInspectableRepeats += lostRepeats;
                                // The lost length is also added to the current roll ticket's
                                // total.
                                m_OrderService.CurrentRollTicket.LostMeters += value.LostMeters;
                                emergencyErrorCount++;
                                log.Warn("Camera EmergencyError #{0} (Type {1}) at repeat {2} for {3}ms: lost: {4:0.00}m or {5} repeats",
                                    emergencyErrorCount,
                                    value.Type.ToString(),
                                    repeatCounterTotal,
                                    (int)value.Duration.TotalMilliseconds,
                                    value.LostMeters,
                                    (int)Math.Ceiling(lostRepeats));
                            }
                            break;
                    }
                    stripeInfo.Processed = true;
                }
            }
        }

        /// <summary>
        /// While MakeFilm is set, each snapshot goes to the film recorder. Its return value is
        /// written back to the flag, so a false result from Record stops recording on the next
        /// repeat. While the flag is off, Stop is called on every repeat.
        /// </summary>
        private static void RecordFilm(Native.ExclusiveNativeSnapshotBuffer stripedBitmapRingBufferSnapshot)
        {
            if (tsProductionData.Instance.MakeFilm)
            {
                FilmMaker instance = FilmMaker.Instance;
                tsProductionData.Instance.MakeFilm = instance.Record(Brilato.Core.tsMemory.Instance.StripedBitmapRingBuffer, stripedBitmapRingBufferSnapshot);
            }
            else
            {
                FilmMaker.Instance.Stop();
            }
        }

        private void CopyBuffer(Native.ExclusiveNativeBuffer source, Native.ExclusiveNativeBuffer dest, long yOffset)
        {
            // With subsampling on, the source is expanded by nearest-neighbour steps to full size
            // and a debug image is saved. Otherwise lines are copied one to one from yOffset.
            if (m_InspectionSettings.SubsamplingIsEnabled)
            {
                dest.UpsampleNN(source, yOffset: yOffset, horizontalStep: m_InspectionSettings.SubsamplingHorizontal, verticalStep: m_InspectionSettings.SubsamplingVertical);
                tsProductionData.Instance.ZoneProcessing.DebugSaveImageFromCompressedBuffer(dest, "UpdateLiveWindow_displayBuffer_After_upsampling.bmp", true);
            }
            else
            {
                dest.CopyLines(source, yOffset);
            }
        }

        private void AddSignal(IRegisteredRepeat registeredRepeat, SignalTypes type)
        {
            // The signal is created for this repeat's index and images-per-lane count; an all-ones
            // EventMask sets every event bit.
            ISignal signal = m_SignalQueue.CreateSignal(registeredRepeat.RepeatIndex, m_RollSettings.ImagesPerLane, type);
            signal.EventMask = uint.MaxValue;
            m_SignalQueue.Add(signal);
        }

        /// <summary>
        /// Drives output pin Out6 as the inspection-active signal, and only when the eye thread
        /// object exists. It leaves the pin alone when the IO is manually activated while
        /// inspection is off, when the pin is occupied or control is disabled, or when Out6 is the
        /// inspection-ready output. With output signals disabled the pin is reset instead of
        /// following the flag.
        /// </summary>
        private void HandleInspectionOnOff(bool inspectionEnabled)
        {
            if (mEyeThreadClassObject != null)
            {
                if ((!m_InspectionService.InspectionEnabled && m_IOControlSettings.IOManuallyActivated) || m_IOControlSettings.InspectionActiveOccupied || !m_IOControlSettings.InspectionActiveControlEnabled || m_IOControlSettings.InspectionReadyOutput == IOPins.Out6)
                {
                    return;
                }
                if (m_IOControlSettings.OutputSignalsEnabled)
                {
                    m_IOControlService.SetIO(IOPins.Out6, inspectionEnabled, true);
                }
                else
                {
                    m_IOControlService.ResetIO(IOPins.Out6, true);
                }
            }
        }

        internal void HandleDefectQueueImage(SpecialFromDefectQueueTask t)
        {
            IRegisteredRepeat registeredRepeat = t.RegisteredRepeat;
            IInspectionResult insResult = t.InspectionResult;
            // A missing repeat is ignored, as is a Duplicate action while the pharma freeze is
            // active.
            if (registeredRepeat == null || (t.Action == DefectSelectionAction.Duplicate && m_GlowManager.PharmaFreeze))
            {
                return;
            }
            if (t.Action == DefectSelectionAction.TeachDefect)
            {
                IDefectStreamInfo blobData = insResult.BlobData;
                // A failed teach shows a popup and is logged. The defect image is still shown
                // afterwards.
                try
                {
                    OnTeachDefectEntry(blobData.GetDefectivePixels(), registeredRepeat.RepeatIndex);
                }
                catch (Exception e)
                {
                    m_StatusMessageService.PopupMessage("Teaching was not successful. Please try again.");
                    log.Info(e, "Teaching was not successful.");
                }
            }
            // The registered repeat's roll ticket is cast to RollTicket to get its repeat config;
            // the waste mask, defect areas and bounding box come from the inspection result.
            var wasteInfo = new WasteInfo { DisabledLanesMask = registeredRepeat.RepeatSettings.DisabledLanesMask, WasteMask = t.InspectionResult.WasteMask, DefectAreas = t.InspectionResult.TypedDefectAreas, RepeatConfig = (registeredRepeat.RepeatSettings.RollTicket as RollTicket).RepeatConfig, BoundingBox = t.InspectionResult.DefectBoundingBox, RepeatIndex = registeredRepeat.RepeatIndex };
            m_StrobeWindowUpdater.ShowDefectQueueImage(insResult, wasteInfo, t.Action);
        }

        internal void ShowRollmapDefectImage(ShowDefectImageTask task)
        {
            Native.ExclusiveNativeBuffer croppedDefectImage = task.DefectImages.CroppedDefectImage;
            Native.ExclusiveNativeBuffer croppedDefectMask = task.DefectImages.CroppedDefectMask;
            Native.ExclusiveNativeBuffer croppedReferenceImage = task.DefectImages.CroppedReferenceImage;
            // Builds the same kind of waste description as the defect queue path, but from fields
            // carried by the roll map task.
            var wasteInfo = new WasteInfo { WasteMask = task.WasteMask, DisabledLanesMask = task.DisabledLanesMask, RepeatConfig = task.RepeatConfig, DefectAreas = task.DefectRects, BoundingBox = task.DefectBoundingBox, RepeatIndex = task.Repeat };
            m_StrobeWindowUpdater.ShowRollmapImage(croppedDefectImage, croppedDefectMask, croppedReferenceImage, wasteInfo);
        }

        internal void EnableControls()
        {
            try
            {
                // Runs on the UI thread through Invoke. Any exception, e.g. when the form has no
                // handle yet, is swallowed.
                Invoke(new Action(() =>
                {
                    _inv_SetControlPanelEnabledState(true);
                    // The button comes back with the current inspection status, after the control
                    // panel is enabled.
                    EnableInspectionButton(CurrentInspectionEnabledStatus);
                }));
            }
            catch
            {
                // ignored
            }
        }

        internal void DisableControls()
        {
            try
            {
                Invoke(new Action(() =>
                {
                    // The button is disabled before the panel, the reverse of EnableControls.
                    EnableInspectionButton(false);
                    _inv_SetControlPanelEnabledState(false);
                }));
            }
            catch
            {
                // ignored
            }
        }

        private void EnableInspectionButton(bool enabled)
        {
            button_Inspection.Enabled = enabled;
            // Inspection is reported ready only when the button is enabled and a reference image
            // exists.
            m_InspectionService.FireInspectionReady(m_ReferenceImageService.ReferenceImagePresent && enabled);
        }

        /// <summary>
        /// Resets reference-related UI and state, then either requests a new reference or clears
        /// the registration precision. Off the UI thread it re-invokes itself with the same
        /// argument and returns.
        /// </summary>
        internal void DiscardReferenceImage(bool takeNewReference = false)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    DiscardReferenceImage(takeNewReference);
                }));
                return;
            }

            // Prevent the updates from refresh reference thread
            m_suppressRefreshReference = true;

            // Reset overlays
            m_DefectViewSettings.ForegroundOverlay = StrobeOverlay.None;
            m_DefectViewSettings.BackgroundOverlay = StrobeOverlay.None;

            // Licensing
            if ((ServiceExtensions.Services[ServiceType.License] as ILicenseService).IsLicenseFeatureEnabled(Licenses.StimulSoft))
            {
                // With the licence feature on, losing the reference also stops inspection and
                // disables its button when PDF comparison is opened automatically or inspection
                // requires it.
                if (PdfComparisonSettings.OpenComparisonAutomatically || !PdfComparisonSettings.InspectionWithoutComparison)
                {
                    DeactivateInspection("Reference image discarded - pdf comparison missing", disableInspectionButton: true);
                }
            }

            // Delete reference image
            if (!takeNewReference)
            {
                // A requested new reference keeps the current reference repeat until the new grab
                // arrives.
                m_ReferenceImageService.ResetReferenceRepeat();
            }

            // Reset shadow buffers
            Brilato.Core.tsMemory.Instance.ResetShadowBuffers();

            if (!m_InspectionService.InspectionEnabled)
            {
                // Accumulated inspection values are reset only while inspection is off.
                m_RepeatInspection.ResetAccumulatedValues();
            }

            // Background image
            HandleBackgroundImage();

            // Shapes
            nqShapeManager1.DeleteAllShapePanels();

            // View
            panel_HistogramZone.Visible = false;
            panel_RegistrationSampleZone.Visible = false;

            // DataProcessing
            SystemProvider.Instance.RaiseDiscardReferenceImageSequenceEvent();

            // Wait for new image
            if (takeNewReference)
            {
                // The precision values are left as they are in this branch; the else branch sets
                // both to -1 instead.
                RequestReferenceImage();
            }
            else
            {
                // -1 marks the fine-registration precision as unset until a new reference is
                // registered.
                m_RepeatRegistration.LastFineRegistrationPrecision = -1.0;
                m_RepeatRegistration.CurrentFineRegistrationPrecision = -1.0;
            }
        }

        public void ActivateInspection(bool keepWindowState = false)
        {
            CrashDiagnostic.Add("ActivateInspection");
            // The min/max images are invalidated so they are rebuilt from repeats inspected after
            // activation.
            m_InspectionService.InvalidateMinMaxImages();
            button_Inspection.Image = Properties.Resources.button_label_on;
            m_InspectionService.InspectionEnabledState = true;

            // Otherwise the output is set per repeat by the processing path, which also checks
            // that the repeat is processible.
            if (m_IOControlSettings.InspectionActiveIfNotProcessible)
            {
                HandleInspectionOnOff(inspectionEnabled: true);
            }

            // The repeat and sample zones stay editable only if the UI settings allow moving the
            // reference during inspection.
            panel_RepeatZone.Enabled = m_UISettings.AllowReferenceMoveDuringInspection;
            panel_RegistrationSampleZone.Enabled = m_UISettings.AllowReferenceMoveDuringInspection;

            LaneControlsSetEnabledState(enabled: false);

            // Unless the window state is kept, the roll map window is restored asynchronously on
            // its own dispatcher (not with the NoAutoHide argument) and the defect queue is
            // brought to the front.
            if (!keepWindowState)
            {
                // Restore the dynamic roll map window
                if (IsDynamicRollMap && dynamicRollMapWindow != null && !CommandLineParser.Arguments.Instance["NoAutoHide"].IsSet)
                {
                    dynamicRollMapWindow.Window.Dispatcher.InvokeAsync(() =>
                    {
                        dynamicRollMapWindow.Window.VisualRestore();
                    });
                }

                // Show defect queue in front
                m_DefectQueueService.Show(Brilato.Core.tsProductionData.Instance.MachineStopped, true);
            }

            m_featureControl.OnActivateInspection(this, RefreshMeasurementData, keepWindowState);

            log.Info("Inspection has been activated!");
        }

        public void DeactivateInspection(string reason, bool disableInspectionButton = false)
        {
            // Off the UI thread it re-invokes itself with the same arguments and returns.
            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    DeactivateInspection(reason, disableInspectionButton);
                }));
                return;
            }

            CrashDiagnostic.Add($"DeactivateInspection: {reason}");

            try
            {
                // Read before the state changes, so the queue-cleared signal below is sent only if
                // inspection was really running.
                bool wasEnabled = m_InspectionService.InspectionEnabled;

                m_featureControl.OnDeactivateInspection();

                // The button is disabled on request, or when neither pharma nor default inspection
                // is licensed.
                if (disableInspectionButton || (!s_licenseService.IsLicenseFeatureEnabled(Licenses.TubeScanPharma) && !s_licenseService.IsLicenseFeatureEnabled(Licenses.TubeScanDefault)))
                {
                    EnableInspectionButton(false);
                }

                button_Inspection.Image = Properties.Resources.button_label_off;
                m_InspectionService.InspectionEnabledState = false;
                HandleInspectionOnOff(inspectionEnabled: false);

                ClearDefectAndRewinderControlQueuesAndInformI2C(wasEnabled);

                panel_RepeatZone.Enabled = true;
                panel_RegistrationSampleZone.Enabled = true;
                // Lane controls are re-enabled only when a reference image exists.
                LaneControlsSetEnabledState(m_ReferenceImageService.ReferenceImagePresent);

                ConcurrentTasks.Add(new SpecialShowLastDefaultLiveViewTask());

                log.Info("Inspection has been deactivated: {0}", reason);
            }
            catch (Exception e)
            {
                // Without an eye thread object the error is logged as a warning and swallowed.
                // With one, it is logged as an error and rethrown.
                log.Log(mEyeThreadClassObject == null ? NLog.LogLevel.Warn : NLog.LogLevel.Error, e, "Error deactivating Exception.");
                if (mEyeThreadClassObject != null)
                {
                    throw;
                }
            }
        }

        private void ClearDefectAndSignalQueues(bool removeDefectsFromQueue)
        {
            // A null queue service is skipped, but the defect queue is still hidden.
            m_DefectQueueService?.ResetQueue(removeDefectsFromQueue);
            _inv_HideDefectQueue();
        }

        private void ClearDefectAndRewinderControlQueuesAndInformI2C(bool sendSignal, bool removeDefectsFromQueue = true)
        {
            ClearDefectAndSignalQueues(removeDefectsFromQueue);

            // reject rewinder only in eye thread
            if (mEyeThreadClassObject != null)
            {
                m_IOControlService.ClearIO();
                if (sendSignal && m_IOControlSettings.QueueClearedSignal)
                {
                    m_IOControlService.SetIO(IOPins.Out2, false);
                    ISignal signal = m_SignalQueue.CreateImmediateSignal(SignalTypes.ClearQueue);
                    signal.EventMask = uint.MaxValue;
                    m_SignalQueue.Add(signal);
                }

                m_IOControlService.Refresh();
            }
        }

        private void TerminateSystemThreads()
        {
            log.Info("All threads will be now terminated.");
            // Logs are flushed before the threads stop, so the first message is written even if
            // shutdown fails.
            NLog.LogManager.Flush();
            // order is important! first tell producer to stop
            StopCameraThread(true);
            // the tell the consumer to stop
            DataProcessing.StopDataProcessingThread();
            // The roll map window and data are closed only after both threads have stopped.
            CloseDynamicRollMapWindowAndData();

            log.Info("All threads are successfully terminated.");
        }

        private double fastNCCRegistration(Native.ExclusiveNativeSnapshotBuffer aBuffer, bool aDisableXSynchronisation, bool aDisableYSynchronisation, int aShiftX, out int aRelX, out int aRelY)
        {
            // The live sample window is placed at the configured sample zone, moved horizontally
            // by aShiftX. The call returns the value from Registration with the relative x and y
            // offsets.
            fastNcc64x64.SetupLiveImage(aBuffer, m_RegistrationSettings.RegistrationSampleZoneX + aShiftX, m_RegistrationSettings.RegistrationSampleZoneY);
            return fastNcc64x64.Registration(aDisableXSynchronisation, aDisableYSynchronisation, 0, out aRelX, out aRelY);
        }

        /// <summary>
        /// Called when [new reference image].
        /// </summary>
        /// <exception cref="Exception">Couldn't refresh reference image</exception>
        [HandleProcessCorruptedStateExceptions]
        public void ShowNewReference()
        {
            try
            {
                // Any refresh failure is rethrown wrapped with its message, which skips the zone
                // and button updates below.
                RefreshReferenceImageInTubeScanMain();
            }
            catch (Exception ex)
            {
                throw new Exception("Couldn't refresh reference image", ex);
            }

            // While the suppression flag is set, the refresh above only resets to the background
            // image; the flag is cleared afterwards and the layout pass is rerun.
            AdjustRepeatZone();

            // Enable inspection button
            EnableInspectionButton(CurrentInspectionEnabledStatus);

            // Update layout if the refresh was blocked
            if (m_suppressRefreshReference)
            {
                m_suppressRefreshReference = false;
                TubeScanMain_Layout(this, null);
            }
        }

        private void HandleBackgroundImage()
        {
            // Setting null goes through the property setter, which clears the picture box and
            // invalidates the repeat zone.
            ReferenceImage = null;
            panel_RepeatZone.Top = RepeatZoneTop;
            pictureBox_ReferenceImage.Top = 0;
            // The picture box and repeat zone both get the full height between RepeatZoneTop and
            // RepeatZoneBottom.
            pictureBox_ReferenceImage.Height = panel_RepeatZone.Height = RepeatZoneBottom - RepeatZoneTop;
        }

        /// <summary>
        /// Sets the image used as reference image within pictureBoxReferenceImage.
        /// Width shouldn't be bigger than StripeWidthTotalNumberOfUsedPixels.
        /// </summary>
        /// <value>
        /// The reference image.
        /// </value>
        private Bitmap ReferenceImage
        {
            set
            {
                // A non-null image is copied as 32-bit ARGB, cropped to
                // StripeWidthTotalNumberOfUsedPixels columns at full height.
                if (value != null)
                {
                    // Make the image as large as the display is allowed to be
                    value = value.Clone(new Rectangle(0, 0, m_ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels, value.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    // With RotateLiveImage on, the copy is rotated 180 degrees before display.
                    if (((IWebViewingUserSettings)m_WebViewingSetting).RotateLiveImage)
                    {
                        value = (Bitmap)value.Clone();
                        value.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    }
                }
                pictureBox_ReferenceImage.Image = value;
                InvalidateRepeatZone();
            }
        }

        public void RefreshReferenceImageInTubeScanMain()
        {
            IReferenceRepeatInfo referenceRepeatInfo = m_ReferenceImageService.ReferenceImageInfo;

            // Runs only when a reference exists and refreshes are not suppressed; otherwise it
            // falls back to the background image. The repeat zone is refreshed in both cases.
            if (!referenceRepeatInfo.IsEmpty && !m_suppressRefreshReference)
            {
                // Resize size of picture box
                int height = 2 * referenceRepeatInfo.RowsInUse;
                if (m_UserControlScaleService.ReferenceSqueezed)
                {
                    pictureBox_ReferenceImage.Height = 2 * m_UserControlScaleService.UserControlWindowHeight;
                }
                else
                {
                    pictureBox_ReferenceImage.Height = (int)(height * m_UserControlScaleService.UserControlWindowScaleHeight);
                }

                pictureBox_ReferenceImage.SizeMode = PictureBoxSizeMode.StretchImage;
                // The bitmap is built from the current selection at ColumnsInUse × RowsInUse.
                Bitmap image = referenceRepeatInfo.CurrentSelection.ToBitmap(referenceRepeatInfo.ColumnsInUse, referenceRepeatInfo.RowsInUse); // Return as Byte or BGR or BGRA not needed here, only grayscale at this point
                if (((IWebViewingUserSettings)m_WebViewingSetting).RotateLiveImage)
                {
                    image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                }

                // The visual settings window is created if needed before it receives the image.
                CreateVisualSettingsWindow(false);
                visualSettingsWindow.UpdateReferenceImage(image);

                // Do this now as reference image is now fixed, but not before as black (if no ref there when system startup)
                m_featureControl.OnNewReferenceImage(image);

                // Reset overlay image
                pictureBox_ReferenceImageOverlay.Image = null;

                // Force image update in traverse camera window
                if (traversingCameraControlWindow != null)
                {
                    traversingCameraControlWindow.ForceSequenceImageUpdate();
                }

                UpdateReferenceImage(referenceRepeatInfo);
                UpdateReferenceImageControls();
            }
            else
            {
                HandleBackgroundImage();
            }
            RefreshRepeatZone();
        }
    }
}
