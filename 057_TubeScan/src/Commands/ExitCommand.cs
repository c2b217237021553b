/*
 * Shuts TubeScan down on request. Execute replies at once with the process ID. A background task
 * then saves storage, sets GotoOSOnExit and closes the program on the dispatcher captured at
 * construction.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.TelnetCommandServer;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using JalbeNix.Controller.Timing;
using System.Windows.Threading;
using JalbeNix.Controller.Contracts;
using Brilato.Core;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeScan.Commands
{
    public class ExitCommand : Command
    {
        private const string COMMAND = "exit";
        private Dispatcher m_Dispatcher;
        
        public ExitCommand() : base(COMMAND)
        {
            // Invoke later runs on this thread's dispatcher, so the command has to be built on a
            // thread that processes dispatcher work.
            m_Dispatcher = Dispatcher.CurrentDispatcher;
        }
        
        
        public override string Execute(ICommandClient cli, string command, string args)
        {
            Task.Run(() =>
            {
                // The short pause lets Execute return the PID reply before shutdown starts.
                Thread.Sleep(100);
                m_Dispatcher.Invoke(() =>
                {
                    // Storage is saved before the close call, within the same synchronous
                    // dispatcher invocation.
                    StorageService.Save();
                    tsProductionData.Instance.GotoOSOnExit = true;
                    TubeScanMain.Instance.exitWindow_CloseProgram();
                });
            });
            
            return "result: " + Process.GetCurrentProcess().Id;
        }

        public override string GetHelp()
        {
            return "Usage: exit #exits TubeScan and returns the PID of TubeScan";
        }

        private IStorageService StorageService => ServiceExtensions.Services[ServiceType.Storage] as IStorageService;
    }
}
