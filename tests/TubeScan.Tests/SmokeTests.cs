using Xunit;
namespace TubeScan.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Loads() => Assert.NotNull(typeof(TubeScan.SettingsLogger).Assembly);
    }
}
