using System;

namespace TubeControls
{
    /// <summary>
    /// Extra keys nqTextKeyboard shows besides letters and digits.
    /// </summary>
    [Flags]
    public enum AdditionalKeys
    {
        None = 0,
        Percent = 1,
        Colon = 2,
        Backslash = 4
    }
}
