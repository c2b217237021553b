/*
 * Builds the FPGA communication stack for a requested version. Every branch wraps a
 * version-specific adapter, or the simulator, in a CachedFPGAAdapter, and unlisted versions fall
 * back to the V2 stack.
 */
using JalbeNix.Controller.Contracts;
using JalbeNix.Controller.impl;
using JalbeNix.Controller.Simulation;
using JalbeNix.Controller.V2;
using JalbeNix.Controller.V3;

namespace JalbeNix.Controller
{
    public static class ControllerFactory
    {
        public static ICachedFPGACommunication CreateInstance(II2CWriter writer, FPGAVersion version)
        {
            switch (version)
            {
            case FPGAVersion.V2:
                return new CachedFPGAAdapter(new V2FPGAAdapter(new V2FpgaCommunication(writer)));
            case FPGAVersion.V3:
                return new CachedFPGAAdapter(new V3FPGAAdapter(new V3FpgaCommunication(writer)));
            case FPGAVersion.Simulation:
                return new CachedFPGAAdapter(new SimulatedFpga());
            // Unrecognised enum values get the same V2 stack as FPGAVersion.V2 rather than an
            // exception.
            default:
                return new CachedFPGAAdapter(new V2FPGAAdapter(new V2FpgaCommunication(writer)));
            }
        }

        public static ITraversingCameraCommunication CreateTraversing(II2CWriter writer, FPGAVersion version)
        {
            // The version argument is not consulted, so every call builds the same EagleView
            // implementation on the given writer.
            return new EagleView.TraversingCameraCommunication(writer);
        }
    }
}
