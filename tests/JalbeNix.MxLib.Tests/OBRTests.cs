using Matrox.MatroxImagingLibrary;
using Xunit;

namespace JalbeNix.MxLib.Tests
{
    public class OBRTests
    {
        [Fact]
        public void GetMedian_UsesOnlyTheScansRead_AndRoundsAnEvenCountHalfUp()
        {
            // Three scans read into the ten-slot per-scan array; the unused slots hold 0.
            var grades = new MIL_INT[10];
            grades[0] = 4;
            grades[1] = 1;
            grades[2] = 3;
            Assert.Equal(3L, (long)OBR.GetMedian(grades, 3));

            Assert.Equal(3L, (long)OBR.GetMedian(new MIL_INT[] { 3, 2 }, 2));
        }
    }
}
