
/*
 * Ties a zone and repeat to its icon-based result and its partner's result, with a
 * CompareTo(object) for ordering entries.
 */
namespace TubeContracts.Inspection.Features.Measurement
{
    public interface IMetaData
    {
        IIconBasedMeasurementResult PartnerResult { get; set; }
        int Repeat { get; set; }
        IIconBasedMeasurementResult Result { get; set; }
        int ZoneID { get; set; }
        int CompareTo(object obj);
    }
}
