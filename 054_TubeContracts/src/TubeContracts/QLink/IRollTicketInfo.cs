/*
 * Describes a roll through article, order and roll identifiers and descriptions, the inspecting
 * machine and operator, absolute and relative directories and file names, production flags and a
 * long RollSize. It extends IBinaryBase and offers an IsSameRollAs check against a unique order id
 * string.
 */
using TubeContracts.IO;

namespace TubeContracts.QLink
{
    public interface IRollTicketInfo : IBinaryBase
    {
        string AbsoluteDirectory { get; }
        string ArticleID { get; }
        string ArticleDescription { get; }
        string RollDescription { get; }
        string DeserializedFrom { get; set; }
        string FileNameWithoutExt { get; set; }
        string CorrectedFileNameWithoutExt { get; }
        string InspectionMachineName { get; }
        string InspectionMachineSerialNumber { get; }

        bool IsEmpty { get; }

        string Operator { get; }

        string OrderID { get; }

        bool HasOrder { get; }
        string OrderDescription { get; }
        int OrderPosition { get; }
        string RelativeDirectory { get; set; }
        string RollUniqueID {get;}




        string RollID { get; set; }

        /// <summary>
        /// RollNumber is an int here, while IRollInfoInput.RollNumber is a string.
        /// </summary>
        int RollNumber { get; }
        bool IsProductionRoll { get; }
        
        bool IsInProduction { get; }

        bool CountNotInsepctedAsBad { get; }

        long RollSize { get; }

        bool IsSameRollAs(string uniqueOrderID);

        void UpdateRollSize();
    }
}
