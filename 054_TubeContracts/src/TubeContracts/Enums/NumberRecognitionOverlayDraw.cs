/*
 * Overlay drawing choices as powers of two from 1 to 0x10, so they can be OR-combined.
 */
namespace TubeContracts.Enums
{
    public enum NumberRecognitionOverlayDraw
    {
        String = 1,
        StringContour = 2,
        StringBox = 4,
        StringCharBox = 8,
        StringCharPosition = 0x10,
    }
}
