using System.Drawing;

namespace JalbeNix.DefectQueue
{
    /// <summary>
    /// Fonts of the touch screens: the open font is the large one of an opened list (as nqComboBox
    /// uses), whose height matches the 46-pixel rows of the defect list.
    /// </summary>
    internal static class nqVisualConst
    {
        public static readonly Font OpenFont = new Font("Microsoft Sans Serif", 30, FontStyle.Regular);
    }
}
