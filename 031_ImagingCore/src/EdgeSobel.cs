using ImagingCore.Contracts;

namespace ImagingCore
{
    /// <summary>
    /// Holds no state, and the constructor does nothing.
    /// </summary>
    public class EdgeSobel : IEdgeSobel
    {
        public EdgeSobel()
        {
        }
    }
}
