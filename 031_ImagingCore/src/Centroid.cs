using ImagingCore.Contracts;

namespace ImagingCore
{
    /// <summary>
    /// Carries no state of its own, and the constructor is empty.
    /// </summary>
    public class Centroid : ICentroid
    {
        public Centroid()
        {
        }
    }
}
