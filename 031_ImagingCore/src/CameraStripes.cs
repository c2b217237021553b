using ImagingCoreUnmanaged;

namespace ImagingCore
{
    /// <summary>
    /// Holds no state, and construction does no work.
    /// </summary>
    public class CameraStripes
    {
        public CameraStripes()
        {
        }
    }
}
