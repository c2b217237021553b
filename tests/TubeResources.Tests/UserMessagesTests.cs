/*
 * Checks that the generated message resources give a text by key and fall back to the neutral
 * texts for a culture that has none of its own.
 */
using System.Globalization;
using Xunit;

namespace TubeResources.Tests
{
    public class UserMessagesTests
    {
        [Fact]
        public void MessageLookedUpByKeyReturnsItsText()
        {
            Assert.Equal("Image Archiver disk space too small to archive images!", UserMessages.ARCHIVER_SPACE_TOO_SMALL);
        }

        [Fact]
        public void CultureWithoutOwnTextsFallsBackToNeutralTexts()
        {
            var old = UserMessages.Culture;
            try
            {
                // Culture is static, so the finally block puts back the old value to keep other
                // tests from seeing de-DE.
                UserMessages.Culture = new CultureInfo("de-DE");
                Assert.Equal("°", UserMessages.ANGLE);
            }
            finally
            {
                UserMessages.Culture = old;
            }
        }
    }
}
