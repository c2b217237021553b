using ImagingCore.Contracts;

namespace ImagingCore
{
    /// <summary>
    /// Has no fields, and the constructor does no setup.
    /// </summary>
    public class BlurGaussian : IBlurGaussian
    {
        public BlurGaussian()
        {
        }
    }
}
