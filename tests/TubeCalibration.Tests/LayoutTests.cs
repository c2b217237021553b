using System.Drawing;
using Brilato.Core.Converter;
using Xunit;

namespace TubeCalibration.Tests
{
    /// <summary>
    /// Stripe mode geometry: where the stripe may sit on the sensor.
    /// </summary>
    public class LayoutTests
    {
        private static CameraImageLayout Layout(int stripeHeight)
        {
            var layout = CameraImageLayout.Instance;
            layout.Initialize(new CameraInitializationParams(true, stripeHeight, 0, new int[1], false));
            layout.CameraSensorSize = new Size(1024, 1000);
            return layout;
        }

        [Fact]
        public void StripeOffsetIsKeptOnTheSensor()
        {
            var layout = Layout(40);

            Assert.Equal(-480, layout.GetValidStripeOffset(-600));   // top edge at line 0
            Assert.Equal(479, layout.GetValidStripeOffset(490));     // bottom edge at the last line
        }

        [Fact]
        public void StripeOffsetThatFitsIsNotMoved()
        {
            // Stripe lines 940 to 980 of 1000: nothing to correct.
            Assert.Equal(460, Layout(40).GetValidStripeOffset(460));
        }

        [Fact]
        public void ResolutionTypedWithCommaOrPointIsRead()
        {
            Assert.True(StringToDoubleConverter.Convert("0,3125", out double comma, 1));
            Assert.True(StringToDoubleConverter.Convert("0.1111", out double point, 1));
            Assert.False(StringToDoubleConverter.Convert("abc", out double fallback, 0.5));
            Assert.Equal(new[] { 0.3125, 0.1111, 0.5 }, new[] { comma, point, fallback });
        }
    }
}
