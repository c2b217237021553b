/*
 * Holds the position, digit count and spacing that CameraStreamWriter uses to stamp the sync LED
 * state onto a frame. CreateDefault places it at x nqLineNumberDraw.DefaultPositionStop and y 2,
 * with 2 digits and spacing 3, on the same row as the default line number overlay.
 */
namespace TubeSystem.CameraLiveStream
{
    public class nqSyncLedStateDraw
    {
        public bool isEnabled;
        public int xPosition;
        public int yPosition;
        public int digits;
        public int space;

        protected internal nqSyncLedStateDraw() { }

        /// <summary>
        /// All fields keep their default values: disabled, zero position, zero digits.
        /// </summary>
        public static nqSyncLedStateDraw CreateEmpty() 
        {
            return (new nqSyncLedStateDraw());
        }

        public static nqSyncLedStateDraw CreateDefault(bool aEnabled) 
        {
            return (new nqSyncLedStateDraw(aEnabled, nqLineNumberDraw.DefaultPositionStop, 2, 2, 3));
        }

        public nqSyncLedStateDraw(bool aIsEnabled, int aX, int aY, int aDigits, int aSpace)
        {
            isEnabled = aIsEnabled;
            xPosition = aX;
            yPosition = aY;
            digits = aDigits;
            space = aSpace;
        }
    }
}
