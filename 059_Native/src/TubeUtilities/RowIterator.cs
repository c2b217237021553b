/*
 * Walks the rows of a rectangle inside a native buffer and gives a pointer to the start of each
 * row along with the row's byte length. Callers loop while HasLine, read Line and LineLength, then
 * call NextLine.
 */
using System.Drawing;
using TubeContracts.Inspection.Buffers;

namespace TubeUtilities
{
    public class RowIterator
    {
        private int m_regX;

        private Rectangle m_rect;
        private IExclusiveNativeBuffer m_buffer;
        private int m_currentLine;


        public RowIterator(Rectangle rect, IExclusiveNativeBuffer buffer,int regX=0)
        {
            m_rect = rect;
            m_buffer = buffer;
            m_currentLine = 0;
            m_regX = regX;
        }
        
        public bool HasLine
        {
            get { return m_currentLine < m_rect.Height; }
        }

        /// <summary>
        /// Points regX pixels to the right of the rectangle's left edge, on row Top plus the
        /// current line.
        /// </summary>
        public unsafe byte* Line
        {
            get { return m_buffer.GetPointer(m_rect.Left + m_regX, m_rect.Top + m_currentLine); }
        }

        public int LineLength
        {
            get { return m_rect.Width * m_buffer.BytesPerPixel; }
        }
        public void NextLine()
        {
            m_currentLine++;
        }
    }
}
