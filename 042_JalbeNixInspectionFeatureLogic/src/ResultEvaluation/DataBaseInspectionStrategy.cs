using JalbeNix.VDPDatabase;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.VariableData;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.InspectionFeatureLogic.ResultEvaluation
{
    /// <summary>
    /// Each code is added to the VDP database of the zone's connection, which records it and
    /// reports unknown, empty, reused or differing codes in the result's DatabaseResult.
    /// Without that database (or a result the database can take) the evaluation fails.
    /// </summary>
    public class DataBaseInspectionStrategy : ResultEvaluationStrategyBase
    {
        protected override DetectionLogicError Check(IVariableDataZoneData zoneConfig, IViewableVariableDataInspectionResult result)
        {
            var alias = zoneConfig.DatabaseConnection?.DatabaseAlias;
            var database = alias == null ? null : (Services[ServiceType.VDPDatabase] as VDPDatabaseService)?.GetDatabase(alias);
            if (database == null || !(result is IVDPResult vdpResult))
                return DetectionLogicError.EvaluationFailed;

            database.AddResult(vdpResult, null);
            return DetectionLogicError.Success;
        }
    }
}
