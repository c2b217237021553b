/*
 * Production states with explicit values 0 to 3; Undefined is the default.
 */
namespace TubeContracts.Enums.QLink
{
    public enum ProductionStateID
    {
        Undefined = 0,
        MakeReady = 1,
        InProduction = 2,
        NoWorkflow = 3,
    }
}
