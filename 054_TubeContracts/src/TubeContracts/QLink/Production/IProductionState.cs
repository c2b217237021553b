/*
 * Defines a production state chained to further IProductionState values and keyed by
 * ProductionStateID.
 */
using TubeContracts.Enums.QLink;
using TubeContracts.Pattern;

namespace TubeContracts.QLink.Production
{
    public interface IProductionState : IState<IProductionState>
    {
        ProductionStateID Id { get; }
    }
}
