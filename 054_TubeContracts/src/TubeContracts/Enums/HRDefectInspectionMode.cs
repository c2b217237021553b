/*
 * Five inspection modes; implicit values run from PrimaryStructured at 0 to SecondaryUnstructured
 * at 4.
 */
namespace TubeContracts.Enums
{
    public enum HRDefectInspectionMode
    {
        PrimaryStructured,
        SecondaryStructured,
        Matrix,
        PrimaryUnstructured,
        SecondaryUnstructured
    }
}
