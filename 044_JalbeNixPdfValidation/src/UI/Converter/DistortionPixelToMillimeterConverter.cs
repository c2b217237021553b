using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace JalbeNix.PdfValidation.UI.Converter
{
    /// <summary>
    /// Converts a size in pixels to millimetres with the resolution of the distortion service.
    /// </summary>
    public class DistortionPixelToMillimeterConverter
    {
        public static readonly DistortionPixelToMillimeterConverter Instance = new DistortionPixelToMillimeterConverter();

        public double Convert(int pixel)
        {
            var distortion = ServiceExtensions.Services[ServiceType.Distortion] as IDistortionService;
            return pixel * distortion.ResolutionInMillimeterPerPixel;
        }
    }
}
