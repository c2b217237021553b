/*
 * Keeps a ring buffer of per-grid-cell defect flags, one slot per repeat and separate for
 * structured and unstructured defects, to decide whether a defect recurs at the same cell. Callers
 * advance with NextRepeat once per repeat, which clears the slot it moves to, then report each
 * defect through IsRecurringDefect, which marks the current slot and counts marks across slots one
 * cylinder cycle apart.
 */
using System;
using System.Drawing;

namespace JalbeNix.AuxiliaryInspection
{
    public class RecurringDefects
    {
        protected Size m_repeatSize;
        protected byte[][] m_defectQueueStructured;//use as true bools
        protected byte[][] m_defectQueueUnstructured;//use as true bools
        private int m_noQueueElements;
        private int m_noCylinderRepeats;
        private int m_recurringDefectsHistory;
        private int m_minNoRecurringDefectsInHistory;
        public int m_defectQueueIdx;
        private int m_numberOfGridsX;
        private int m_numberOfGridsY;
        private int m_gridSizeWidth;
        private int m_gridSizeHeight;
        private int m_totalGridElements;

        public RecurringDefects(Size repeatSize, Size gridSize, int noCylinderRepeats, int RecurringDefectsHistory, int minNoRecurringDefectsInHistory)
        {
            m_repeatSize = repeatSize;
            m_gridSizeWidth = gridSize.Width;
            m_gridSizeHeight = gridSize.Height;
            m_noCylinderRepeats = noCylinderRepeats;
            m_recurringDefectsHistory = RecurringDefectsHistory;
            m_minNoRecurringDefectsInHistory = minNoRecurringDefectsInHistory;

            // One slot per repeat over the whole history, e.g. 3 cylinder repeats and a history of
            // 4 give 12 slots.
            m_noQueueElements = m_noCylinderRepeats * m_recurringDefectsHistory;
            // Integer division plus one cell covers a partial last cell, e.g. width 100 and grid
            // 30 give 4 columns.
            m_numberOfGridsX = repeatSize.Width / gridSize.Width + 1;
            m_numberOfGridsY = repeatSize.Height / gridSize.Height + 1;
            m_totalGridElements = m_numberOfGridsX * m_numberOfGridsY;
            m_defectQueueStructured = new byte[m_noQueueElements][];
            m_defectQueueUnstructured = new byte[m_noQueueElements][];

            for (int i = 0; i < m_noQueueElements; i++)
            {
                m_defectQueueStructured[i] = new byte[m_totalGridElements];
                m_defectQueueUnstructured[i] = new byte[m_totalGridElements];
            }
        }

        public void NextRepeat()
        {
            // Wrapping reuses the oldest slot, so clearing it here drops that repeat's flags
            // before new ones are written.
            m_defectQueueIdx = (m_defectQueueIdx + 1) % m_noQueueElements;
            Array.Clear(m_defectQueueStructured[m_defectQueueIdx],0, m_totalGridElements);
            Array.Clear(m_defectQueueUnstructured[m_defectQueueIdx],0, m_totalGridElements);
        }

        public void ResetDefects()
        {
            for (int i = 0; i < m_noQueueElements; i++)
            {
                Array.Clear(m_defectQueueStructured[i], 0, m_totalGridElements);
                Array.Clear(m_defectQueueUnstructured[i], 0, m_totalGridElements);
            }
            m_defectQueueIdx = 0;
           
        }

        public bool IsRecurringDefect(int x, int y, int isDefectStructure)
        {
            // Row-major cell index, e.g. x=65, y=40, 30x30 cells and 4 columns give 1*4+2=6.
            int gridIdx = (y / m_gridSizeHeight) * m_numberOfGridsX + (x / m_gridSizeWidth);
            int defectRecurringSum = 0;

            if (isDefectStructure != 0)
            {
                m_defectQueueStructured[m_defectQueueIdx][gridIdx] = 1;

                // Sums the same cell in slots spaced by the cylinder repeat count, e.g. index 1
                // with 3 repeats and 12 slots reads 1, 4, 7, 10.
                for (int i = 0; i < m_recurringDefectsHistory; i++)
                {
                    defectRecurringSum += m_defectQueueStructured[(m_defectQueueIdx + i * m_noCylinderRepeats) % m_noQueueElements][gridIdx];
                }
            }
            else
            {
                m_defectQueueUnstructured[m_defectQueueIdx][gridIdx] = 1;
                for (int i = 0; i < m_recurringDefectsHistory; i++)
                {
                    defectRecurringSum += m_defectQueueUnstructured[(m_defectQueueIdx + i * m_noCylinderRepeats) % m_noQueueElements][gridIdx];
                }
            }
            // The sum includes the mark just set in the current slot.
            return (defectRecurringSum >= m_minNoRecurringDefectsInHistory);
        }
    }
}
