using System.Drawing;
using JalbeNix.Vision.Contracts;

namespace JalbeNix.IDS.Ueye
{
    /// <summary>
    /// Computes the hardware AOI for the line camera, replacing the settings' AOI parameters with a
    /// start offset of 1 and an expansion of 1.
    /// </summary>
    class UeyeAoiCalculator : AoiCalculator
    {
        public UeyeAoiCalculator(ICameraSettings settings)
            : base(settings)
        {
            settings.AoiSettings = new UeyeAoiSettings();
        }

        private class UeyeAoiSettings : IAoiSettings
        {
            /// <summary>
            /// this offset must be added to the upper edge of the AOI to incorporate the camera firmware
            /// specific stripe overlap.
            /// </summary>
            public int StartOffset => 1;

            public int ExpansionSize => 1;
        }


        public override Rectangle Calculate(int desiredHeight, int verticalOffset, out int numberOfLinesToSkip)
        {
            Rectangle hwAoi = CalculateCore(desiredHeight, verticalOffset, out var uncorrectedTop);
            if (settings.MirrorUpDown)
            {
                int uncorrectedBottom = uncorrectedTop + desiredHeight;
                int hwBottom = hwAoi.Top + hwAoi.Height;
                // When mirrored, lines are skipped from the bottom: hardware bottom 1002 against
                // desired bottom 1000 gives 2.
                numberOfLinesToSkip = hwBottom - uncorrectedBottom;
            }
            else
            {
                // Unmirrored, lines are skipped from the top, the gap between the wanted and the
                // even hardware top.
                numberOfLinesToSkip = uncorrectedTop - hwAoi.Top;
            }

            return hwAoi;
        }

        protected Rectangle CalculateCore(int desiredHeight, int verticalOffset, out int uncorrectedTop)
        {
            int x;

            //for line cameras the mirror left-right is set in the ueye camera, the sensor center must nonetheless also be set, since the camera aoi
            //will be a different one now -> sensor shift fixes this
            if (settings.MirrorLeftRight == true)
            {
                x = settings.SensorShift.X;
            }
            else
            {
                x = 0;
            }

            int expansionSize = settings.AoiSettings.ExpansionSize; //new extended AoI continues to be incomplete if the original AoI was

            // Centres the band: sensor 1200, desired 100, offset 0 gives a top of 550.
            uncorrectedTop = (settings.SensorSize.Height - desiredHeight) / 2 + verticalOffset;
            if (settings.MirrorUpDown == true)
            {
                uncorrectedTop = uncorrectedTop + settings.SensorShift.Y;
            }

            int uncorrectedTopWithExpansion = settings.MirrorUpDown ? uncorrectedTop - expansionSize : uncorrectedTop;
            // Rounds the top down to an even row, for example 549 becomes 548 with yShift 1.
            int y = (uncorrectedTopWithExpansion >> 1) << 1;
            int yShift = uncorrectedTopWithExpansion - y;
            // Height covers the desired rows, the expansion and the rounding shift, capped at
            // sensor height, then made even: 100+1+1 gives 102.
            int height = System.Math.Min(settings.SensorSize.Height, (desiredHeight + expansionSize + yShift));
            if (height % 2 != 0)
            {
                height++;
            }

            return new Rectangle(x, y, settings.SensorSize.Width, height);
        }
    }
}
