namespace TubeWpfControls
{
    using System;

    /// <summary>
    /// Reeturns the test of the keyboard after it is closed
    /// </summary>
    public class KeyboardClosedEventArgs : EventArgs
    {
        /// <summary>
        /// Text as returned when the keyboard closed; may be null or empty, in which case the box's
        /// text is left unchanged.
        /// </summary>
        public string Text { get; set; }
    }
}
