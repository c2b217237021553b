/*
 * Declares an empty class implementing IInterfaceExample, with only a parameterless constructor.
 */
namespace ImagingCore
{
    public class ExampleAlgorithmWrapper : ImagingCore.Contracts.IInterfaceExample
    {
        public ExampleAlgorithmWrapper()
        {
        }
    }
}
