/*
 * Adapts one wait screen, identified by its ID, to IWaitScreen by forwarding calls to the
 * registered wait-screen service. After Close, the Finished flag turns every later call into a
 * no-op. A missing service also makes each call do nothing.
 */
using System.Windows;
using JalbeNix.ServiceRegistry;
using JalbeNix.WaitScreen.Properties;
using TubeContracts.Infrastructure;

namespace JalbeNix.WaitScreen.Facades
{
    internal class SplashScreen : IWaitScreen
    {
        private readonly IWaitScreenService m_SplashSrv;

        public SplashScreen(int splashID)
        {
            // Looked up once at construction; the as-cast yields null when the registered entry is
            // not an IWaitScreenService.
            m_SplashSrv = ServiceRegistry.ServiceExtensions.Services[ServiceType.WaitScreen] as IWaitScreenService;
            ID = splashID;
        }

        public bool Finished { get; private set; }
        public int ID { get; private set; }

        public void Close()
        {
            if (!Finished)
            {
                m_SplashSrv?.CloseWaitScreen(ID);
                Finished = true;
            }
        }
        public void ReportProgress(string message)
        {
            if (!Finished)
                m_SplashSrv?.ReportProgress(ID, message);
        }
        public void ShowAttentionMessage(string message)
        {
            if (!Finished)
                m_SplashSrv?.ShowAttentionMessage(ID, message);
        }
    }
}
