/*
 * Carries the outcome of one deltaE zone inspection: the measured value, defect code, timing and
 * inspected rectangle. It can also turn that outcome into a CSV fragment. The viewable subclass
 * adds ID, repeat, roll and matrix data, so the result can be shown and stored as a variable-data
 * inspection result.
 */
using JalbeNix.DeltaE.Data;
using AuxiliaryFunctions.Convert;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features.DeltaE;
using TubeContracts.Inspection.VariableData;
namespace JalbeNix.DeltaE.Data
{
    public abstract class DeltaEInspectionResult : IDeltaEInspectionResult
    {
        /// <summary>
        /// One builder is shared by every CreateCsvString call and is cleared before each entry.
        /// </summary>
        private StringBuilder m_csvEntry = new StringBuilder();
        public double DeltaE { get; set; }

        public DeltaEDefectType DefectCode { get; set; }

        public double ProcessingTime_ms { get; set; }

        public Rectangle InspectedRect { get; set; }


        public LaneImageMask LaneMask { get; set; }

        /// <summary>
        /// Exposes the single inspected rectangle as a one-element sequence.
        /// </summary>
        public IEnumerable<Rectangle> InspectedRects
        {
            get { yield return InspectedRect; }
        }

        public abstract bool IsEmpty { get; }
        
        /// <summary>
        /// Any nonzero code counts as an error, while IsDefect in the subclass is true only for
        /// codes above zero.
        /// </summary>
        public bool HasError => DefectCode != 0;

        /// <summary>
        /// Copies only the value, code and rectangle; the timing and lane mask stay unchanged, and
        /// a null source is ignored.
        /// </summary>
        public void Assign(IDeltaEInspectionResult source)
        {
            if (source == null)
                return;

            DeltaE = source.DeltaE;
            DefectCode = source.DefectCode;
            InspectedRect = source.InspectedRect;
        }

        /// <summary>
        /// Resets only the value and the code; the rectangle, lane mask and timing keep their
        /// previous values.
        /// </summary>
        protected void ClearData()
        {
            DeltaE = 0;
            DefectCode = 0;
        }

        /// <summary>
        /// The fragment starts with the separator so it can follow a row prefix; zone 3 with a
        /// deltaE of 1.234 gives ";3;&lt;code&gt;;1.23", where &lt;code&gt; is the enum's text and
        /// the number uses the current culture.
        /// </summary>
        public string CreateCsvString(int zoneId)
        {
            var sep = ';';

            m_csvEntry.Clear();
            m_csvEntry.AppendFormat($"{sep}{zoneId}{sep}{DefectCode}{sep}{DeltaE.ToString("N2")}");
            return m_csvEntry.ToString();
        }
    }

    public class ViewableInspectionResult : DeltaEInspectionResult, IViewableVariableDataInspectionResult
    {
        public int ID { get; set; }
        public int Repeat { get; set; }
        public TubeContracts.QLink.IRollTicketInfo RollTicket { get; set; }
        public ILaneImageDefectMatrix DefectMatrix { get; set; }

        public override bool IsEmpty
        {
            get
            {
                // An ID of zero marks a result that carries no data.
                return ID == 0;
            }
        }
        public bool IsDefect
        {
            get
            {
                return DefectCode > 0;
            }
        }
        public string Data
        {
            get
            {
                // Unlike the CSV fragment, this uses the invariant culture and full precision.
                return DeltaE.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        public uint DefectType
        {
            get { return (uint)DefectCode; }
            set { DefectCode = (DeltaEDefectType)value; }
        }
        public TubeContracts.Inspection.VDPAddResult DatabaseResult { get; set; }

        public InspectionDefectType InspectionDefectType
        {
            get
            {
                return InspectionDefectType.DeltaEDefect;
            }
        }

        public void Assign(IViewableVariableDataInspectionResult source)
        {
            // A source that is not a DeltaEInspectionResult becomes null here, so the base copy is
            // skipped while the fields below are still copied.
            base.Assign(source as DeltaEInspectionResult);
            ID = source.ID;
            Repeat = source.Repeat;
            RollTicket = source.RollTicket;
            DefectMatrix = source.DefectMatrix;
        }
    }
}
