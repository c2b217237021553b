/*
 * Exposes two read-only integers for the area of interest: a start offset and an expansion size.
 */
namespace JalbeNix.Vision.Contracts
{
    public interface IAoiSettings
    {
        int StartOffset { get; }
        int ExpansionSize { get; }
    }
}
