/*
 * Separate X and Y erosion and dilation radii for live and reference images, eight settable
 * integers, so each direction and each image source can be tuned independently.
 */
namespace TubeContracts.Configuration.Inspection
{
    public interface IErosionDilationSettings
    {
        int LiveImageDilationRadiusX { get; set; }
        int LiveImageDilationRadiusY { get; set; }
        int LiveImageErosionRadiusX { get; set; }
        int LiveImageErosionRadiusY { get; set; }
        int ReferenceImageDilationRadiusX { get; set; }
        int ReferenceImageDilationRadiusY { get; set; }
        int ReferenceImageErosionRadiusX { get; set; }
        int ReferenceImageErosionRadiusY { get; set; }
    }
}
