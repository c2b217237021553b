/*
 * Declares parameterless delegates that return streams, and a service interface configured through
 * an untyped params argument list.
 */
namespace RemotableObjects.WcfService.Implementation
{
    using System.IO;

    public delegate Stream GetLaneInfoDlg();

    public delegate Stream GetStaticSizesDlg();

    public delegate Stream GetAllJobDataDlg();

    public interface IBaseWcfService
    {
        #region Methods

        void SetupParameters(params object[] parms);

        #endregion Methods
    }
}
