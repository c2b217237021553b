namespace JalbeNix.QLink.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using Brilato.Core;
    using QLink.UI;
    using ServiceRegistry;
    using TubeContracts.Configuration;
    using TubeContracts.Enums;
    using TubeContracts.Inspection;
    using TubeContracts.QLink;
    using TubeRecorder.DefectFile;
    using TubeSystem;
    using TubeSystem.Objects;
    using TubeSystem.Objects.RollMap;
    using TubeSystem.Workflow;
    using TubeWpfControls.Utilities;

    /// <summary>
    /// Offline viewer client for one roll. It owns the defect file, the image buffers and the roll
    /// map processing object, and it feeds a background viewing thread that draws images on the
    /// dispatcher.
    /// </summary>
    public class RollProtocollOfflineClient : IDisposable
    {
        /// <summary>
        /// This flag is static, so disposing any instance stops the viewing thread of every
        /// instance, and creating a new thread clears the flag for all of them.
        /// </summary>
        private static bool finishDataViewingThread = false;
        private bool m_Disposed;
        private IRollTicket m_CurrentRoll = TubeSystem.Objects.Orders.RollTicket.Empty;

        private IDefectImageViewController m_Controller;
        private Dispatcher m_Dispatcher;

        private bool m_LocalCopy;
        private bool m_Rotated;
        private bool m_Inverted;
        private WorkflowEditorMode m_WorkflowMode = WorkflowEditorMode.Viewer;

        private RewinderDefectsData m_DefectsData;
        private Window m_Parent;
        private string m_Name;
        private LaneType m_UserDisabledLanes;
        private Thread dataViewingThread = null;
        private nqDefectFile m_DefectFile;
        private RewinderImageBuffer m_ImageBuffers;
        private RollTicketTempCopy m_TicketCopy;
        private nQLinkDynamicRollMapProcessingClass m_RollMapProcessingClass;
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public RollProtocollOfflineClient(IDefectImageViewController controller, Dispatcher dispatcher, string name, Window parent) 
        {
            m_Controller = controller;
            m_Dispatcher = dispatcher;
            // The buffers start at the current memory size and are resized once a defect file is
            // opened.
            m_ImageBuffers = new RewinderImageBuffer((int)tsMemory.Instance.CurrentHeight, (int)tsMemory.Instance.CurrentWidth, name);
            m_TicketCopy = new RollTicketTempCopy(AuxiliaryFunctions.IO.Directories.PathTemp);

            m_DefectsData = new RewinderDefectsData(new DefectPresentersRegistrar());
            m_Parent = parent;
            m_Name = name;

            CreateDataViewingThread();
        }

        #region Private

        private static TubeContracts.Configuration.IQLinkRewinderSettings RewinderSettings
        {
            get { return ServiceExtensions.Settings[SettingsType.QLinkRewinder] as TubeContracts.Configuration.IQLinkRewinderSettings; }
        }
        private static TubeContracts.Configuration.IWebViewingSettings WebViewingSettings
        {
            get { return ServiceExtensions.Settings[SettingsType.WebViewing] as TubeContracts.Configuration.IWebViewingSettings; }
        }

        private static TubeContracts.Configuration.IRollManagementSettings RollManagementSettings
        {
            get { return ServiceExtensions.Settings[SettingsType.RollManagement] as IRollManagementSettings; }
        }

        /// <summary>
        /// Opens a viewer or editor configuration for a specific roll.
        /// </summary>
        /// <param name="roll">  The roll. </param>
        /// <param name="tries"> The tries of getting the console. </param>
        /// <returns>   true if it succeeds, false if it fails. </returns>
        private bool TryRegisterRollUser(IRollTicket roll, int tries, bool interactive = true)
        {
            RollUserList users = new RollUserList(roll);
            // we will wait ~500ms for other users to unload the roll;
            // typically the unload of the roll is performed immediately.
            bool retryRegister = users.TryRegisterRollUser(m_Name, m_WorkflowMode, timeOut: TimeSpan.FromMilliseconds(500));
            if (retryRegister == false)
            {
                // The int.MinValue check keeps the decrement from overflowing. A value of 1 or
                // less gives a single attempt with no retry.
                if (tries > int.MinValue && --tries > 0)
                {
                    // retry...
                    UnregisterRoll(roll);
                    return TryRegisterRollUser(roll, tries, interactive);
                }
                
                // unable to get the console...
                if (interactive)
                {
                    var mb = new InteractionWindow(
                        string.Format(JalbeNix.QLink.Resources.Translations.ROLL_WARN_LOCKED + Environment.NewLine + users.GetUsersString(), roll),
                        InteractionWindowStatus.Info);
                    mb.ShowDialog();
                }
                return false;
            }
            return true;
        }

        private void UnregisterRoll(IRollTicket roll)
        {
            var users = new RollUserList(roll);
            if (users.Unregister(m_Name, 3000) == false)
            {
                log.Warn("Could't unregister {0} for roll {1}", m_Name, m_CurrentRoll.RollUniqueID);
            }
        }

        #region IAxisTracking Members

        internal void SetZoomWindowState(bool show)
        {
            m_Controller.SetZoomWindowState(show);
        }

        internal void ResetImageView()
        {
            m_Controller.ResetView();
        }

        internal void HideImageView()
        {
            m_Controller.HideImageView();
        }

        internal void ShowDefectViewWindow()
        {
            m_Controller.ShowImageView(isParentVisible: true);
        }

        private void ApplyFilterForDestinationDefectsData(RollPreparation lanesFilter, DefectsData target)
        {
            int numberOfLanes = lanesFilter.Roll.RepeatConfig.LaneCount;
            // The filtered data is always copied from the master m_DefectsData, so the filter
            // never builds on an earlier filtered result.
            target.AssignFrom(lanesFilter, m_DefectsData);
            if (RollManagementSettings.SingleLaneProcessing &&
                RewinderSettings.HighlightNotLoadedLanes)
            {
                // The user's disabled lanes are kept so that Save can restore them after the
                // temporary disabling below.
                m_UserDisabledLanes = target.Workflow.UserDisabledLanes;
                target.Workflow.UnselectAllLanes();

                for (int i = 0; i < numberOfLanes; i++)
                {
                    // Lane i maps to bit i. For example, lane 3 gives mask 0b1000.
                    LaneType mask = LaneType.Get(i);
                    if ((lanesFilter.LoadedLaneMask & mask) == LaneType.None)
                    {
                        target.Workflow.SelectLane(i, unselectOthers: false);
                    }
                }
                // The lanes still selected at this point are disabled. The second unselect then
                // leaves no selection behind.
                target.Workflow.DisableSelectedLanes();
                target.Workflow.UnselectAllLanes();
            }

            if (lanesFilter.LoadInverted)
            {
                if (target is TubeSystem.Objects.RewinderDefectsData rewinderData)
                {
                    // we need to invert the maximum not the current value to assure not to overflow the defects array
                    rewinderData.InvertEntries(m_DefectsData.Maximum, numberOfLanes, reverseAll: false);
                }
            }
        }

        #endregion // IAxisTracking Members
        /// <summary>
        /// Loads a roll the way the workflow editor loads one offline: this client registers as a
        /// user of the roll, opens its defect file and reads it, with the roll's waste, bookmarks
        /// and workflow, into the master data; the lanes asked for are then copied into the target,
        /// inverted when asked. A roll stored on another machine is viewed from a local copy.
        /// </summary>
        /// <param name="rollPreparation"> The roll to load. </param>
        /// <param name="target"> Receives the loaded lanes. </param>
        /// <param name="lanesFilter"> The lanes to load and whether they are inverted. </param>
        /// <param name="defectType"> The defect types found in the defect file. </param>
        /// <param name="interactive"> Whether a locked roll is reported to the operator. </param>
        /// <returns> false if the roll could not be registered. </returns>
        public bool TryLoadRoll(RollPreparation rollPreparation, DefectsData target, RollPreparation lanesFilter, out InspectionDefectType defectType, bool interactive)
        {
            defectType = InspectionDefectType.NoDefect;
            IRollTicket roll = rollPreparation.Roll;
            m_LocalCopy = !rollPreparation.StoredLocally;
            if (m_LocalCopy)
            {
                roll = m_TicketCopy.CopyStore(roll);
            }

            // A second try unregisters first, so a roll loaded again is registered anew.
            if (!TryRegisterRollUser(roll, 2, interactive))
            {
                return false;
            }

            // The first call closes the defect file of a roll loaded before (unregistering it);
            // the second opens this roll's.
            CreateDefectFile(roll);
            CreateDefectFile(roll);
            m_CurrentRoll = roll;

            m_DefectsData.Clear();
            defectType = m_DefectFile.ParseRollMap(m_DefectsData, out int defectiveRepeats);
            log.Info("A total of {0} defective repeats were identified.", defectiveRepeats);
            // The repeat counter is a count, so the last index is RepeatCounter - 1.
            if (roll.RepeatCounter - 1 > m_DefectsData.Maximum)
            {
                m_DefectsData.Maximum = roll.RepeatCounter - 1;
            }
            m_DefectsData.LoadWasteAndBookmarks(roll);
            m_DefectsData.LoadWorkflow(roll);

            m_Inverted = lanesFilter.LoadInverted;
            // The images are turned when the rewinder shows the live image the other way round
            // than the machine that made the roll.
            m_Rotated = WebViewingSettings.RotateLiveImage != roll.RepeatConfig.RotateLiveImage;
            m_ImageBuffers.CropLanes = lanesFilter.LoadedLaneMask;
            ApplyFilterForDestinationDefectsData(lanesFilter, target);
            return true;
        }

        /// <summary>
        /// Let master service save.
        /// </summary>
        public void Save(IRollTicket roll, RewinderDefectsData target)
        {
            if (target.Modified == false)
            {
                // save when modified;
                return;
            }

            // QLink only inverts the [web lanes]; hence we might need to reinvert the machine lanes
            if (target.Inverted)
            {
                // The entries are inverted back so they are stored in machine lane order. The
                // maximum is used, as on load, so that the index range matches.
                target.InvertEntries(target.Maximum, roll.RepeatConfig.LaneCount, reverseAll: false);
            }

            // During regular single lane processing we do disable lanes between 
            // lanes 2-n (not 1-1) - therefor we need to re-disable lanes after
            // "saving" the data - otherwise we might lose user data
            if (RollManagementSettings.SingleLaneProcessing &&
                RewinderSettings.HighlightNotLoadedLanes)
            {
                // This must follow the inversion and come before SaveWorkflow, so that the user's
                // own disabled lanes are the ones persisted.
                target.Workflow.RestoreDisabledLanes(m_UserDisabledLanes);
            }

            target.SaveWorkflow(roll);
        }

        /// <summary>
        /// Creates the defect file required for cutting-preview and re-formatting for web lane processing.
        /// </summary>
        /// <param name="roll"></param>
        private void CreateDefectFile(IRollTicket roll)
        {
            // If the same directory is already open, the call does nothing. A different directory
            // only closes the old file, so a second call is needed to open the new one.
            if (m_DefectFile != null)
            {
                if (m_DefectFile.FilePath == roll.AbsoluteDirectory)
                {
                    return;
                }
                CloseDefectFile();
                return;
            }

            m_DefectFile = new nqDefectFile(roll.AbsoluteDirectory, "rollmap.tdf");
            // The buffers are sized to the defect file before the processing class is created,
            // because that class receives these buffers.
            m_ImageBuffers.UpdateSize((int)m_DefectFile.MaxColumns, (int)m_DefectFile.MaxRows);
            CreateRollMapProcessingClass(roll.RepeatConfig, m_DefectsData);
        }

        /// <summary>
        /// Unload roll - free ressources to handle with a big amount of data.
        /// </summary>
        /// <param name="roll"> The roll. </param>
        internal void UnloadRoll(IRollTicket roll)
        {
            if (roll == null || roll.IsEmpty)
            {
                return;
            }
            if (roll.State == RollState.Delivered &&
                m_LocalCopy == true)
            {
                // The temporary ticket copy is finished only for delivered rolls that were opened
                // as a local copy.
                m_TicketCopy.Finish();
            }
            CloseDefectFile();
            m_CurrentRoll = TubeSystem.Objects.Orders.RollTicket.Empty;
            m_ImageBuffers.CropLanes = null;
        }
        public void ShowReferenceImage()
        {
            // when rotated 180 degree - the sign of rotation must be reverse as well!
            m_RollMapProcessingClass.ShowReferenceImage(rotated: m_Rotated ^ m_Inverted, wasteMask: 0);
        }
        public void ShowWasteOverlay()
        {
            // when rotated 180 degree - the sign of rotation must be reverse as well!
            m_RollMapProcessingClass.ShowReferenceImage(rotated: m_Rotated ^ m_Inverted, wasteMask: uint.MaxValue); // get all waste
        }

        public void ShowDefectImage(ISelectedDefect defect, uint wasteMask)
        {
            m_RollMapProcessingClass.SelectStorageIndicies(defect, wasteMask);
        }

        /// <summary>
        /// Close the roll defect file.
        /// </summary>
        public void CloseDefectFile()
        {
            // A file in write mode is left open and kept. Unregistering and resetting the
            // view still happen either way.
            if (m_DefectFile != null &&
               m_DefectFile.Mode != nqDefectFile.nqDefectFileMode.fmWrite)
            {
                m_DefectFile.Dispose();
                m_DefectFile = null;
            }
            UnregisterRoll(m_CurrentRoll);
            m_Controller.ResetView();
        }

        /// <summary>
        /// Starts the data viewing thread.
        /// </summary>
        private void CreateDataViewingThread()
        {
            // A new thread is started only if there is none or the old one has ended, so a running
            // thread is never doubled.
            if (dataViewingThread == null ||
                dataViewingThread.ThreadState == System.Threading.ThreadState.Stopped ||
                dataViewingThread.ThreadState == System.Threading.ThreadState.Aborted)
            {
                finishDataViewingThread = false;
                dataViewingThread = new System.Threading.Thread(new System.Threading.ThreadStart(delegate() { this.DataViewingThread(); }));
                dataViewingThread.Name = "QLink Data Viewing Thread";
                dataViewingThread.Priority = System.Threading.ThreadPriority.Normal;
                dataViewingThread.IsBackground = true;
                dataViewingThread.Start();
                log.Info("New data viewing thread with sequency ID {0} is created.", dataViewingThread.ManagedThreadId);
            }
        }

        private void CreateRollMapProcessingClass(IRepeatConfig config, IDefectsInfo defectInfo)
        {
            // A stopped or missing processing class is rebuilt. A live one is only repointed to
            // the new defect file.
            if (m_RollMapProcessingClass == null || 
                m_RollMapProcessingClass.ThreadState == null ||
                m_RollMapProcessingClass.ThreadState == System.Threading.ThreadState.Stopped || 
                m_RollMapProcessingClass.ThreadState == System.Threading.ThreadState.Aborted)
            {
                m_RollMapProcessingClass = new nQLinkDynamicRollMapProcessingClass(m_ImageBuffers, config, m_DefectFile, defectInfo);
            }
            else
            {
                m_RollMapProcessingClass.SetDefectFile(m_DefectFile, defectInfo, config);
            }
        }

        /// <summary>
        /// This method takes the next values from the processing queue and sends them
        /// to the foreground. The thread itself is the data viewing thread.
        /// </summary>
        [STAThreadAttribute]
        internal void DataViewingThread()
        {
            try
            {
                // Tasks left in the shared queue from earlier sessions are discarded before
                // consuming starts.
                while (SequentialTasks.ConcurrentTasksQLink.Count > 0)
                {
                    SequentialTasks.ConcurrentTasksQLink.TryTake(out SequentialTask item);

                }
                while (!finishDataViewingThread)
                {
                    try
                    {
                        // This blocks until a task arrives. Dispose queues a BreakTask so the
                        // blocked thread wakes up and sees the finish flag.
                        foreach (SequentialTask Task in SequentialTasks.ConcurrentTasksQLink.GetConsumingEnumerable())
                        {
                            if (finishDataViewingThread)
                            {
                                break;
                            }

                            if (Task is ShowDefectImageTask task &&
                                Task.TaskType == SequentialTaskType.ShowDefectImageTask)
                            {
                                var wasteInfo = new WasteInfo()
                                {
                                    RepeatConfig = task.RepeatConfig,
                                    WasteMask = task.WasteMask,
                                    DisabledLanesMask = task.DisabledLanesMask,
                                    DefectAreas = task.DefectRects,
                                    RepeatIndex = task.Repeat + 1
                                };
                                Rect? rect = null;
                                if (task.MinDefectRectangle.HasValue)
                                {
                                    var r = task.MinDefectRectangle.Value;
                                    rect = new Rect(r.X, r.Y, r.Width, r.Height);
                                }
                                // Visibility is read on this thread before the dispatch, and the
                                // captured value is what reaches the controller.
                                bool isParentVisible = m_Parent.IsVisible;
                                m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate()
                                {
                                    // is rotation gives (&rotated) true, and is image inverted (&m_Inverted)
                                    // is true - because we do image rotation and lane unrolling - then we
                                    // should rotate in the other direction.
                                    m_Controller.ShowDefectImage(m_ImageBuffers, wasteInfo, m_Rotated ^ m_Inverted, rect, isParentVisible);
                                }));
                            }
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        // This HRESULT is logged as an outstanding WritableBitmap lock. Viewing
                        // continues on the next task instead of ending the thread.
                        if (ex.ErrorCode == -2003292403)
                        {
                            log.Warn(ex, "Catched COMException '0x88982F0D' because of an outstanding lock in WritableBitmap.");
                            continue;
                        }
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "DataViewing thread died.");
                // If any other exception escapes, the loop ends and the thread stops.
                // CreateDataViewingThread can then start a new one.
                TubeSystem.nqExceptionHandler.HandleException(Dispatcher.CurrentDispatcher.Thread.Name, ex);
            }
        }
        #endregion // Private

        #region IDisposable implementation.
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_Disposed)
            {
                return;
            }

            if (disposing)
            {
                if (m_RollMapProcessingClass != null)
                {
                    m_RollMapProcessingClass.Dispose();
                }

                // The flag is set before the BreakTask is added, so the woken consumer sees it and
                // leaves its loop.
                finishDataViewingThread = true;
                var item = new BreakTask();
                SequentialTasks.ConcurrentTasksQLink.Add(item);
            }

            m_Disposed = true;
        }
        #endregion IDisposable-implementation.
    }
}
