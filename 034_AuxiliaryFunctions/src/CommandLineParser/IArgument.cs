/*
 * Read-only view of a parsed command-line argument: whether it is set, its name and its values.
 */
namespace AuxiliaryFunctions.CommandLineParser
{
    public interface IArgument
    {
        bool IsSet { get; }
        string Name { get; }
        string[] Values { get; }
    }
}
