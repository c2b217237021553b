/*
 * Base contract shared by measurement and reticle shapes, giving Id and ParentId.
 */
namespace TubeContracts.Inspection.Features.Measurement
{
    public interface IShapeData
    {
        int Id { get; set; }
        int ParentId { get; set; }
    }
}
