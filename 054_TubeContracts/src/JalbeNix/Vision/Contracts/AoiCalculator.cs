/*
 * Base for computing a camera area of interest from a desired height and vertical offset, using
 * the camera settings the constructor keeps for derived classes.
 */
using System.Drawing;
using JalbeNix.Vision.Contracts;

namespace JalbeNix.Vision.Contracts
{
    public abstract class AoiCalculator
    {
        protected ICameraSettings settings;

        public AoiCalculator(ICameraSettings settings)
        {
            this.settings = settings;
        }

        public abstract Rectangle Calculate(int desiredHeight, int verticalOffset, out int numberOfLinesToSkip);
    }
}
