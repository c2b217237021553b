/*
 * Zone kind bits, where Barcode is 1 and OCR is 2, and the two can combine.
 */
using System;

namespace TubeContracts.Inspection
{
    [Flags]
    public enum ZoneTypes : int
    {
        Barcode = 1 << 0,
        OCR = 1 << 1,
    }
}
