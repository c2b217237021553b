/*
 * Zone editor drawing tools with implicit values from ContourLines at 0 to
 * SecondaryZoneMatrixTextureImageBasedDrawing at 13; inserting a member shifts the values after
 * it.
 */
namespace TubeContracts.Enums
{
    public enum ZoneEditorDrawingMode
    {
        ContourLines,
        MagicWand,
        Eraser,
        Pen,
        Rectangle,
        Ellipse,
        Polygon,
        Drag,
        BarcodeZone,
        NumberRecognitionZone,
        Generic,
        SecondaryZoneMatrixMaskGeneralizedHoughTransformBasedDrawing,
        SecondaryZoneMaskTextureImageBasedDrawing,
        SecondaryZoneMatrixTextureImageBasedDrawing,
    }
}
