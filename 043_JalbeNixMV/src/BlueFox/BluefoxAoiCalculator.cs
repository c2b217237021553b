/*
 * Computes the sensor readout window for a requested image height and vertical shift, along with
 * how many leading lines the caller must drop to reach the wanted rows. The window start is pulled
 * back by at least the configured start offset and aligned to a block grid, and the height is then
 * grown until it fits the grid, reaches a minimum and adds the extra bottom lines. The window
 * always spans the full sensor width. Vertical flipping changes either the sign of the shift or
 * the side from which the skipped lines are counted.
 */
using JalbeNix.Vision.Contracts;
using System;
using System.Drawing;

namespace JalbeNix.MV.BlueFox
{
    internal class BluefoxAoiCalculator : AoiCalculator
    {
        /// <summary>
        /// A value of 16 aligns offsets to multiples of 16; any other value, whatever it is, aligns
        /// them to multiples of 4.
        /// </summary>
        private int m_BlockscanCorrectionDivider;

        public BluefoxAoiCalculator(ICameraSettings settings, int blockscanLines) : base(settings)
        {
            m_BlockscanCorrectionDivider = blockscanLines;
        }

        internal IAoiSettings AoiSettings { get { return settings.AoiSettings; } }

        private int NumberOfExtraLinesBottom
        {
            // Can be negative when StartOffset exceeds ExpansionSize, in which case that part of
            // the growth loop's condition is already met.
            get { return AoiSettings.ExpansionSize - AoiSettings.StartOffset; }
        }

        public override Rectangle Calculate(int desiredHeight, int verticalOffset,
            out int numberOfLinesToSkip)
        {
            return CalculateCore(desiredHeight, verticalOffset, out numberOfLinesToSkip);
        }

        protected Rectangle CalculateCore(int desiredHeight, int verticalOffset,
            out int numberOfLinesToSkip)
        {
            if (settings.ApplyMirroringOnCamera && settings.MirrorUpDown)
            {
                // With the flip done on the camera, the shift is applied in the opposite direction
                // before placing the window.
                verticalOffset = -verticalOffset;
            }

            // Worked example with divider 16: sensor height 1200, desired 1000, shift 0,
            // StartOffset 2 and ExpansionSize 4 give natural offset 100, rounded 96, extra 4,
            // aligned start 96, 4 lines to skip, and a height that grows from 1004 to 1008.
            int naturalOffset = (settings.SensorSize.Height - desiredHeight) / 2 +
                                verticalOffset;
            int tmpOffset;
            if (m_BlockscanCorrectionDivider == 16)
            {
                tmpOffset = naturalOffset / m_BlockscanCorrectionDivider * m_BlockscanCorrectionDivider;

            }
            else
            {
                // The shift pair rounds down to a multiple of 4, flooring negative values as well.
                tmpOffset = (naturalOffset >> 2) << 2;

            }
            // The start moves back by at least StartOffset lines, so some rows always precede the
            // wanted area unless the start is clamped at 0.
            int extraOffset = Math.Max(naturalOffset - tmpOffset, AoiSettings.StartOffset);
            var resultOffset = Math.Max(0, naturalOffset - extraOffset);
            // align to blockscan area
            int alignedOffset;
            if (m_BlockscanCorrectionDivider == 16)
            {
                alignedOffset = (resultOffset / m_BlockscanCorrectionDivider) * m_BlockscanCorrectionDivider;
            }
            else
            {
                alignedOffset = (resultOffset >> 2) << 2;
            }
            // This difference covers both the alignment remainder and the extra start lines, so
            // the caller drops it to reach row naturalOffset.
            numberOfLinesToSkip = naturalOffset - alignedOffset;
            int targetHeight = desiredHeight + numberOfLinesToSkip;
            int extraBottom = NumberOfExtraLinesBottom;
            // align the overall height to the blockscan area
            while ((targetHeight & 3) != 0 || targetHeight < 16 || extraBottom > 0)
            {
                if (alignedOffset + targetHeight >= settings.SensorSize.Height)
                {
                    break;
                }

                extraBottom--;
                targetHeight += 1;
            }
            if (!settings.ApplyMirroringOnCamera && settings.MirrorUpDown)
            {
                // When flipping happens after readout, the image is reversed, so the skip count is
                // recomputed as the lines left over at the other end.
                numberOfLinesToSkip = targetHeight - desiredHeight - numberOfLinesToSkip;
            }

            return new Rectangle(0, alignedOffset, settings.SensorSize.Width, targetHeight);
        }
    }
}
