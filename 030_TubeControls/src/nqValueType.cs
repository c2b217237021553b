namespace TubeControls
{
    /// <summary>
    /// Kind of number an nqNumKeyboard edits.
    /// </summary>
    public enum nqValueType
    {
        Integer,
        FloatPoint
    }

    /// <summary>
    /// Raised with a new value; the handler returns the value to take instead (for example
    /// clamped to a minimum and maximum).
    /// </summary>
    public delegate void ValueEventHandler(object sender, object value, out object acceptedValue);
}
