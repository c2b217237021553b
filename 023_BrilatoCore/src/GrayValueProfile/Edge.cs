namespace Brilato.Core.GrayValueProfile
{
    /// <summary>
    /// A brightness step found on a gray value profile.
    /// </summary>
    public class Edge
    {
        public Edge(double position, double gradient)
        {
            Position = position;
            Gradient = gradient;
        }

        /// <summary>
        /// Sub-pixel position along the profile, counted from the start of the region.
        /// </summary>
        public double Position { get; }

        /// <summary>
        /// Gray value change per pixel at the edge: positive from dark to bright.
        /// </summary>
        public double Gradient { get; }
    }
}
