namespace TubeScan {
    /// <summary>
    /// Selects which picture the view draws as its background.
    /// </summary>
    public enum BackgroundMode {
        /// <summary>
        /// zeigt fortlaufendes Bild an
        /// </summary>
        Image,
        /// <summary>
        /// zeigt Referenzbild an
        /// </summary>
        Reference
    }

}
