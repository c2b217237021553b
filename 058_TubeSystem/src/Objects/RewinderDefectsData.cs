using NLog;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using TubeSystem.Workflow;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeSystem.Objects.RollMap;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

using ValueTupleOfDoubles = System.ValueTuple<double, double>;


namespace TubeSystem.Objects
{
    public class RewinderDefectsData : DefectsData, IDisposable
    {
        public bool Inverted { get; private set; }

        // is set to true if changes are being done
        bool m_UnsavedChanges;
        public bool Modified { get { return m_UnsavedChanges; } }

        // indicates that the state is disposed
        bool m_Disposed;

        IWasteRemovalDetection m_WasteRemovalService =
            Services[ServiceType.WasteRemovalDetection] as IWasteRemovalDetection; //The Actuator objects

        IQLinkSignalService m_QLinkSignalService = Services[ServiceType.QLinkSignals] as IQLinkSignalService; //Service to determine if a signal was live during workflow

        WasteRewinderCutting m_WasteRewinderHandling;//handles rewinding when waste is detected

        /// <summary>
        /// Invoked when end of roll is reached
        /// </summary>
        public event Action EndOfRollReached = () => { };
        /// <summary>
        /// Invoked when defects were detected (exactly one for each call)
        /// </summary>
        public event Action<int> DefectReached = (int a) => { };
        /// <summary>
        /// Invoked when a jump back to dialog has occured. 
        /// </summary>
        public event Action<ValueTupleOfDoubles> Jumped = (ValueTupleOfDoubles a) => { };

        ValueTupleOfDoubles m_Jump = new ValueTupleOfDoubles(double.MinValue, double.MinValue); //Contains a start and stop of jump back to dialog
        /// <summary>
        /// The flag starts as true, so end of roll cannot fire until SetCurrentPosition has placed
        /// the position below Maximum.
        /// </summary>
        bool m_EndOfRollAlreadyFired = true;

        /// <summary>
        /// Constructs rewinder defects data
        /// </summary>
        public RewinderDefectsData(DefectPresentersRegistrar defectPresentersRegistrar) 
            : base(defectPresentersRegistrar)
        {
            m_WasteRewinderHandling = new WasteRewinderCutting(Workflow);            

            if(null != m_WasteRemovalService)
            {
                m_WasteRemovalService.OnWasteStart += WasteRemovalService_OnWasteStart;
                m_WasteRemovalService.OnWasteStop += WasteRemovalService_OnWasteStop;
            }
        }

        /// <summary>
        /// clears and overrides defects data
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Inverted = false;
            m_UnsavedChanges = false;
        }

        /// <summary>
        /// Toggles defects
        /// </summary>
        /// <param name="selectedDefect">selected Defect to toggle</param>
        /// <param name="activeLanes">number of active lanes</param>
        /// <param name="toggleTo">could be switched to true or false</param>
        /// <returns></returns>
        public override bool ToggleDefect(SelectedDefect selectedDefect, int activeLanes, bool? toggleTo = null)
        {
            var retValue = base.ToggleDefect(selectedDefect, activeLanes, toggleTo);
            m_UnsavedChanges = true;
            return retValue;
        }

        /// <summary>
        /// returns all defect section markers
        /// </summary>
        public IEnumerable<LaneError> GetAllFeatureDefectsFromLane(int lane)
        {
            return m_FeatureDefects.GetAllDefectsOnLane(lane);
        }

        /// <summary>
        /// Returns all lane errors on a given lane
        /// Including or not including defect section markers
        /// </summary>	
        public IEnumerable<LaneError> GetAllErrorsFromLane(int lane, bool includingFeatures = true)
        {
            var rv = new ListLaneError();
            if (m_Defects.IsInverted) // Align defect position with inverted feature markers position.
            {
                // For inverted defects, the empty result list is marked as inverted before the
                // entries are added, so it matches the feature markers' orientation.
                rv.InvertEntries(0, 0);
            }
            rv.AddRange(m_Defects.GetAllDefectsFromLane(lane));
            if (includingFeatures) rv.AddRange(GetAllFeatureDefectsFromLane(lane));
            return rv;
        }

        /// <summary>
        /// Increments the position of the current roll
        /// Also invokes events depending on reached positions
        /// </summary>
        public void LivePositionIncrement() // increment the position (after a defects has been passed)
        {
            CheckLiveUpdateTaskRunning(TubeContracts.Rollmap.NotifyAction.Invalidate);

            // Item1 and Item2 start at double.MinValue, so no jump happens until OnWasteStop sets
            // a range.
            if (Position < m_Jump.Item2 && Position >= m_Jump.Item1) //check if current position is within a jump defined range, else proceed normally 
            {
                // The position is set one below the jump stop, and the jump is reset after the
                // event so that it applies only once.
                Position = m_Jump.Item2 - 1;
                Jumped(m_Jump);
                m_Jump = new ValueTupleOfDoubles(double.MinValue, double.MinValue);
            }
            else if (Position < Maximum)
            {
                // Every call advances at most one meter, and only while the position is below
                // Maximum.
                Position++;
                //invoke the event if signal is live
                if(m_QLinkSignalService.HasSignal(Position))
                    DefectReached((int)Position);
            }
            else if (Maximum > 0 && Position == Maximum && !m_EndOfRollAlreadyFired)
            {
                EndOfRollReached();
                m_EndOfRollAlreadyFired = true;
            }

            m_WasteRewinderHandling.Rewind(Position);

            CheckForceNewUpdate();
        }

        /// <summary>
        /// Sets the current position
        /// </summary>
        /// <param name="invalidateVisual"></param>
        /// <param name="newPos"></param>
        public void SetCurrentPosition(bool invalidateVisual, double newPos)
        {
            Position = newPos;

            // Moving back below Maximum allows end of roll to fire again, while placing the
            // position at or past Maximum prevents it from firing.
            m_EndOfRollAlreadyFired = Position >= Maximum;
            if (invalidateVisual)
                NotifyAllPresentersToUpdate(TubeContracts.Rollmap.NotifyAction.Invalidate); ;
        }


        /// <summary>
        /// Invert all entries
        /// </summary>
        public void InvertEntries(double maximum, int lanes, bool reverseAll)
        {
            //inspection defects
            InvertInspectionDefects(maximum, lanes);

            //feature defects
            InvertFeatureDefects(maximum, lanes);

            //locked and disabled lanes
            InvertDisabledLanes(maximum, lanes);

            //lane waste
            InvertLaneWaste(maximum, lanes);

            //web waste
            m_WebWaste.InvertEntries(maximum, lanes);

            //bookmarks
            Bookmarks.InspectionOffOnCollection.InvertEntries(maximum, lanes);

            //custom bookmarks
            CustomBookmarks.InvertEntries(maximum);

            //workflow/tasks
            Workflow.InvertEntries(maximum, lanes, reverseAll);

            Inverted = true;

            log.Info("Defects data entries inverted.");
        }

        void InvertLaneWaste(double maximum, int lanes)
        {
            // A single lane has nothing to swap and only has its entries inverted.
            if (lanes == 1)
            {
                m_LaneWaste[0].InvertEntries(maximum, lanes);
                return;
            }

            // Each mirrored pair is swapped and then both are inverted, so every list is inverted
            // exactly once.
            for (int lane = 0; lane < lanes / 2; lane++)
            {
                int invertedLane = lanes - lane - 1;
                var temp = m_LaneWaste[invertedLane];
                m_LaneWaste[invertedLane] = m_LaneWaste[lane];
                m_LaneWaste[lane] = temp;

                m_LaneWaste[invertedLane].InvertEntries(maximum, lanes);
                m_LaneWaste[lane].InvertEntries(maximum, lanes);
            }

            // When the number of lanes is odd, the middle lane stays in place but still needs its
            // entries inverted.
            if (lanes % 2 > 0)
            {
                m_LaneWaste[lanes / 2].InvertEntries(maximum, lanes);
            }
        }

        void InvertDisabledLanes(double maximum, int lanes)
        {
            if(lanes == 1)
            {
                m_LaneOffOn[0].InvertEntries(maximum, lanes);
                return;
            }

            // This uses the same mirroring and swapping as for lane waste, so each lane's off/on
            // list is inverted exactly once.
            for (int lane = 0; lane < lanes / 2; lane++)
            {
                int invertedLane = lanes - lane - 1;
                var temp = m_LaneOffOn[invertedLane];
                m_LaneOffOn[invertedLane] = m_LaneOffOn[lane];
                m_LaneOffOn[lane] = temp;

                m_LaneOffOn[invertedLane].InvertEntries(maximum, lanes);
                m_LaneOffOn[lane].InvertEntries(maximum, lanes);
            }

            if (lanes % 2 > 0)
            {
                m_LaneOffOn[lanes / 2].InvertEntries(maximum, lanes);
            }
        }

        void InvertFeatureDefects(double maximum, int lanes)
        {
            foreach (var trackEvent in _trackEvents)
            {
                // Track events are inverted as a single lane regardless of the lane count.
                trackEvent.InvertEntries(maximum, 1);
            }
            m_FeatureDefects.Invert(maximum, lanes);
        }

        void InvertInspectionDefects(double maximum, int lanes)
        {
            m_Defects.Invert(maximum, lanes);
        }

        /// <summary>
        /// Called on waste detection start
        /// Sets latest defects rewinding
        /// </summary>
        private void WasteRemovalService_OnWasteStart(long signalLines)
        {
            // The cast gives null if the setting is missing or of another type, and the next line
            // would then throw.
            TubeContracts.Configuration.IQLinkRewinderSettings settings = Settings[SettingsType.QLinkRewinder] as IQLinkRewinderSettings;
            m_WasteRewinderHandling.Start(settings.WorkflowToWasteOffset_Repeats, Position);
        }

        /// <summary>
        /// Called on waste detection stop
        /// Sets jump values
        /// </summary>
        private void WasteRemovalService_OnWasteStop(long signalLines)
        {
            // The jump range returned here is applied by the next LivePositionIncrement.
            m_Jump = m_WasteRewinderHandling.Stop(Position);
            m_UnsavedChanges = true;
        }

        #region Dispose pattern/deconstructor

        /// <summary>
        /// Disposes the rewinder data: Unsubscribes all used events
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // tell the garbage collector not to invoke the finalizer because dispose
            // already closed all references
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the rewinder data: Unsubscribes all used events
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing, so the handlers are unsubscribed only once.
            if (m_Disposed)
                return;

            // The handlers are removed only on an explicit Dispose; the finalizer path does not
            // touch other managed objects.
            if (disposing)
            {
                if (null != m_WasteRemovalService)
                {
                    m_WasteRemovalService.OnWasteStart -= WasteRemovalService_OnWasteStart;
                    m_WasteRemovalService.OnWasteStop -= WasteRemovalService_OnWasteStop;
                }
            }

            m_Disposed = true;
        }

        ~RewinderDefectsData()
        {
            // Is called by the garbage collector when not disposed via Dispose().
            Dispose(false);
        }
        #endregion

        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
