using ImagingCore.Contracts;
using System.Drawing.Imaging;

namespace ImagingCore
{
    /// <summary>
    /// Has only an empty constructor and no members of its own.
    /// </summary>
    public class ThresholdOtsu : IThresholdOtsu
    {
        public ThresholdOtsu()
        {

        }
    }
}
