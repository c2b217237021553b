namespace RemotableObjects.WcfService.Interface
{
    using System.IO;
    using System.ServiceModel;

    using RemotableObjects.WcfService.Implementation;

    /// <summary>
    /// Contract the workflow client uses to push net counters.
    /// </summary>
    [ServiceContract]
    public interface IWcfWorkflowService
    {
        #region Methods

        /// <summary> Update network-counters in worker service </summary>
        /// <param name="data">WebNetCounters as Stream.</param>
        [OperationContract]
        void UpdateNetCounters(Stream data);

        #endregion Methods
    }
}
