using System;
using System.Linq;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace TubeScan.Services
{
    /// <summary>
    /// Measures the lanes for a machine that sets its knives from them (e.g. the GarroVan
    /// extension): a start request asks for a new reference image, whose lane detection gives the
    /// lanes; the operator then confirms them (or not). The lanes are the knife positions in mm:
    /// the left web edge, the borders between the lanes and the right web edge (the outer two are
    /// the trim knives).
    /// </summary>
    public class MeasuredLanesService : IMeasuredLanesService
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private ILaneService m_LaneService;
        private IReferenceImageService m_ReferenceImageService;
        private IStatusMessageService m_StatusMessageService;
        private bool m_UseTrimKnives = true;

        public MeasuredLanesService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.MeasureLane;

        public bool Initialized => m_LaneService != null && m_ReferenceImageService != null && m_StatusMessageService != null;

        public LaneServiceState State { get; private set; } = LaneServiceState.WaitingForStart;

        /// <summary>
        /// 0, or 1 when no lanes were detected in the new reference.
        /// </summary>
        public int Fault { get; private set; }

        public event Action ReferenceImageRequested = delegate { };

        public void Initialize()
        {
            if (Initialized)
            {
                return;
            }

            m_LaneService = ServiceExtensions.Services[ServiceType.Lane] as ILaneService;
            m_ReferenceImageService = ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService;
            m_StatusMessageService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
            if (Initialized)
            {
                m_ReferenceImageService.ReferenceImageChanged += OnReferenceImageChanged;
            }
        }

        public double[] GetLanes()
        {
            var lanes = m_LaneService.GetWebLanes();
            if (lanes.Length == 0)
            {
                return new double[0];
            }

            return new[] { lanes[0].LeftMM }.Concat(lanes.Select(l => l.RightMM)).ToArray();
        }

        /// <summary>
        /// A start asks for a new reference to measure on; a stop ends the measuring.
        /// </summary>
        public void TriggerStartRequest(bool start)
        {
            log.Info("Lane measuring {0} (state {1}).", start ? "started" : "stopped", State);
            Fault = 0;
            if (start)
            {
                State = LaneServiceState.WaitingForReference;
                ReferenceImageRequested();
            }
            else
            {
                State = LaneServiceState.WaitingForStart;
            }
        }

        public void SetTrimKnifes(bool useTrimKnives)
        {
            m_UseTrimKnives = useTrimKnives;
        }

        private void OnReferenceImageChanged(bool referenceImagePresent, ulong repeatNumber)
        {
            if (State != LaneServiceState.WaitingForReference || !referenceImagePresent)
            {
                return;
            }

            var lanes = GetLanes();
            if (lanes.Length < 2)
            {
                Fault = 1;
                return;
            }

            State = LaneServiceState.WaitingForConfirmation;
            var knives = m_UseTrimKnives ? lanes : lanes.Skip(1).Take(lanes.Length - 2).ToArray();
            m_StatusMessageService.PopupMessage(
                string.Format("Lanes measured. Set the knives to {0} mm?", string.Join(" / ", knives.Select(k => k.ToString("0.0")))),
                () => State = LaneServiceState.Confirmed,
                () => State = LaneServiceState.Canceled,
                null,
                MessageButtons.OkCancel);
        }
    }
}
