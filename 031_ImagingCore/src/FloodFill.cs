using ImagingCore.Contracts;

namespace ImagingCore
{
    /// <summary>
    /// Keeps no fields, and the constructor has nothing to set up.
    /// </summary>
    public class FloodFill : IFloodFill
    {
        public FloodFill()
        {
        }
    }
}
