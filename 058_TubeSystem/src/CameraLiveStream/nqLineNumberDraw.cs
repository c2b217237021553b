/*
 * Holds the position, digit count and spacing that CameraStreamWriter passes to
 * nqFastMemoryDraw.DrawSegmentCode when it stamps the current line number onto a frame.
 * CreateDefault places it at x 74, y 2, with 12 digits and spacing 3, either enabled or disabled.
 */
namespace TubeSystem.CameraLiveStream
{
    public class nqLineNumberDraw
    {
        public bool isEnabled;
        public int xPosition;
        public int yPosition;
        public int digits;
        public int space;

        /// <summary>
        /// Used by nqSyncLedStateDraw.CreateDefault as its x position.
        /// </summary>
        public const int DefaultPositionStop = 178;

        protected nqLineNumberDraw() { }

        /// <summary>
        /// All fields keep their default values: disabled, zero position, zero digits.
        /// </summary>
        public static nqLineNumberDraw CreateEmpty() 
        {
            return (new nqLineNumberDraw());
        }

        public static nqLineNumberDraw CreateDefault(bool aEnabled) 
        {
            return (new nqLineNumberDraw(aEnabled, 74, 2, 12, 3));
        }

        public nqLineNumberDraw(bool aIsEnabled, int aX, int aY, int aDigits, int aSpace)
        {
            isEnabled = aIsEnabled;
            xPosition = aX;
            yPosition = aY;
            digits = aDigits;
            space = aSpace;
        }
    }
}
