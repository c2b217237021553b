namespace JalbeNix.Vision.Arguments
{
    /// <summary>
    /// Allows for overriding the initialization in the base camera class.  In the base class
    /// a value is always provided for the PbufferMaker.
    /// </summary>
    public class InitializeImageMemoryArguments
    {
    }
}
