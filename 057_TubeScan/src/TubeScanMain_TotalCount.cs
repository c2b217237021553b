/*
 * Handles the main form's side of several secondary windows and mouse interactions. It manages the
 * dynamic roll map window: closing, hiding and minimizing it, and forwarding selected defects into
 * offline result displays. It also handles the QLink rewinder window's roll load and unload, and
 * the counter texts and PDF report requests. Finally, it drags the reference image and the lane
 * dividers. The closing handler and DestroyDynamicRollMapWindow share the dynamicRollMapWindow
 * field. The lane mouse handlers share laneMouseDownOwner, laneMoveOffset and moveWeb, which only
 * a mouse-down sets and only the panel's mouse-up clears.
 */
namespace TubeScan
{
    using System;
    using System.Windows.Forms;
    using Brilato.Core;
    using JalbeNix.ServiceRegistry;
    using System.Windows.Threading;
    using System.Threading;
    using System.Windows;
    using System.ComponentModel;
    using JalbeNix.QLink.UI;
    using System.Diagnostics;
    using TubeContracts.Inspection;
    using JalbeNix.QLink.UI.NetCounter;
    using TubeContracts.Enums.QLink;
    using TubeResources;
    using TubeForms;
    using Control = System.Windows.Forms.Control;
    using TubeSystem.Workflow.NetCounters;
    using TubeSystem.Workflow;
    using AuxiliaryFunctions;
    using AuxiliaryFunctions.Convert;
    using TubeContracts.Enums;
    using System.Drawing;
    using TubeContracts;
    using System.Linq;
    using JalbeNix.RollMap;
    using JalbeNix.Utils;
    using Brilato.Core.DistanceMonitoring;
    using TubeContracts.Configuration;
    using TubeContracts.IO;
    using TubeContracts.QLink;
    using CommandLineParser = AuxiliaryFunctions.CommandLineParser;
    using static Brilato.Core.SequentialTasks;

    partial class TubeScanMain
    {
        /// <summary>
        /// Closes the roll map for good and does not return until the closing handler has run its
        /// ReallyClose branch.
        /// </summary>
        internal void DestroyDynamicRollMapWindow()
        {
            if (dynamicRollMapWindow != null)
            {
                TubeScanServer.DefectPresentersRegistrarInstance.Presenter = null;
                // ReallyClose makes dynamicRollMapWindow_CollapsingOrClosing let the close go
                // through and null the field, instead of cancelling it as OnlyHide or DrawIconized
                // would.
                dynamicRollMapWindow.Window.CloseAction = CloseAction.ReallyClose;
                dynamicRollMapWindow.Close();
                // Pumps WinForms messages with 1 ms pauses until the ReallyClose branch of the
                // closing handler sets the field to null. The pump lets the queued close work run
                // on this thread while the method waits.
                while (dynamicRollMapWindow != null)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread. Sleep(1);
                }
            }
        }

        /// <summary>
        /// Runs on m_Dispatcher because the callback may arrive from another thread. A Delete
        /// action still queues the task but shows no offline results.
        /// </summary>
        private void OnDefectSelected(IDefect defect, DefectSelectionAction selectionAction)
        {
            m_Dispatcher.InvokeAsync(new System.Action(() =>
            {
                ConcurrentTasks.Add(new SpecialFromDefectQueueTask(defect, selectionAction));
                if (selectionAction != DefectSelectionAction.Delete)
                    SetOfflineInspectionResults(defect.InspectionResult, defect.RepeatID);
            }));
        }

        private void dynamicRollMapWindow_EventSelected(TubeContracts.Inspection.ISelectedDefect eventEntry)
        {
            // This call dispatches its own work, so the highlight and the result display below run
            // as two separate dispatcher items. The defect position is cast to int and used as the
            // id of the stored results.
            dynamicRollMap_DefectSelected(eventEntry); // Highlight and show marked defect

            m_Dispatcher.InvokeAsync(new System.Action(() =>
            {
                this.SetOfflineInspectionResults(eventEntry.DefectType, (int)eventEntry.DefectPosition);
            }));
        }

        /// <summary>
        /// Shows the stored results of one repeat id in the result windows, taking them from
        /// m_RollCounter. NoDefect returns before any window is touched.
        /// </summary>
        private void SetOfflineInspectionResults(InspectionDefectType defectType, int id)
        {
            if (defectType == InspectionDefectType.NoDefect)
                return;

            if (Brilato.Core.DistanceMonitoring.DistanceMonitoring.Instance.HasZones)
            {
                // Only when distance monitoring has zones are the stored measurement values for
                // this id copied into the results window, one entry per zone index. Each entry is
                // passed Item2 before Item1.
                nqMeasurementResults win = m_featureControl.DistanceMonitoring.ResultsWindow;
                var oldValue = m_RollCounter.GetMeasurementDefects(id);
                if (oldValue != null)
                {
                    // The loop indexes oldValue up to MaximumNumberOfZonesAllowed, so the stored
                    // array must hold at least that many entries.
                    for (int i = 0; i < m_IDistanceMonitoringConfiguration.MaximumNumberOfZonesAllowed; i++)
                    {
                        win.SetOfflineResultEntry(i, oldValue[i].Item2, oldValue[i].Item1, id);
                    }
                    win.Offline = true;
                    win.BringToFront();
                }
            }
            // The three services are updated whether or not zones exist. In this overload they
            // read from the roll counter.
            m_DeltaEService.SetOfflineResults(m_RollCounter, id);
            m_BarcodeService.SetOfflineResults(m_RollCounter, id);
            m_NumberRecognitionService.SetOfflineResults(m_RollCounter, id);
        }

        /// <summary>
        /// Same flow as the overload above, but the three services get the inspection result itself
        /// instead of the roll counter.
        /// </summary>
        private void SetOfflineInspectionResults(IInspectionResult res, int id)
        {
            if (res.DefectType == InspectionDefectType.NoDefect)
                return;

            if (Brilato.Core.DistanceMonitoring.DistanceMonitoring.Instance.HasZones)
            {
                nqMeasurementResults win = m_featureControl.DistanceMonitoring.ResultsWindow;
                var oldValue = m_RollCounter.GetMeasurementDefects(id);
                if (oldValue != null)
                {
                    for (int i = 0; i < m_IDistanceMonitoringConfiguration.MaximumNumberOfZonesAllowed; i++)
                    {
                        win.SetOfflineResultEntry(i, oldValue[i].Item2, oldValue[i].Item1, id);
                    }
                    win.Offline = true;
                    win.BringToFront();
                }
            }
            
            m_DeltaEService.SetOfflineResults(res, id);
            m_BarcodeService.SetOfflineResults(res, id);
            m_NumberRecognitionService.SetOfflineResults(res, id);

        }

        /// <summary>
        /// Decides per CloseAction whether the roll map really closes. The default case returns
        /// without touching e, so the close proceeds.
        /// </summary>
        private void dynamicRollMapWindow_CollapsingOrClosing(object sender, CancelEventArgs e)
        {
            switch (dynamicRollMapWindow.Window.CloseAction)
            {
                default:
                    return;
                case CloseAction.OnlyHide:
                    // Cancelling keeps the window object alive; it is only hidden afterwards at
                    // background priority.
                    e.Cancel = true;
                    // Dieses Fenster kann nicht ausgeblendet werden, wenn es modal ist.
                    // Daher die Ausblendung asynchron im Dispatcher anstossen.
                    dynamicRollMapWindow.Window.Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate (object arg)
                    {
                        dynamicRollMapWindow.Window.Visibility = Visibility.Hidden;
                        return null;
                    }),
                    null);
                    break;
                case CloseAction.DrawIconized:
                    // DrawIconized just refuses the close and leaves the window as it is.
                    e.Cancel = true;
                    break;
                case CloseAction.ReallyClose:
                    // The close is not cancelled here. The window is copied to a local because the
                    // field is nulled below, before the deferred hide callback runs.
                    TubeScanServer.DefectPresentersRegistrarInstance.Presenter = null;
                    var closingWindow = dynamicRollMapWindow.Window;
                    closingWindow.Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate (object arg)
                    {
                        closingWindow.Visibility = Visibility.Hidden;
                        return null;
                    }),
                    null);
                    // Setting the field to null ends the wait loop in DestroyDynamicRollMapWindow
                    // and makes every later roll map method see no window.
                    dynamicRollMapWindow = null;
                    break;
            }
        }

        /// <summary>
        /// Acts only when isFrozen is true; an unfreeze click does nothing here. It queues the
        /// continue and live view tasks, puts the measurement window back online if distance
        /// monitoring is enabled, and stops the offline display.
        /// </summary>
        private void dynamicRollMap_FreezeClicked(bool isFrozen)
        {
            if (isFrozen)
                m_Dispatcher.InvokeAsync(new System.Action(() =>
            {
                ConcurrentTasks.Add(new SpecialFromRollMapContinueTask());
                ConcurrentTasks.Add(new SpecialShowLastDefaultLiveViewTask());

                if (Brilato.Core.DistanceMonitoring.DistanceMonitoring.Instance.Enabled == true)
                    m_featureControl.DistanceMonitoring.ResultsWindow.Offline = false;

                UnfreezeResultWindows();
            }));
        }

        private void UnfreezeResultWindows()
        {
            m_featureControl.StopOffline();
        }

        /// <summary>
        /// Only queues the continue task; unlike the freeze handler it leaves the result windows
        /// untouched.
        /// </summary>
        private void dynamicRollMap_EvtRelease()
        {
            ConcurrentTasks.Add(new SpecialFromRollMapContinueTask());
        }

        private void dynamicRollMap_DefectSelected(TubeContracts.Inspection.ISelectedDefect selected)
        {
            // A null selection, or a roll map with no processing object, is ignored.
            if (selected == null || dynamicRollMapProcessingClassObject == null)
                return;

            m_Dispatcher.InvokeAsync(new System.Action(() =>
            {
                // Passes the waste mask of the defect position along with the selection.
                this.dynamicRollMapProcessingClassObject.SelectStorageIndicies(selected, m_DefectFileService.GetWasteMask(selected.DefectPosition));
                // The type is fixed to InspectionDefect, so the NoDefect early return in
                // SetOfflineInspectionResults never triggers on this path.
                this.SetOfflineInspectionResults(InspectionDefectType.InspectionDefect, (int)selected.DefectPosition);
                // Keeps both storage indices of the last selection for use elsewhere in the class.
                this.lastDefectSelectedDefectStorageIndex = selected.DefectStorageIndex;
                this.lastDefectSelectedEventStorageIndex = selected.EventStorageIndex;
            }));
        }

        private void ShowDynamicRollMap()
        {
            if (dynamicRollMapWindow == null)
                return;

            // The NoAutoHide command-line switch turns off automatic restoring here and automatic
            // minimizing in the methods below.
            if (CommandLineParser.Arguments.Instance["NoAutoHide"].IsSet)
                return;

            // The restore runs on the window's own dispatcher, not on m_Dispatcher.
            dynamicRollMapWindow.Window.Dispatcher.InvokeAsync(new System.Action(() =>
            {
                dynamicRollMapWindow.Window.VisualRestore();
            }));
        }

        private void MinimizeDynamicRollMapWindow()
        {
            if (dynamicRollMapWindow == null)
                return;

            if (CommandLineParser.Arguments.Instance["NoAutoHide"].IsSet)
                return;

            // The null-conditional checks are repeated inside the callback because the closing
            // handler may null the field before the queued minimize runs.
            dynamicRollMapWindow?.Window?.Dispatcher.InvokeAsync(new System.Action(() =>
            {
                dynamicRollMapWindow?.Window?.VisualMinimize();
            }));
        }

        private void MinimizeMeasurementResults()
        {
            nqMeasurementResults win = m_featureControl.DistanceMonitoring.ResultsWindow;
            // Hides the results window only while distance monitoring and inspection are both
            // enabled and the window exists.
            if (Brilato.Core.DistanceMonitoring.DistanceMonitoring.Instance.Enabled == true
                && m_InspectionService.InspectionEnabled
                && win != null)
                win.Hide();
        }

        /// <summary>
        /// Collapses all dynamic windows at once: the measurement results, the roll map, the defect
        /// queue if it exists, and the result windows to icon state.
        /// </summary>
        private void MinimizeDynamicWindows()
        {
            if (CommandLineParser.Arguments.Instance["NoAutoHide"].IsSet)
                return;

            MinimizeMeasurementResults();
            MinimizeDynamicRollMapWindow();
            m_DefectQueueService?.Minimize();
            m_featureControl.SetResultWindowState(ResultWindowState.Icon);
        }

        private void OnRepeatLengthChanged()
        {
            // Logs old and new repeat length before the stored old value is overwritten, so the
            // entry shows the change.
            CrashDiagnostic.Add("RepeatLengthChanged", $"RepeatLengthMM: {m_OldRepeatLength_mm} => {m_RollSettings.PhysicalRepeatHeight_mm}");

            m_OldRepeatLength_mm = m_RollSettings.PhysicalRepeatHeight_mm;
            m_RepeatRegistration.RegistrationPositionInvalidated = true;
            // The flag is read before the reference image is discarded, because afterwards it
            // would always be false.
            bool referenceImageWasPresent = m_ReferenceImageService.ReferenceImagePresent;
            m_ReferenceImageService.DiscardReferenceImage();

            // Lanes are reset to a single lane only if a reference image had existed and lane or
            // boundary detection is on. Invoke runs this synchronously on the form's thread.
            if (referenceImageWasPresent)
                if (m_AutoMatrixDetectionSettings.LaneDetectionEnabled ||
                    m_AutoMatrixDetectionSettings.BoundaryDetectionEnabled)
                    Invoke(new System.Action(() => { CreateNewLanes(1, false); }));

            RepeatCountResetEventHandler(false, false);

            // Zone data is kept while the storage service is deserializing.
            if (m_StorageService.IsDeserializing == SerializationState.No)
            {
                ClearAllZoneData(false);
            }
            UpdateRepeatInfo();
        }

        private void CreateQLinkRewinderWindow()
        {
            // Builds the window only once and only with a QLink rewinder license. Because of the
            // null check, the event subscriptions, including ClearSignalsRequested, are added only
            // once.
            if (s_licenseService.IsQLinkRewinder() && m_QLinkRewinder == null)
            {
                m_QLinkRewinder = new QLinkRewinder(Brilato.Core.tsProductionData.Instance.MachineStopped)
                {
                    Width = 1024d,
                };
                m_QLinkRewinder.OnHide += QLinkRewinder_OnHide;
                m_QLinkRewinder.RollLoaded += QLinkRewinder_RollLoaded;
                m_QLinkRewinder.RollUnloaded += QLinkRewinder_RollUnloaded;
                m_QLinkSignalService.ClearSignalsRequested += OnClearSignalsRequested;
            }
        }

        private void OnClearSignalsRequested()
        {
            ClearDefectAndRewinderControlQueuesAndInformI2C(true, true);
        }

        private void QLinkRewinder_RollLoaded(IRepeatConfig repeatConfig, bool inverted)
        {
            // With a debugger attached, a loaded roll changes neither repeat height nor lanes.
            if (!Debugger.IsAttached)
            {
                if (m_RollSettings.PhysicalRepeatHeight_mm != repeatConfig.RepeatHeightMM)
                {
                    SetNewRepeatHeight_mm(repeatConfig.RepeatHeightMM);
                }
                // A lane count of zero or less, or one equal to the current count, leaves lanes
                // untouched. Lane positions from WebLanes are applied only when the count changes.
                if (repeatConfig.LaneCount > 0
                    && repeatConfig.LaneCount != m_LaneService.LaneCount)
                {
                    // Inspection is switched off before the lanes are rebuilt.
                    if (m_InspectionService.InspectionEnabled)
                        DeactivateInspection("Rewinder roll loaded", false);

                    CreateNewLanes(repeatConfig.LaneCount, true);

                    if (repeatConfig.WebLanes != null)
                    {
                        var leftDivider = repeatConfig.WebLanes[0].LeftMM;
                        var totalLanes = repeatConfig.WebLanes.Sum(l => l.WidthMM);
                        var widths = repeatConfig.WebLanes.Select(l => l.WidthMM);

                        if (inverted)
                        {
                            // For an inverted roll the lanes are mirrored across the repeat. The
                            // new left edge is the mirror of the last lane's right edge. Example:
                            // RepeatLeftMM 10, RepeatWidthMM 300, last RightMM 290 gives 20 + 300
                            // - 290 = 30. The widths are then reversed to match.
                            leftDivider = 2 * repeatConfig.RepeatLeftMM + repeatConfig.RepeatWidthMM - repeatConfig.WebLanes.Last().RightMM;
                            widths = widths.Reverse();
                        }

                        m_LaneService.SetLanes(leftDivider, widths);
                    }
                }
            }
        }

        private void QLinkRewinder_RollUnloaded()
        {
            // Clears the QLink signals first, then the defect and rewinder queues.
            m_QLinkSignalService.Clear();
            ClearDefectAndRewinderControlQueuesAndInformI2C(true, true);
        }

        private void QLinkRewinder_OnHide()
        {
            // Hiding the rewinder puts the roll map back on top. It stays on top unless a debugger
            // is attached, and the Topmost switch forces it on top even while debugging.
            if (dynamicRollMapWindow != null)
                dynamicRollMapWindow.Window.Dispatcher.InvokeAsync(() => dynamicRollMapWindow.Window.Topmost = 
                (!Debugger.IsAttached || CommandLineParser.Arguments.Instance["Topmost"].IsSet));
        }

        private void CreateOrStartQLinkRewinder()
        {
            if (m_QLinkRewinder == null)
            {
                CreateQLinkRewinderWindow();
                // Topmost is set only when the window is newly created here, and is off while a
                // debugger is attached.
                m_QLinkRewinder.Topmost = !Debugger.IsAttached;
            }
            m_QLinkRewinder.Show();
        }

        private void CreateQLinkNetCounterWindow()
        {
            if (m_QLinkNetCounterWindow == null)
            {
                m_QLinkNetCounterWindow = new OrderNetCountersWindow();
            }
        }

        private void SetWorkflowCounterText(bool updateTubeScanCounter = false)
        {
            // CountGood picks what the current counter button shows: good (netto) units, or
            // defective ones computed as total minus netto. Example: total 1000, netto 950,
            // CountGood false gives 50.
            bool countGood = m_RollCounterSettings.CountGood;
            string workflowText = string.Empty;
            string currentText = string.Empty;
            string totalText = string.Empty;
            IRollNetCounter currentCounter = m_OrderService.Current.CurrentPosition.CurrentRollCounter;

            if (currentCounter == null)
              return;  

            // Counts in labels only when length display is off and image display is on. Otherwise
            // it counts in repeats, which RepeatCounterToText may turn into a length.
            if (!m_RollCounterSettings.ShowLength && m_RollCounterSettings.ShowImages)
            {
                totalText  = currentCounter.TotalLabels.ToString();
                workflowText = m_OrderService.Current.TotalNettoLabels.ToString();
                currentText = (countGood ? currentCounter.NettoLabelCounter : currentCounter.TotalLabels - currentCounter.NettoLabelCounter).ToString();
            }
            else
            {
                totalText = RepeatCounterToText(currentCounter.TotalRepeatCounter);
                workflowText = RepeatCounterToText(m_OrderService.Current.TotalNettoRepeats);
                currentText = RepeatCounterToText(countGood ? currentCounter.NettoRepeatCounter : currentCounter.TotalRepeatCounter - currentCounter.NettoRepeatCounter);
            }

            // The workflow text is always written. The total and defective buttons change only
            // when updateTubeScanCounter is true.
            this.button_WorkflowLabels.Text = workflowText;
            if(updateTubeScanCounter)
            {
                this.button_TotalRepeats.Text = totalText;
                this.button_DefectiveRepeats.Text = currentText;
            }
        }

        /// <summary>
        /// With ShowLength off, returns the plain count. With it on, the count is converted by the
        /// roll settings to a length that is treated as metres.
        /// </summary>
        public string RepeatCounterToText(long repeatCount)
        {
            if (m_RollCounterSettings.ShowLength)
            {
                double length = m_RollSettings.RepeatCountToRepeatLength(repeatCount);
                if (m_UserIOSettings.Metric)
                {
                    // Metric lengths get one decimal, for example 12.34 becomes "12.3". Feet are
                    // rounded to whole numbers. string.Format uses the current culture here.
                    return (string.Format("{0:0.0}", length));
                }
                else
                {
                    double length_ft = Length.From_m_To_ft(length);

                    return (string.Format("{0:0}", length_ft));
                }
            }
            else
            {
                return repeatCount.ToString();
            }
        }

        private void ShowQLinkRollInfoInputWindow()
        {
            // Switching orders is offered outside production, or inside it when the QLink
            // configuration allows it on roll renaming.
            bool allowSwitch = !m_QLinkProductionService.IsInProduction || m_QLinkConfig.AllowOrderSwitchOnRollRenaming;
            var rollInfoInput = new RollInfoInput(allowSwitch,
                m_OrderService.Current.IsNoOrder ? string.Empty : m_OrderService.Current.OrderID,
                m_OrderService.Current.IsNoOrder ? string.Empty : m_OrderService.Current.CurrentPosition.ArticleID,
                m_QLinkProductionService.IsInProduction ? m_OrderService.CurrentRollTicket.RollNumber.ToString() :
                (m_OrderService.Current.CurrentPosition.CurrentRollCount + 1).ToString()
                );

            // Without switching, the dialog offers only AddRoll.
            QLinkRollInfoSelectionFlags flags = allowSwitch ?
                QLinkRollInfoSelectionFlags.AddRoll |
                QLinkRollInfoSelectionFlags.GoodSample |
                QLinkRollInfoSelectionFlags.SwitchOrder :
                QLinkRollInfoSelectionFlags.AddRoll;

            m_QLinkProductionService.RenameRoll(rollInfoInput, flags);
        }

        private void totalCountWindow_CreateAndShowPdfReportEventHandler()
        {
            // Requests a report for the current roll with no owner form.
            AskToCreateAndShowPdfReport(null, true);
        }
        /// <summary>
        /// Wrapper method to ask the operator for the PDF report generation parameters. This 
        /// is intentional as TS windows (modal windows) have a modal call stack, which it 
        /// supports and the Stimulsoft (given by a 3t) one doesn't. Thus we can't call it directly
        /// from within those windows and instead have some trampoline (=this) 
        /// We need to supply the form calling us to make the modal call stack visible to WPF,
        /// to properly prevent input from the outer window.
        /// </summary>
        /// <param name="aOwner"></param>
        private void AskToCreateAndShowPdfReport(System.Windows.Forms.Form aOwner, bool currentRoll)
        {
            // Sets the roll scope on the report service, prepares the view model, then shows it as
            // a modal view through the MVVM service.
            this.m_PdfReportService.UseCurrentRoll = currentRoll;
            this.m_PdfReportCreationViewModel.Prepare();     
            m_MVVMService.ShowView(m_PdfReportCreationViewModel, modal: true);
        }

        private void CreateReport(string reportName, int rollNumber, bool show, bool isProductionRoll)
        {
            // Compares against UserMessages.DEFAULT_JOB under the caller's thread language.
            bool isDefaultJobName = reportName == UserMessages.DEFAULT_JOB;

            Language currentLanguage = TubeScanLanguages.GetCurrentThreadLanguage();
            try
            {
                // Produced with default job name? Use invariant name "_DefaultJob" so that file names do not change with language
                TubeScanLanguages.SetCurrentThreadLanguage(Language.nqEnglish);
                if (isDefaultJobName)
                    reportName = UserMessages.DEFAULT_JOB;

                // The caller's language is restored before the report is generated, so only the
                // name is made invariant.
                TubeScanLanguages.SetCurrentThreadLanguage(currentLanguage);
                var setup = Brilato.Core.SystemSettings.PdfReport.PdfReportSetup;              
                var pdfReportSetup = setup.Generate(rollNumber, isProductionRoll);
                m_PdfReportService.CreateReport(reportName, pdfReportSetup, show);
            }
            catch
            {
                //ignore
            }
            finally
            {
                // Restores the language again in case an exception skipped the restore above.
                TubeScanLanguages.SetCurrentThreadLanguage(currentLanguage);
            }
        }

        private void OnPdfReportGeneratedAsync(string pdfFileName, bool show)
        {
            if (show)
            {
                // The PDF viewer opens modally, and only when the request asked to show the
                // report.
                nqWindowManager.ShowModal(new nqPdfViewerControlWindow(pdfFileName));
            }
        }

        /// <summary>
        /// Detaches all three handlers and drops the reference, so the next overflow opens a fresh
        /// window. It then announces the closed dialog by name.
        /// </summary>
        private void repeatOverflowWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            repeatOverflowWindow.ResetEvent -= RepeatCountResetEventHandler;
            repeatOverflowWindow.CreateAndShowPdfReportEvent -= totalCountWindow_CreateAndShowPdfReportEventHandler;
            repeatOverflowWindow.FormClosed -= repeatOverflowWindow_FormClosed;
            repeatOverflowWindow = null;

            SystemProvider.Instance.RaiseAfterDialogClosedEventEvent("RepeatOverflowWindow");
        }

        private void totalCountWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Same cleanup as for the overflow window, but without the dialog-closed notification.
            totalCountWindow.ResetEvent -= RepeatCountResetEventHandler;
            totalCountWindow.CreateAndShowPdfReportEvent -= totalCountWindow_CreateAndShowPdfReportEventHandler;
            totalCountWindow.FormClosed -= totalCountWindow_FormClosed;
            totalCountWindow = null;
        }

        private void button_DefectiveRepeats_Click(object sender, EventArgs e)
        {
            // A disposed window cannot be shown again, so it is recreated just like a missing one.
            if (defectCountWindow == null || defectCountWindow.IsDisposed)
            {
                defectCountWindow = new nqDefectCountWindow();
                defectCountWindow.FormClosed += new FormClosedEventHandler(defectCountWindow_FormClosed);
            }
            defectCountWindow.Show();
            defectCountWindow.BringToFront();
        }

        private void defectCountWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            defectCountWindow.FormClosed -= new FormClosedEventHandler(defectCountWindow_FormClosed);
            defectCountWindow = null;
        }

        private void pictureBox_ReferenceImageOverlay_MouseDown(object sender, MouseEventArgs e)
        {
            // Dragging is only possible while a reference image is present.
            if (!m_ReferenceImageService.ReferenceImagePresent)
                return;
            mouseDown = true;
            // Stores the screen Y, not the control Y. Move events compare against screen
            // positions, which do not shift as the picture box moves.
            mouseDownPositionY = Control.MousePosition.Y;

            // Disable view while moving
            nqShapeManager1.ShapesSetVisibleState(false);
        }

        /// <summary>
        /// Uses GraphicsPath.IsVisible to test whether the point lies inside the rectangle.
        /// </summary>
        bool HitTest(Rectangle r, System.Drawing.Point p)
        {
            using (var rPath = new System.Drawing.Drawing2D.GraphicsPath())
            {
                rPath.AddRectangle(r);
                return rPath.IsVisible(p);
            }
        }

        private void pictureBox_ReferenceImageOverlay_MouseMove(object sender, MouseEventArgs e)
        {
            if (!m_ReferenceImageService.ReferenceImagePresent)
                return;

            if (mouseDown)
            {
                int yCurrentMousePosition = Control.MousePosition.Y;
                // Moves the image by the screen delta since the last event.
                int newTop = pictureBox_ReferenceImage.Top + yCurrentMousePosition - mouseDownPositionY;

                // Keeps the image covering the whole repeat zone panel. Example: image height 800
                // and panel height 300 limit Top to between -500 and 0.
                pictureBox_ReferenceImage.Top = AuxMath.LimitValue(newTop, -pictureBox_ReferenceImage.Height + panel_RepeatZone.Height, 0);

                // Setting the sample zone to its own location makes it re-run its positioning
                // against the moved image.
                panel_RegistrationSampleZone_SetLocation(panel_RegistrationSampleZone.Left, panel_RegistrationSampleZone.Top);

                // Storing the current Y makes each move apply only the new delta.
                mouseDownPositionY = yCurrentMousePosition;
            }
        }

        private void pictureBox_ReferenceImageOverlay_MouseUp(object sender, MouseEventArgs e)
        {
            // The flag is cleared before the guard, so a drag always ends even if the reference
            // image is gone.
            mouseDown = false;
            if (!m_ReferenceImageService.ReferenceImagePresent)
                return;

            // Converts the on-screen offset back to camera pixels by dividing by the window scale.
            // Rotated images measure from the bottom; others use the negated top. Example: Top
            // -200 at scale 0.5 gives 400.
            if (m_WebViewingSetting.RotateLiveImage)
                m_ReferenceImageService.CameraRepeatY = (int)((pictureBox_ReferenceImage.Bottom - panel_RepeatZone.Height) / m_UserControlScaleService.UserControlWindowScaleHeight);
            else
                m_ReferenceImageService.CameraRepeatY = (int)((-pictureBox_ReferenceImage.Top) / m_UserControlScaleService.UserControlWindowScaleHeight);

            RecomputeRegistrationSampleZoneXAndRegistrationSampleZoneYAfter_panel_RegistrationSampleZone_LocationHasChanged(null);

            nqShapeManager1.ShapesSetVisibleState(true);
            // When the machine is stopped or the camera is not running, there is no live image to
            // show the new position. So the stored reference image is redrawn and the live view
            // button state is recomputed.
            if (Brilato.Core.tsProductionData.Instance.MachineStopped || !MyVision.IsSCRunning)
            {
                this.butLiveView.Enabled = false;
                RefreshReferenceImageInTubeScanMain();
                ShowCameraStatusTextAndSetbutLiveViewEnabledProperty();
            }
        }

        private void LaneControlsSetEnabledState(bool enabled)
        {
            butLeftLaneBoundary.Enabled = enabled;
            butRightLaneBoundary.Enabled = enabled;

            panel_LaneButtonsExtended.Enabled = enabled;
            panel_LaneButtons.Enabled = enabled;
            for (int i = 0; i < this.laneButtons.Length; i++)
            {
                this.laneButtons[i].Enabled = enabled;
            }
        }

        private void panel_LaneButtons_MouseDown(object sender, MouseEventArgs e)
        {
            // A press left of the first divider or right of the last one drags the whole web, not
            // a single divider.
            bool leftOfLane0 = e.Location.X < m_LaneService.GetViewLaneDivider(0).Screen;
            bool rightOfLastLane = e.Location.X > m_LaneService.GetViewLaneDivider(m_LaneService.LaneDividerCount - 1).Screen;
            moveWeb = leftOfLane0 || rightOfLastLane;
            OnLaneDividerMouseDown(sender, 0, e);
        }

        private void butLeftLaneBoundary_MouseDown(object sender, MouseEventArgs e)
        {
            Button laneButton = sender as Button;
            OnLaneDividerMouseDown(laneButton, 0, e);
        }

        private void LaneButton_MouseDown(object sender, MouseEventArgs e)
        {
            Button laneButton = sender as Button;
            // A lane button's Tag holds its divider index; the boundary buttons use the first and
            // last divider.
            OnLaneDividerMouseDown(laneButton, (int)laneButton.Tag, e);
        }

        private void butRightLaneBoundary_MouseDown(object sender, MouseEventArgs e)
        {
            Button laneButton = sender as Button;
            OnLaneDividerMouseDown(laneButton, m_LaneService.LaneDividerCount - 1, e);
        }

        private void panel_LaneButtons_MouseMove(object sender, MouseEventArgs e)
        {
            // Move events are ignored unless this control took mouse capture in
            // OnLaneDividerMouseDown.
            if (laneMouseDownOwner == sender)
            {
                // The panel always drags divider 0 with all dividers moving together; moveWeb
                // decides whether the web moves too.
                OnLaneDividerMouseMove(0, e, true, moveWeb);
            }
        }

        private void butLeftLaneBoundary_MouseMove(object sender, MouseEventArgs e)
        {
            if (laneMouseDownOwner == sender)
            {
                OnLaneDividerMouseMove(0, e);
            }
        }

        private void LaneButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (laneMouseDownOwner == sender)
            {
                OnLaneDividerMouseMove((int)(sender as Button).Tag, e);
            }
        }

        private void butRightLaneBoundary_MouseMove(object sender, MouseEventArgs e)
        {
            if (laneMouseDownOwner == sender)
            {
                OnLaneDividerMouseMove(m_LaneService.LaneDividerCount - 1, e);
            }
        }

        private void panel_LaneButtons_MouseUp(object sender, MouseEventArgs e)
        {
            if (laneMouseDownOwner == sender)
            {
                // Applies the final position, releases capture and clears the owner, so later move
                // events are ignored. Then the lane change is committed.
                OnLaneDividerMouseMove(0, e, true, moveWeb);
                laneMouseDownOwner.Capture = false;
                laneMouseDownOwner = null;
                OnLanesChanged(null, true);
            }
            // A right click shows a hidden control panel at any time but hides it only if the
            // settings allow it.
            if (e.Button.HasFlag(MouseButtons.Right))
            {
                if (!panel_Control.Visible || m_UISettings.HideableControlPanel)
                {
                    panel_Control.Visible = !panel_Control.Visible;
                    UpdateReferenceImageControls();
                }
            }
        }

        private void butLeftLaneBoundary_MouseUp(object sender, MouseEventArgs e)
        {
            var laneButton = sender as Button;
            OnLaneDividerMouseUp(laneButton, 0, e);
        }

        private void LaneButton_MouseUp(object sender, MouseEventArgs e)
        {
            var laneButton = sender as Button;
            OnLaneDividerMouseUp(laneButton, (int)laneButton.Tag, e);
        }

        private void butRightLaneBoundary_MouseUp(object sender, MouseEventArgs e)
        {
            var laneButton = sender as Button;
            OnLaneDividerMouseUp(laneButton, m_LaneService.LaneDividerCount - 1, e);
        }

        /// <summary>
        /// Starts a divider drag. Every drag start switches inspection off.
        /// </summary>
        private void OnLaneDividerMouseDown(object laneButton, int dividerIndex, MouseEventArgs e)
        {
            laneMouseDownOwner = laneButton as Control;
            // Capture keeps sending move and up events to this control even when the pointer
            // leaves it.
            laneMouseDownOwner.Capture = true;

            var location = laneMouseDownOwner.PointToScreen(e.Location);
            // The offset between the click point and the divider keeps the divider from jumping to
            // the pointer. Example: click at screen x 505 on a divider at 500 gives offset 5.
            laneMoveOffset = location.X - m_LaneService.GetViewLaneDivider(dividerIndex).Screen;
            butLeftLaneBoundary.BringToFront();
            butRightLaneBoundary.BringToFront();

            Button laneButtonButton = laneButton as Button;

            if (laneButtonButton != null)
            {
                laneZoomTool.StoreButtonMouseDownInfo(laneButtonButton);
                laneButtonButton.BringToFront();
            }

            DeactivateInspection("Lane divider changed", false);
        }

        /// <summary>
        /// Moves one divider to the pointer's screen X minus the stored offset. With offset 5, a
        /// pointer at 520 places the divider at 515.
        /// </summary>
        private void OnLaneDividerMouseMove(int dividerIndex, MouseEventArgs e, bool moveTogether = false, bool moveWeb = false)
        {
            var dragDivider = m_LaneService.GetViewLaneDivider(dividerIndex);
            var location = laneMouseDownOwner.PointToScreen(e.Location);
            var newDividerPosition = location.X - laneMoveOffset;
            // The flags change how setting Screen moves the dividers. They are reset right after,
            // so later moves affect one divider unless asked otherwise.
            dragDivider.MoveTogether = moveTogether;
            dragDivider.MoveWeb = moveWeb;
            dragDivider.Screen = newDividerPosition;
            dragDivider.MoveTogether = false;
            dragDivider.MoveWeb = false;
        }
    }
}
