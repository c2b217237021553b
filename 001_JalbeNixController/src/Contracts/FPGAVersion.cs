/*
 * Names the controller variants: V2, V3, or a simulation.
 */
namespace JalbeNix.Controller.Contracts
{
    public enum FPGAVersion
    {
        V2,
        V3,
        Simulation
    }
}
