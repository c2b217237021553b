namespace ImagingCore.Contracts
{
    /// <summary>
    /// Marker contract of ExampleAlgorithmWrapper; it declares no members.
    /// </summary>
    public interface IInterfaceExample
    {
    }
}
