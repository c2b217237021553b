using System;
using CsvHelper.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace JalbeNix.VDPDatabase
{
    /// <summary>
    /// One CSV row: one zone result of one repeat, plus defect information for the whole repeat.
    /// </summary>
    public class VDPRecord
    {
        private IVDPResult m_Content;
        /// <summary>
        /// ZoneID column of a database record
        /// </summary>
        public int ZoneID { get { return m_Content.ID; } }
        /// <summary>
        /// ZoneType column of a database record
        /// </summary>
        public ZoneTypes ZoneType { get { return m_Content.ZoneType; } }
        /// <summary>
        /// RollNumber column of a database record
        /// </summary>
        public int RollNumber { get { return m_Content.RollTicket.RollNumber; } }
        /// <summary>
        /// Repeat column of a database record
        /// </summary>
        public int Repeat { get { return m_Content.Repeat; } }
        /// <summary>
        /// A column indicating the types of defect found in the repeat
        /// </summary>
        public InspectionDefectType AllDefectTypes { get; }
        /// <summary>
        /// A column indicating the defective lanes of the repeat
        /// </summary>
        public string DefectiveLanes { get; }
        /// <summary>
        /// GradingResult column of a database record
        /// </summary>
        public string GradingResult { get { return m_Content.GradingResult; } }
        /// <summary>
        /// Data column of a database record
        /// </summary>
        public string Data { get { return m_Content.Data; } }
        /// <summary>
        /// ZoneDefect column of a database record
        /// </summary>
        public string ZoneDefect { get { return m_Content.DefectDescription; } }
        /// <summary>
        /// DatabaseResult column of a database record
        /// </summary>
        public VDPAddResult DatabaseResult { get { return m_Content.DatabaseResult; } }
        /// <summary>
        /// RollID column of a database record
        /// </summary>
        public string RollID { get { return m_Content.RollTicket.RollID; } }
        /// <summary>
        /// Most columns read from content when written, so content must stay valid until the row is
        /// written.
        /// </summary>
        public VDPRecord(InspectionDefectType type, string defectiveLanes, IVDPResult content)
        {
            m_Content = content;
            DefectiveLanes = defectiveLanes;
            AllDefectTypes = type;
        }
    }
    class VDPRecordMapWithoutRollID : VDPRecordMapBase
    {
        public VDPRecordMapWithoutRollID() : base(false)
        {
        }
    }
    class VDPRecordMapWithRollID : VDPRecordMapBase
    {
        public VDPRecordMapWithRollID() : base(true)
        {
        }
    }
    /// <summary>
    /// Column order is fixed by index; the roll ID column is optional and, when present, comes
    /// first and shifts every other column right by one, e.g. RollNumber moves from 0 to 1 and
    /// DefectiveLanes from 9 to 10.
    /// </summary>
    class VDPRecordMapBase : ClassMap<VDPRecord>
    {
        public VDPRecordMapBase(Boolean useRollId)
        {
            int i = 0;
            if (useRollId)
                Map(m => m.RollID).Index(i++ ).Name("RollID");
            Map(m => m.RollNumber).Index(i++).Name("RollNumber");
            Map(m => m.Repeat).Index(i++).Name("Repeat");
            Map(m => m.ZoneID).Index(i++).Name("ZoneID");
            Map(m => m.ZoneType).Index(i++).Name("ZoneType");
            Map(m => m.Data).Index(i++).Name("Data");
            Map(m => m.DatabaseResult).Index(i++ ).Name("DatabaseResult");
            Map(m => m.ZoneDefect).Index(i++).Name("ZoneDefect");
            Map(m => m.GradingResult).Index(i++ ).Name("GradingResult");
            Map(m => m.AllDefectTypes).Index(i++).Name("AllDefectTypes");
            Map(m => m.DefectiveLanes).Index(i++).Name("DefectiveLanes");
        }
    }
}
