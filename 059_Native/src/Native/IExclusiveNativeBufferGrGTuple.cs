/*
 * Describes a gray and a green buffer pair that also carry settable counts of the rows and columns
 * in use.
 */
using TubeContracts.Inspection.Buffers;

namespace Native
{
    public interface IExclusiveNativeBufferTuple
    {
        int RowsInUse { get; set; }
        int ColumnsInUse { get; set; }
    }

    public interface IExclusiveNativeBufferGrGTuple : IExclusiveNativeBufferTuple
    {
        ExclusiveNativeBuffer Gray { get; }
        ExclusiveNativeBuffer Green { get; }
    }
}
