/*
 * Finds the first position of an order whose article ID matches the given one, lowercasing both
 * with the invariant culture, and returns null when none matches.
 */
using System.Linq;

using TubeSystem.Workflow;
using TubeSystem.Workflow.NetCounters;

using TubeContracts.QLink;
using TubeContracts.IO;

using JalbeNix.ServiceRegistry;

namespace JalbeNix.QLink
{
    public static class IOrderExtensions
    {
        public static IOrderPosition FindOrderPosition(this IOrder me, string articleID)
        {
            return me.OrderPositions.FirstOrDefault(p => p.ArticleID.ToLowerInvariant().Equals(articleID.ToLowerInvariant()));
        }
    }
}
