using System;
using System.Linq;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts.QLink;
using TubeSystem.Workflow.NetCounters;

namespace TubeScan
{
    /// <summary>
    /// What the subscribers of the QLink connection (job management, MES extensions) are told
    /// about the roll in production: the order and position it belongs to, the article it is made
    /// of (from the roll's repeat configuration) and the roll's counters and state.
    /// </summary>
    public class ConnectNotification : ConnectNotificationBase
    {
        public ConnectNotification(ConnectNotificationType notificationType, IRollTicket rollTicket, IOrder order)
        {
            NotificationType = notificationType;
            OrderID = order?.OrderID;
            OrderDescription = order?.OrderDescription;
            Pos = rollTicket.OrderPosition;

            var repeatConfig = rollTicket.RepeatConfig;
            var position = order?.CurrentPosition;
            Article = new ConnectArticleBase
            {
                ArticleID = position?.ArticleID,
                ArticleDescription = position?.ArticleDescription,
                TemplateName = position?.TemplateName,
                WebWidth = repeatConfig.WebWidthMM,
                LaneOffset = repeatConfig.RepeatLeftMM,
                Lanes = repeatConfig.WebLanes.Select(l => l.WidthMM).ToArray(),
                RepeatHeight = repeatConfig.RepeatHeightMM,
                RepeatWidth = repeatConfig.RepeatWidthMM,
                ImagesPerLane = repeatConfig.ImagesPerLane,
            };

            Roll = ToConnectRoll(rollTicket);
        }

        /// <summary>
        /// The roll's counters and state as the QLink connection reports them.
        /// </summary>
        internal static ConnectRollBase ToConnectRoll(IRollTicket rollTicket)
        {
            long total = rollTicket.RepeatCounter;
            long bad = rollTicket.DefectCounter;
            long notInspected = rollTicket.InspectionOffCounter;
            long good = total - bad - notInspected;
            Enum.TryParse(rollTicket.State.ToString(), out ConnectRollState state);
            return new ConnectRollBase
            {
                RollID = rollTicket.RollID,
                RollDescription = rollTicket.RollDescription,
                InspectionMachineName = rollTicket.InspectionMachineName,
                TotalRepeatCount = total,
                GoodRepeatCount = good,
                BadRepeatCount = bad,
                NotInspectedRepeatCount = notInspected,
                TotalLabelCount = (long)rollTicket.ToLabels(total),
                GoodLabelCount = (long)rollTicket.ToLabels(good),
                BadLabelCount = (long)rollTicket.ToLabels(bad),
                NotInspectedLabelCount = (long)rollTicket.ToLabels(notInspected),
                State = state,
            };
        }
    }
}
