namespace TubeContracts.Enums
{
    /// <summary>
    /// Specifies the types of inspection zones available.
    /// </summary>
    public enum ZoneType
    {
        /// <summary>
        /// Values follow declaration order from 0, so a new zone type belongs at the end.
        /// </summary>
        Mask,

        Matrix,

        Secondary,

        Barcode,

        NumberRecognition,

        PdfOverlayBoundary,

        /// <summary>
        /// Shapes that stand for no zone type, e.g. those of the variable data editors.
        /// </summary>
        None,
    }
}
