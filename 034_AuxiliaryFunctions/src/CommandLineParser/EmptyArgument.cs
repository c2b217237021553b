/*
 * IArgument returned by the Arguments indexer for names that were never registered; it is never
 * set and has no values.
 */
namespace AuxiliaryFunctions.CommandLineParser
{
    class EmptyArgument : IArgument
    {
        public EmptyArgument(string name)
        {
            Name = name;
        }

        public bool IsSet => false;

        public string Name { get; private set; }

        public string[] Values => new string[] { };
    }
}
