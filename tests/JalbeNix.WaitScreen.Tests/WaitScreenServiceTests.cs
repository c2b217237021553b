using JalbeNix.ServiceRegistry;
using JalbeNix.WaitScreen;
using JalbeNix.WaitScreen.Resources;
using TubeContracts.Infrastructure;
using Xunit;

namespace JalbeNix.WaitScreen.Tests
{
    // Only the headless path runs here: every wait screen with an ID is a WPF window (no WPF on Mono).
    public class WaitScreenServiceTests
    {
        [Fact]
        public void NoSplash_RegistersServiceAndHandsOutWindowlessSplash()
        {
            // As TubeScan's Program: NoSplash is registered and given on the command line.
            AuxiliaryFunctions.CommandLineParser.Arguments.Instance.AddArgument("NoSplash");
            AuxiliaryFunctions.CommandLineParser.Arguments.Instance.EvaluateArguments(new[] { "/NoSplash" });

            var service = new WaitScreenService("TubeScan");

            Assert.Same(service, ServiceExtensions.Services[ServiceType.WaitScreen]);
            service.Splash.ReportProgress(Translations.LOADING_SERVICES);
            service.Splash.ShowAttentionMessage("attention");
            service.Splash.Close();
        }
    }
}
