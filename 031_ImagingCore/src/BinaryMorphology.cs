using ImagingCore.Contracts;

namespace ImagingCore
{
    /// <summary>
    /// Carries no state of its own, and construction does nothing.
    /// </summary>
    public class BinaryMorphology : IBinaryMorphology
    {
        public BinaryMorphology()
        {
        }
    }
}
