/*
 * Decides once whether lane bit masks must be mirrored, then mirrors masks on request. The
 * constructor combines the ticket, the settings and the live lanes into one flag. GetMask reads
 * that flag and the ticket's lane count.
 */
namespace JalbeNix.QLink.Services
{
    using AuxiliaryFunctions;
    using JalbeNix.ServiceRegistry;
    using System;
    using System.Linq;
    using TubeContracts;
    using TubeContracts.Configuration;
    using TubeContracts.Infrastructure;
    using TubeContracts.Inspection;
    using TubeContracts.QLink;
    using TubeSystem.Objects.RollMap;
    using TW = TubeSystem.Workflow;
    using ServiceContracts = JalbeNix.ServiceRegistry.ServiceContracts;

    public class LaneInverter
    {
        private IWebLane[] m_RewinderLanes;
        private bool m_InvertMask;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ticket">Ticket.</param>
        /// <param name="rollInverted">Roll inverted [lanes order].</param>
        /// <param name="manuallyRotated">Manually rotated - due to (RewinderConfiguration.AutoRotationDeterminationMethod == Disabled || (RollManagementSettings.SingleLaneProcessing && RewinderSettings.HighlightNotLoadedLanes))</param>
        /// <param name="singleLane">Single lane (lane filter)</param>
        public LaneInverter(IRollTicket ticket,bool rollInverted, bool manuallyRotated, bool singleLane)
        {
            // With a single lane the constructor stops here. The flag stays false and the lane
            // array stays unset, so GetMask returns every mask as given.
            if (singleLane) // no inverting
            {
                return;
            }

            this.m_RewinderLanes = ticket.RepeatConfig.WebLanes;

            // The flag starts as whether the front-measuring setting differs from the ticket's.
            // Each later flip acts as an XOR, so the flag ends true only when an odd number of
            // conditions hold. For example, a differing front setting and a differing lane
            // orientation cancel out, and an inverted roll on top makes the flag true again.
            this.m_InvertMask = DistortionOffsetSettings.MeasureFromFront != ticket.RepeatConfig.MeasuredFromFront;

            {
                var liveLanes = SnapshotLaneService.SnapshotWebLanes;
                var firstLiveLane = liveLanes.GetIndexLane(0);
                var firstTicketLane = this.m_RewinderLanes.GetIndexLane(0);

                if (firstLiveLane.EquallyOriented != firstTicketLane.EquallyOriented)
                {
                    // this == XOR
                    this.m_InvertMask = !this.m_InvertMask;
                }
            }

            if (rollInverted)
            {
                // if the ticket had once been inverted - reverse lane mask due to user renumbering
                this.m_InvertMask = !this.m_InvertMask;
            }

            if ((JalbeNix.RollMap.LaneArrangement)RollMapSettings.LaneArrangement == JalbeNix.RollMap.LaneArrangement.DownUp)
            {
                // The mirroring from RollMap must be accounted for as well.
                this.m_InvertMask = !this.m_InvertMask;
            }

            var liveDisplayMethod = WebViewingSettings.RotateLiveImage;
            var ticketDisplayMethod = ticket.RepeatConfig.RotateLiveImage;
        }

        public LaneType GetMask(LaneType mask)
        {
            if (this.m_InvertMask)
            {
                // An all-set or empty mask reads the same when mirrored, so it is returned
                // unchanged.
                if ((ulong)mask == ulong.MaxValue || mask == LaneType.None)
                {
                    return mask;
                }

                LaneType invMask = mask;
                // Bit i moves to bit (lane count - 1 - i). With four lanes, mask 0b0011 (lanes 0
                // and 1) becomes 0b1100. Bits at or above the lane count are never visited, so
                // they keep their value from mask.
                for (int machineLane = this.m_RewinderLanes.Length - 1, webLane = 0; machineLane >= 0; machineLane--, webLane++)
                {
                    if (mask.IsSet(machineLane))
                    {
                        invMask.Set(webLane);
                    }
                    else
                    {
                        invMask.Clear(webLane);
                    }
                }
                return invMask;
            }
            return mask;
        }

        /// <summary>
        /// These settings and services are looked up in the registry on every access. The as cast
        /// yields null when the entry has another type.
        /// </summary>
        private static IDistortionOffsetSettings DistortionOffsetSettings
        {
            get { return ServiceExtensions.Settings[SettingsType.DistortionOffset] as IDistortionOffsetSettings; }
        }
        private static ServiceContracts.ISnapshotLaneService SnapshotLaneService => ServiceExtensions.Services[ServiceType.SnapshotLane] as ServiceContracts.ISnapshotLaneService;
        private static IWebViewingSettings WebViewingSettings
        {
            get { return ServiceExtensions.Settings[SettingsType.WebViewing] as IWebViewingSettings; }
        }
        private IRollMapSettings RollMapSettings
        {
            get { return ServiceExtensions.Settings[SettingsType.RollMap] as IRollMapSettings; }
        }
    }
}
