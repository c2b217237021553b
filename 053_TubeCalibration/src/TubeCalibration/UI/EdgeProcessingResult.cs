/*
 * Carries one edge processing outcome: resolution, dark value, success flag and offsets, all set
 * in the constructor. GetOffsets returns the array passed in rather than a copy, so changes made
 * through it are shared.
 */
namespace TubeCalibration.UI
{
    class EdgeProcessingResult
    {
        private readonly double[] m_offsets;

        public double Resolution { get; private set; }
        public double Dark { get; private set; }

        public bool Success { get; private set; }

        public EdgeProcessingResult(double resolution, double[] offsets, double dark, bool success)
        {
            this.Resolution = resolution;
            this.m_offsets = offsets;
            this.Dark = dark;
            this.Success = success;
        }

        public double[] GetOffsets()
        {
            return m_offsets;
        }
    }
}
