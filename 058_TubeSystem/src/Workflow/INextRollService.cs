using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeResources;
using TubeSystem.Objects.Orders;
using TubeContracts.Enums.QLink;
using TubeContracts.QLink;
using TubeSystem.Workflow.NetCounters;

namespace TubeSystem.Workflow
{
    /// <summary>
    /// Wrapper service around Property setting to make control on the current roll number simpler
    /// </summary>
    public interface INextRollService
    {
        /// <summary>
        /// Empty or meaningless until IsSet is true.
        /// </summary>
        string RollID { get; }

        string RollDescription { get; }

        string InspectionMachineName { get; }

        /// <summary>
        /// Check this before using RollID or RollDescription, because Reset clears them.
        /// </summary>
        bool IsSet { get; }

        /// <summary>
        /// clears internal state
        /// </summary>
        void Reset();

        /// <summary>
        /// Sets the RollID directly - this is basically a pass through to the 
        /// </summary>
        /// <param name="rollID"></param>
        void Set(string rollID);

        /// <summary>
        /// High level wrapper to control the INameRollRequest
        /// </summary>
        /// <param name="request"></param>
        void Set(NameRollRequest request);

        /// <summary>
        /// Splits a roll ID into a letter part and a numeric counter. It returns false instead of
        /// throwing when the ID does not fit that form, and rollInfo is then not meaningful.
        /// </summary>
        bool TryParseRollInfoFromRollID(string rollID, out (string Letter, int counter) rollInfo);

        /// <summary>
        /// Used to update the roll info based on existing roll
        /// </summary>
        /// <param name="newRoll"></param>
        void UpdateNextRollInfo(IRollTicket newRoll);

        /// <summary>
        /// Generates the next roll ticket based on the current roll info.
        /// If a rolltickt is generated, the next roll info is updated as well.
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        IRollTicket GenerateNextRollTicket(IOrder currentOrder, string root);
    }
}
