/*
 * Describes a reticle shape by an integer System.Drawing.Point location and a processing-area
 * size.
 */
using System.Drawing;

namespace TubeContracts.Inspection.Features.Measurement
{
    public interface IReticleData : IShapeData
    {

        Point Location { get; set; }
        int ProcessingAreaWidth { get; set; }
        int ProcessingAreaHeight { get; set; }
    }
}
