/*
 * Picks the settings window for a variable-data zone's evaluation logic and wraps the zone in the
 * matching view model. Database logic first gets a default connection if it has none, and logics
 * without a settings window yield null.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.VDPDatabase;
using System.Windows;
using TubeContracts;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.InspectionFeatureLogic.UI
{
    public static class EvaluationLogicSettingsWindowFactory
    {
        private static VDPDatabaseService DatabaseManager => Services[ServiceType.VDPDatabase] as VDPDatabaseService;

        public static Window Create(TubeContracts.Inspection.Features.IVariableDataZoneData model)
        {
            switch (model.EvaluationLogic)
            {
                case VariableDataEvaluationLogic.Database:
                    // A missing connection is created with the alias "Alias" so the window starts
                    // with a connection to edit; an existing one is kept.
                    if(model.DatabaseConnection == null) { 
	                    model.DatabaseConnection = new JalbeNix.VDPDatabase.DatabaseConnection 
                        {
                            DatabaseAlias = "Alias"
           	            };
                    }
                    return new DatabaseEvaluationSettingsWindow(new DatabaseModel(model));

                // Increment and Decrement share one window and model, as do the two string
                // variants below.
                case VariableDataEvaluationLogic.Increment:
                case VariableDataEvaluationLogic.Decrement:
                    return new EvaluationLogicSettingsWindow(new IncrementDecrementModel(model));

                case VariableDataEvaluationLogic.IncrementString:
                case VariableDataEvaluationLogic.DecrementString:
                    return new StringLogicSettingsWindow(new IncrementDecrementStringModel(model));

                default:
                    // Callers must handle null for every other evaluation logic.
                    return null;
            }
        }
    }
}
