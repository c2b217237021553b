/*
 * Bundles the roll ticket sources, production job info and loaded roll handed to roll management,
 * and exposes the input-expression settings of an optional QLink configuration. When no
 * configuration is given, the expression is empty, the group names are a single empty string and
 * the input mode is Parallel.
 */
using TubeContracts;
using TubeContracts.QLink;
using TubeContracts.Configuration;

using JalbeNix.QLink.UI;
using JalbeNix.QLink.RollManagement;

namespace JalbeNix.QLink
{
    public class RollManagementConfiguration
    {
        private IQLinkSettings m_QLinkConfig;
        public IRollTicketSources RollTicketSources { get; }
        public ProductionInfo JobInfo { get; }

        public IRollTicket LoadedRoll { get; }

        public string InputExpression => (m_QLinkConfig is not null) ? m_QLinkConfig.InputExpression : string.Empty;

        /// <summary>
        /// The fallback is an array holding one empty string, not an empty array, so callers always
        /// see at least one entry.
        /// </summary>
        public string[] NamedGroups => m_QLinkConfig is not null ? m_QLinkConfig.NamedCaptureGroups : [string.Empty];

        public QLinkExpressionInputMode RollInfoInputMode => (m_QLinkConfig is not null) ? m_QLinkConfig.RollInfoInputMode : QLinkExpressionInputMode.Parallel;



        public RollManagementConfiguration(IRollTicketSources rollTicketQueues,
                                           ProductionInfo jobInfo,
                                           IRollTicket loadedRoll,
                                           IQLinkSettings qlinkConfig = null)
        {
            RollTicketSources = rollTicketQueues;
            JobInfo = jobInfo;
            LoadedRoll = loadedRoll;

            m_QLinkConfig = qlinkConfig;
        }
    }

}
