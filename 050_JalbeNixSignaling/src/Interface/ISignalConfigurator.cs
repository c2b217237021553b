/*
 * Exposes one call that rebuilds the configured signal outputs.
 */
using JalbeNix.Signaling.Processing;

namespace JalbeNix.Signaling.Interface
{
    public interface ISignalConfigurator{
        void ReconfigureOutputs();
    }
}
