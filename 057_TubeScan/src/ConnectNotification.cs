using System;
using System.Linq;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts.Inspection;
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

            var position = order?.CurrentPosition;
            Article = WithRepeat(new ConnectArticleBase
            {
                ArticleID = position?.ArticleID,
                ArticleDescription = position?.ArticleDescription,
                TemplateName = position?.TemplateName,
            }, rollTicket.RepeatConfig);

            Roll = ToConnectRoll(rollTicket);
        }

        /// <summary>
        /// The article's web, lanes and repeat from a roll's repeat configuration; without a roll
        /// (no repeat configuration) they stay 0.
        /// </summary>
        internal static ConnectArticleBase WithRepeat(ConnectArticleBase article, IRepeatConfig repeatConfig)
        {
            if (repeatConfig != null)
            {
                article.WebWidth = repeatConfig.WebWidthMM;
                article.LaneOffset = repeatConfig.RepeatLeftMM;
                article.Lanes = repeatConfig.WebLanes.Select(l => l.WidthMM).ToArray();
                article.RepeatHeight = repeatConfig.RepeatHeightMM;
                article.RepeatWidth = repeatConfig.RepeatWidthMM;
                article.ImagesPerLane = repeatConfig.ImagesPerLane;
            }
            return article;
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
