/*
 * Single-instance service that serves a defect file's index data and name to remote readers. A
 * reader such as the client-side defect file calls GetAllIndexData first and GetNewIndexData
 * afterwards. The file object arrives as the first setup parameter.
 */
using System.IO;
using System.ServiceModel;

using TubeRecorder.DefectFile;
using RemotableObjects.WcfService.Interface;

namespace RemotableObjects.WcfService.Implementation
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]   //single ignores thread ID     
    public class WcfFileService : BaseWcfService, IWcfFileService
    {
        /// <summary>
        /// Set by InitializeService; the index methods need it set, while the name properties
        /// return empty strings until then.
        /// </summary>
        private  nqDefectFile RemotableObjectInstance;
        public WcfFileService()
        {
        }

        protected override void InitializeService(params object[] parms)
        {
            // parms[0] must be an nqDefectFile or the cast throws.
            RemotableObjectInstance = (nqDefectFile)parms[0];
        }
        #region /* compraticve tesing */

        public string TestString  { get { return "This is IWcfFileServer implementation"; } }

        #endregion /* compraticve tesing */

        #region /* duplicate * interface for mapping */

        public string FilePath  { get { return RemotableObjectInstance == null ? string.Empty : RemotableObjectInstance.RealFilePath; } }
        public string FileName  { get { return RemotableObjectInstance == null ? string.Empty : RemotableObjectInstance.FileName; } }

        #endregion /* duplicate * interface for mapping */

        #region /* wcf functions for indexfile transportation */

        public Stream GetAllIndexData()
        {
            // Rewound so the remote reader starts at the stream's first byte.
            var stream = RemotableObjectInstance.GetAllIndexData();
            stream.Position = 0;
            return stream;
        }
        public Stream GetNewIndexData()
        {
            var stream = RemotableObjectInstance.GetNewIndexData();
            stream.Position = 0;
            return stream;
        }
        #endregion /* wcf functions for indexfile transportation */
    }
}
