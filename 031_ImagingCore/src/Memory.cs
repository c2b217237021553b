using System;
using System.Drawing.Imaging;

namespace ImagingCore
{
    /// <summary>
    /// Holds no state and has no members beyond the constructor.
    /// </summary>
    public class Memory
    {
        public Memory() { }
    }
}
