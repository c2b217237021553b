/*
 * Checks the type converter of LaneDefectSize: members show localized text, None showing as "Off",
 * and a value without a member converts to an empty string rather than its number.
 */
using System.ComponentModel;
using TubeContracts.Enums;
using TubeContracts.QLink;
using Xunit;

namespace TubeContracts.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void EnumConverterShowsTheLocalizedText()
        {
            var converter = TypeDescriptor.GetConverter(typeof(LaneDefectSize));

            Assert.Equal("Medium", converter.ConvertToString(LaneDefectSize.Medium));
            Assert.Equal("Off", converter.ConvertToString(LaneDefectSize.None));
        }

        [Fact]
        public void EnumConverterGivesEmptyTextForValuesWithoutMember()
        {
            var converter = TypeDescriptor.GetConverter(typeof(LaneDefectSize));

            // 42 gives an empty string, not "42".
            Assert.Equal(string.Empty, converter.ConvertToString((LaneDefectSize)42));
        }
    }
}
