using System;

namespace TubeContracts.Structs
{
    /// <summary>
    /// Values where define that the lane does not find any defect path.
    /// Left is double.NaN and Width double.NaN.
    /// </summary>
    [Serializable]
    public struct LaneSize
    {
        /// <summary>
        /// Defect side patch from left.
        /// </summary>
        public LaneSize(double aLeft, double aWidth)
        {
            // Per the summary, NaN for both Left and Width means no defect path was found; compare
            // with double.IsNaN, since NaN never equals NaN.
            Left = aLeft;
            Width = aWidth;
        }

        public double Left { get; private set; }
        public double Width { get; private set; }
    }
}
