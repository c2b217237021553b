/*
 * Online data sources, where DefectQueue takes the value 2, following Target.
 */
namespace TubeContracts.Infrastructure
{
    public enum OnlineSource
    {
        Camera = 0,
        Target = 1,
        DefectQueue,
    }
}
