/*
 * Gives a read view of one variable-data inspection result: its repeat, roll ticket, defect matrix
 * and type, lane mask, read data and database add result. Assign takes another result as its
 * source.
 */
using System.Xml.Serialization;
using TubeContracts.Enums;
using TubeContracts.IO;
using TubeContracts.QLink;

namespace TubeContracts.Inspection.VariableData
{
    public interface IViewableVariableDataInspectionResult
    {
        int ID { get; set; }

        bool IsEmpty { get; }

        int Repeat { get; set; }

        IRollTicketInfo RollTicket { get; set; }

        ILaneImageDefectMatrix DefectMatrix { get; set; }

        bool IsDefect { get; }

        uint DefectType { get; set; }

        LaneImageMask LaneMask { get; }


        string Data { get; }

        VDPAddResult DatabaseResult { get; set; }

        InspectionDefectType InspectionDefectType { get; }

        void Assign(IViewableVariableDataInspectionResult source);
    }
}
