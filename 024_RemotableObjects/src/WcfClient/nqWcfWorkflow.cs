/*
 * Serializes web net counters into a memory stream with a binary type writer and passes that
 * stream to a remote workflow service.
 */
namespace RemotableObjects.WcfClient
{
    using System.IO;
    using System.Text;
    using RemotableObjects.WcfService.Interface;
    using TubeStorage.Binary;
    using TubeSystem.Objects;
    using TubeSystem.Workflow.NetCounters;

    public class nqWcfWorkflow
    {
        #region Fields

        /// <summary>
        /// This writer belongs to each instance, unlike the static one in nqWcfRollTicketChange,
        /// and is set up from the same known-type registry.
        /// </summary>
        private readonly BinaryTypeIO typeIO = new BinaryTypeIO(RegisterKnownBinaryTubeScanTypes.Instance);

        private IWcfWorkflowService _remoteProvider;

        #endregion Fields

        #region Constructors

        public nqWcfWorkflow(IWcfWorkflowService aRemoteProvider)
        {
            _remoteProvider = aRemoteProvider;
        }

        #endregion Constructors

        #region Public Methods

        public void UpdateNetCounters(WebNetCountersSupport webNetCounters)
        {
            var stream = new MemoryStream();

            // leaveOpen is true, so disposing the writer flushes it without closing the stream
            // that is sent next.
            using (var bw = new BinaryWriter(stream, Encoding.Default, true))
            {
                typeIO.WriteStart(bw);
                typeIO.BinaryWrite(bw, webNetCounters);
            }

            // Rewinds to the start so the service reads the serialized counters instead of an
            // empty tail.
            stream.Position = 0;
            _remoteProvider.UpdateNetCounters(stream);
        }

        #endregion Public Methods
    }
}
