using TubeContracts.Infrastructure;
using Xunit;

namespace TubeScan.Tests
{
    public class GlowManagerServiceTests
    {
        /// <summary>
        /// A null repeat resets to the latest stored image; the image given with it is still shown.
        /// </summary>
        [Fact]
        public void AnImageWithoutARepeatIsShown()
        {
            StartTests.OnOwnRegistry(() =>
            {
                var glow = new GlowManagerService();
                glow.SetOnlineImage(OnlineSource.Camera, null, null, null, 7, null);
                Assert.Equal(7, glow.CurrentView?.RegX);
            });
        }
    }
}
