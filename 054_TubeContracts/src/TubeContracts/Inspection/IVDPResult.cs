/*
 * Variable-data result for one zone and repeat: ID, type, defect state and description, data and
 * grading, roll ticket, defect matrix and database add result.
 */
using TubeContracts.QLink;

namespace TubeContracts.Inspection
{
    public interface IVDPResult
    {
        int ID { get; }
        string TypeName { get; }
        ZoneTypes ZoneType { get; }
        bool IsEmpty { get; }
        int Repeat { get; }
        IRollTicketInfo RollTicket { get; }
        bool IsDefect { get; }
        string GradingResult { get; }
        string Data { get; }
        string DefectDescription { get; }
        ILaneImageDefectMatrix DefectMatrix { get; set; }
        VDPAddResult DatabaseResult { get; set; }
    }
}
