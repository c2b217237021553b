using System;
using System.Drawing;
using TubeContracts.Inspection.Buffers;

namespace Brilato.Core
{
    /// <summary>
    /// How a mask changes a 32 bit zone buffer: its pixels are set to the mask colour, or cleared
    /// so that they are not inspected.
    /// </summary>
    public enum nqMaskMethod
    {
        InsertTo,
        RemoveFromZonesProcessing
    }

    /// <summary>
    /// The pixels of a zone shape in inspection buffer coordinates (downsampled), with the colour
    /// they are inserted with.
    /// </summary>
    public class nqMaskBuffer : IDisposable
    {
        private readonly bool[,] m_Pixels;

        public nqMaskBuffer(Point location, bool[,] pixels)
        {
            Location = location;
            m_Pixels = pixels;
        }

        public int Color { get; set; }

        /// <summary>
        /// Top left corner of the mask in the zone buffer.
        /// </summary>
        public Point Location { get; }

        public void Apply(IExclusiveNativeBuffer zones, nqMaskMethod method)
        {
            ApplyMask(zones, method, this);
        }

        public static unsafe void ApplyMask(IExclusiveNativeBuffer zones, nqMaskMethod method, nqMaskBuffer mask)
        {
            var value = method == nqMaskMethod.InsertTo ? mask.Color : 0;
            for (var y = 0; y < mask.m_Pixels.GetLength(1); y++)
            {
                var row = mask.Location.Y + y;
                if (row < 0 || row >= zones.RowsInUse)
                    continue;
                var pRow = (int*)zones.GetRowPtr(row);
                for (var x = 0; x < mask.m_Pixels.GetLength(0); x++)
                {
                    var column = mask.Location.X + x;
                    if (column >= 0 && column < zones.Width && mask.m_Pixels[x, y])
                        pRow[column] = value;
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
