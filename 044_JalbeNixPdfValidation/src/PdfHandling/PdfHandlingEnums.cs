namespace JalbeNix.PdfValidation.PdfHandling
{
    public enum PageRenderMode
    {
        /// <summary>
        /// Ordered from full processing down to cropping only.
        /// </summary>
        All,       // Everything
        Transform, // Crop, resize, rotate and flip
        None,      // Only crop
    }

    public enum StorageApplicationType
    {
        UnknownDisabled,  // 0
        UnknownEnabled,   // 1
        UnknownAsIs,      // 2
    }
}
