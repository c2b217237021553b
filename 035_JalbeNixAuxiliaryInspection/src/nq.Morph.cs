/*
 * Applies 3x3 neighbourhood filters to native buffers of 32-bit cells, where cell (row, column)
 * sits at row * Width + column: a maximum (dilate), a minimum (erode) and a mean (average). Each
 * two-buffer filter reads a source buffer and writes a separate destination in four stages: the
 * interior with full 3x3 windows, then the four edges with six-cell windows, then the four corners
 * with 2x2 windows. It then copies the in-use row and column counts to the destination. The
 * RGB-tuple entry points run the single-channel filter on the R, G and B buffers in turn, and the
 * loop helpers repeat a filter by alternating between the output and a scratch buffer. The
 * packed-colour variants split each cell into blue, green and red bytes, filter each byte on its
 * own and repack the result; one of them reads a circular snapshot buffer whose rows wrap.
 */
using System;
using Native;
namespace JalbeNix.AuxiliaryInspection
{
	public static class nqMorph
	{
		/// <summary>
		/// Dilates packed colour cells in place: for each interior cell it takes the maximum of
		/// each colour byte over the 3x3 window and writes the repacked value back into the same
		/// buffer it reads. Blue is bits 0-7, green bits 8-15 and red bits 16-23. Row 0, row
		/// RowsInUse-1, column 0 and column ColumnsInUse-1 are never visited, so they keep their
		/// old values.
		/// </summary>
		private unsafe static void Dilate(ExclusiveNativeBuffer aInBuffer)
		{
			IntPtr mInMemoryPtr = aInBuffer.MemoryPtr;
			int mInWidth = aInBuffer.Width;
			int rowsInUse = aInBuffer.RowsInUse;
			int columnsInUse = aInBuffer.ColumnsInUse;
			// Width is the number of cells per row in memory, so the cell at (i, j) is pixels[i *
			// Width + j]. RowsInUse and ColumnsInUse only limit the region that is processed.
			int* pixels = (int*)(void*)mInMemoryPtr;
			// Both loops start at 1 and stop one before the last in-use index, so every neighbour
			// index i±1 and j±1 stays inside the in-use region.
			for (int i = 1; i < rowsInUse - 1; i++)
			{
				for (int j = 1; j < columnsInUse - 1; j++)
				{
					int pixel = pixels[i * mInWidth + j];
					// The cell is split into three bytes, for example 0x00A0B0C0 gives B = 0xC0, G
					// = 0xB0 and R = 0xA0. Bits 24-31 are masked away and never reach any channel.
					int centerB = pixel & 0xFF;
					int centerG = (pixel >> 8) & 0xFF;
					int centerR = (pixel >> 16) & 0xFF;
					pixel = pixels[(i - 1) * mInWidth + (j - 1)];
					int upLeftB = pixel & 0xFF;
					int upLeftG = (pixel >> 8) & 0xFF;
					int upLeftR = (pixel >> 16) & 0xFF;
					pixel = pixels[(i - 1) * mInWidth + j];
					int upB = pixel & 0xFF;
					int upG = (pixel >> 8) & 0xFF;
					int upR = (pixel >> 16) & 0xFF;
					pixel = pixels[(i - 1) * mInWidth + (j + 1)];
					int upRightB = pixel & 0xFF;
					int upRightG = (pixel >> 8) & 0xFF;
					int upRightR = (pixel >> 16) & 0xFF;
					pixel = pixels[i * mInWidth + (j - 1)];
					int leftB = pixel & 0xFF;
					int leftG = (pixel >> 8) & 0xFF;
					int leftR = (pixel >> 16) & 0xFF;
					pixel = pixels[i * mInWidth + (j + 1)];
					int rightB = pixel & 0xFF;
					int rightG = (pixel >> 8) & 0xFF;
					int rightR = (pixel >> 16) & 0xFF;
					pixel = pixels[(i + 1) * mInWidth + (j - 1)];
					int downLeftB = pixel & 0xFF;
					int downLeftG = (pixel >> 8) & 0xFF;
					int downLeftR = (pixel >> 16) & 0xFF;
					pixel = pixels[(i + 1) * mInWidth + j];
					int downB = pixel & 0xFF;
					int downG = (pixel >> 8) & 0xFF;
					int downR = (pixel >> 16) & 0xFF;
					pixel = pixels[(i + 1) * mInWidth + (j + 1)];
					int downRightB = pixel & 0xFF;
					int downRightG = (pixel >> 8) & 0xFF;
					int downRightR = (pixel >> 16) & 0xFF;
					// Takes the maximum of the nine red bytes. The order of the nested Math.Max
					// calls does not matter, and the down value is folded in last.
					int maxR = Math.Max(Math.Max(Math.Max(Math.Max(centerR, upLeftR), Math.Max(upR, upRightR)), Math.Max(Math.Max(leftR, rightR), Math.Max(downLeftR, downRightR))), downR);
					// Green and blue use the same nine-way maximum, written as eight values plus a
					// final Math.Max with the down neighbour.
					int maxG = Math.Max(Math.Max(Math.Max(centerG, upLeftG), Math.Max(upG, upRightG)), Math.Max(Math.Max(leftG, rightG), Math.Max(downLeftG, downRightG)));
					maxG = Math.Max(maxG, downG);
					int maxB = Math.Max(Math.Max(Math.Max(centerB, upLeftB), Math.Max(upB, upRightB)), Math.Max(Math.Max(leftB, rightB), Math.Max(downLeftB, downRightB)));
					maxB = Math.Max(maxB, downB);
					// Each channel is at most 255, so the shifted bytes never overlap and + gives
					// the same value as a bitwise OR. Bits 24-31 of the stored value are always
					// zero.
					int result = (maxR << 16) + (maxG << 8) + maxB;
					pixels[i * mInWidth + j] = result;
				}
			}
		}

		/// <summary>
		/// Runs DilateRawChannel aTimes times in a row and leaves the final result in aOutBuffer.
		/// aInBuffer is read only by the first pass. aTmpLoopBuffer is used as scratch, and its
		/// in-use area is overwritten whenever aTimes is 2 or more. The two buffers are swapped on
		/// every pass because DilateRawChannel must not read the buffer it is writing.
		/// </summary>
		private static void DilateRawChannelLoop(ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutBuffer, ExclusiveNativeBuffer aTmpLoopBuffer, int aTimes)
		{
			// Zero or a negative count is rejected before any buffer is touched.
			if (aTimes < 1)
			{
				throw new ArgumentOutOfRangeException("aTimes", "Parameter aTimes must have a value of 1 or bigger");
			}
			// A single pass goes straight from input to output, and the scratch buffer is not
			// used.
			if (aTimes == 1)
			{
				DilateRawChannel(aInBuffer, aOutBuffer);
				return;
			}
			// writeToTmp is true when the first pass targets tmp; it is flipped after every pass so each
			// pass reads the buffer the previous one wrote.
			bool writeToTmp = aTimes % 2 == 0;
			// The parity rule makes the last pass always land in aOutBuffer. With aTimes = 2 the
			// passes run in→tmp, then tmp→out. With aTimes = 3 they run in→out, out→tmp, then
			// tmp→out.
			if (writeToTmp)
			{
				DilateRawChannel(aInBuffer, aTmpLoopBuffer);
			}
			else
			{
				DilateRawChannel(aInBuffer, aOutBuffer);
			}
			writeToTmp = !writeToTmp;
			// Pass 1 has already run above, so the counter starts at 2. Each iteration reads the
			// buffer the previous pass wrote and writes the other one.
			for (int i = 2; i <= aTimes; i++)
			{
				if (!writeToTmp)
				{
					// When writeToTmp is false, the previous pass wrote tmp, so this pass reads
					// tmp and writes the output.
					DilateRawChannel(aTmpLoopBuffer, aOutBuffer);
				}
				else
				{
					DilateRawChannel(aOutBuffer, aTmpLoopBuffer);
				}
				writeToTmp = !writeToTmp;
			}
		}

		/// <summary>
		/// Dilates the three channel buffers separately: aOutBuffer.R receives the dilation of
		/// aInBuffer.R, and likewise for G and B. Each channel is a plain grid of values here, not
		/// packed colour.
		/// </summary>
		public static void DilateRawRGBChannels(ExclusiveNativeBufferRGBTuple aInBuffer, ExclusiveNativeBufferRGBTuple aOutBuffer)
		{
			// Both tuples are checked before any channel is processed, so a null argument leaves
			// every output buffer unchanged.
			if (aInBuffer == null)
			{
				throw new ArgumentNullException("aInBuffer");
			}
			if (aOutBuffer == null)
			{
				throw new ArgumentNullException("aOutBuffer");
			}
			DilateRawChannel(aInBuffer.R, aOutBuffer.R);
			DilateRawChannel(aInBuffer.G, aOutBuffer.G);
			DilateRawChannel(aInBuffer.B, aOutBuffer.B);
		}

		/// <summary>
		/// Writes into aOutBuffer, for every in-use cell, the maximum of that cell and all of its
		/// eight neighbours that lie inside the in-use region. Whole int values are compared, so
		/// packed colours are not split into bytes. It needs at least two rows and two columns in
		/// use, because the edges and corners read index 1 and index RowsInUse-2. dst is indexed
		/// with the input's Width, so the output must have the same row layout. It must also be a
		/// different buffer, since src is read after dst cells are written.
		/// </summary>
		private unsafe static void DilateRawChannel(ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutBuffer)
		{
			IntPtr mInMemoryPtr = aInBuffer.MemoryPtr;
			IntPtr mOutMemoryPtr = aOutBuffer.MemoryPtr;
			int mInWidth = aInBuffer.Width;
			int rowsInUse = aInBuffer.RowsInUse;
			int columnsInUse = aInBuffer.ColumnsInUse;
			int* src = (int*)(void*)mInMemoryPtr;
			int* dst = (int*)(void*)mOutMemoryPtr;
			// The interior uses the full 3x3 window. Example: if a window holds 3, 9, 1, 4, 2, 8,
			// 0, 5 and 6, the result is 9.
			for (int i = 1; i < rowsInUse - 1; i++)
			{
				for (int j = 1; j < columnsInUse - 1; j++)
				{
					int center = src[i * mInWidth + j];
					int upLeft = src[(i - 1) * mInWidth + (j - 1)];
					int up = src[(i - 1) * mInWidth + j];
					int upRight = src[(i - 1) * mInWidth + (j + 1)];
					int left = src[i * mInWidth + (j - 1)];
					int right = src[i * mInWidth + (j + 1)];
					int downLeft = src[(i + 1) * mInWidth + (j - 1)];
					int down = src[(i + 1) * mInWidth + j];
					int downRight = src[(i + 1) * mInWidth + (j + 1)];
					int result = Math.Max(Math.Max(Math.Max(center, upLeft), Math.Max(up, upRight)), Math.Max(Math.Max(left, right), Math.Max(downLeft, downRight)));
					result = Math.Max(result, down);
					dst[i * mInWidth + j] = result;
				}
			}
			// The top row has no row above it, so each cell takes the maximum over six cells from
			// rows 0 and 1. Only columns 1 to ColumnsInUse-2 are done here; the corners come
			// later.
			for (int j = 1; j < columnsInUse - 1; j++)
			{
				int center = src[j];
				int left = src[j - 1];
				int right = src[j + 1];
				int downLeft = src[mInWidth + j - 1];
				int down = src[mInWidth + j];
				int downRight = src[mInWidth + j + 1];
				// down is passed twice, which leaves the maximum unchanged. All six cells of the
				// window are included.
				int result = Math.Max(Math.Max(Math.Max(center, left), Math.Max(right, downLeft)), Math.Max(Math.Max(downRight, down), down));
				dst[j] = result;
			}
			// The bottom row looks up to row RowsInUse-2. With only two rows in use, that is row
			// 0, so the top and bottom edges read the same two rows.
			for (int j = 1; j < columnsInUse - 1; j++)
			{
				int center = src[(rowsInUse - 1) * mInWidth + j];
				int upLeft = src[(rowsInUse - 2) * mInWidth + (j - 1)];
				int up = src[(rowsInUse - 2) * mInWidth + j];
				int upRight = src[(rowsInUse - 2) * mInWidth + (j + 1)];
				int left = src[(rowsInUse - 1) * mInWidth + (j - 1)];
				int right = src[(rowsInUse - 1) * mInWidth + (j + 1)];
				// right is passed twice; duplicates do not change a maximum.
				int result = Math.Max(Math.Max(Math.Max(center, upLeft), Math.Max(up, upRight)), Math.Max(Math.Max(left, right), right));
				dst[(rowsInUse - 1) * mInWidth + j] = result;
			}
			// In this loop j counts rows. The cell written is column 0 of row j, at index j *
			// Width, and its window uses columns 0 and 1 of rows j-1, j and j+1.
			for (int j = 1; j < rowsInUse - 1; j++)
			{
				int center = src[j * mInWidth];
				int up = src[(j - 1) * mInWidth];
				int upRight = src[(j - 1) * mInWidth + 1];
				int right = src[j * mInWidth + 1];
				int down = src[(j + 1) * mInWidth];
				int downRight = src[(j + 1) * mInWidth + 1];
				int result = Math.Max(Math.Max(Math.Max(center, down), Math.Max(up, upRight)), Math.Max(Math.Max(right, downRight), down));
				dst[j * mInWidth] = result;
			}
			// The right column is column ColumnsInUse-1, and its window takes the inner neighbours
			// from column ColumnsInUse-2.
			for (int j = 1; j < rowsInUse - 1; j++)
			{
				int center = src[j * mInWidth + columnsInUse - 1];
				int upLeft = src[(j - 1) * mInWidth + columnsInUse - 2];
				int up = src[(j - 1) * mInWidth + columnsInUse - 1];
				int left = src[j * mInWidth + columnsInUse - 2];
				int downLeft = src[(j + 1) * mInWidth + columnsInUse - 2];
				int down = src[(j + 1) * mInWidth + columnsInUse - 1];
				int result = Math.Max(Math.Max(Math.Max(center, upLeft), Math.Max(up, down)), Math.Max(Math.Max(left, downLeft), down));
				dst[j * mInWidth + columnsInUse - 1] = result;
			}
			// Each corner takes the maximum of a 2x2 block. The top-left corner uses cells (0,0),
			// (0,1), (1,0) and (1,1).
			int topLeft = *src;
			int topLeftRight = src[1];
			int topLeftDown = src[mInWidth];
			int topLeftDownRight = src[mInWidth + 1];
			int topLeftResult = Math.Max(Math.Max(topLeft, topLeftRight), Math.Max(topLeftDown, topLeftDownRight));
			*dst = topLeftResult;
			// The bottom-left corner uses column 0 and column 1 of rows RowsInUse-1 and
			// RowsInUse-2.
			int bottomLeft = src[(rowsInUse - 1) * mInWidth];
			int bottomLeftUp = src[(rowsInUse - 2) * mInWidth];
			int bottomLeftUpRight = src[(rowsInUse - 2) * mInWidth + 1];
			int bottomLeftRight = src[(rowsInUse - 1) * mInWidth + 1];
			int bottomLeftResult = Math.Max(Math.Max(bottomLeft, bottomLeftUp), Math.Max(bottomLeftRight, bottomLeftUpRight));
			dst[(rowsInUse - 1) * mInWidth] = bottomLeftResult;
			// The top-right corner uses rows 0 and 1 at columns ColumnsInUse-1 and ColumnsInUse-2.
			int topRight = src[columnsInUse - 1];
			int topRightLeft = src[columnsInUse - 2];
			int topRightDownLeft = src[mInWidth + columnsInUse - 2];
			int topRightDown = src[mInWidth + columnsInUse - 1];
			int topRightResult = Math.Max(Math.Max(topRight, topRightLeft), Math.Max(topRightDownLeft, topRightDown));
			dst[columnsInUse - 1] = topRightResult;
			int bottomRight = src[(rowsInUse - 1) * mInWidth + columnsInUse - 1];
			int bottomRightUpLeft = src[(rowsInUse - 2) * mInWidth + columnsInUse - 2];
			int bottomRightUp = src[(rowsInUse - 2) * mInWidth + columnsInUse - 1];
			int bottomRightLeft = src[(rowsInUse - 1) * mInWidth + columnsInUse - 2];
			int bottomRightResult = Math.Max(Math.Max(bottomRight, bottomRightUpLeft), Math.Max(bottomRightUp, bottomRightLeft));
			dst[(rowsInUse - 1) * mInWidth + columnsInUse - 1] = bottomRightResult;

			// The interior, the four edges and the four corners together cover every in-use cell
			// exactly once. After these counts are copied, aOutBuffer describes a region that
			// holds only values from this pass.
			aOutBuffer.RowsInUse = aInBuffer.RowsInUse;
			aOutBuffer.ColumnsInUse = aInBuffer.ColumnsInUse;
		}

		/// <summary>
		/// Allocates the output with CloneEmpty, fills it through the two-buffer overload and
		/// returns it. The caller owns the new buffer.
		/// </summary>
		private static ExclusiveNativeBuffer DilateRawChannel(ExclusiveNativeBuffer aInBuffer)
		{
			ExclusiveNativeBuffer exclusiveNativeBuffer = aInBuffer.CloneEmpty();
			DilateRawChannel(aInBuffer, exclusiveNativeBuffer);
			return exclusiveNativeBuffer;
		}

		/// <summary>
		/// Erodes packed colour cells in place. It mirrors Dilate, but keeps the smallest blue,
		/// green and red byte of each 3x3 window, and again leaves the outermost in-use rows and
		/// columns unvisited.
		/// </summary>
		private unsafe static void Erode(ExclusiveNativeBuffer aInBuffer)
		{
			IntPtr mInMemoryPtr = aInBuffer.MemoryPtr;
			int mInWidth = aInBuffer.Width;
			int rowsInUse = aInBuffer.RowsInUse;
			int columnsInUse = aInBuffer.ColumnsInUse;
			int* pixels = (int*)(void*)mInMemoryPtr;
			// The loop bounds keep every neighbour inside the in-use region, as in Dilate.
			for (int i = 1; i < rowsInUse - 1; i++)
			{
				for (int j = 1; j < columnsInUse - 1; j++)
				{
					int pixel = pixels[i * mInWidth + j];
					int centerB = pixel & 0xFF;
					int centerG = (pixel >> 8) & 0xFF;
					int centerR = (pixel >> 16) & 0xFF;
					pixel = pixels[(i - 1) * mInWidth + (j - 1)];
					int upLeftB = pixel & 0xFF;
					int upLeftG = (pixel >> 8) & 0xFF;
					int upLeftR = (pixel >> 16) & 0xFF;
					pixel = pixels[(i - 1) * mInWidth + j];
					int upB = pixel & 0xFF;
					int upG = (pixel >> 8) & 0xFF;
					int upR = (pixel >> 16) & 0xFF;
					pixel = pixels[(i - 1) * mInWidth + (j + 1)];
					int upRightB = pixel & 0xFF;
					int upRightG = (pixel >> 8) & 0xFF;
					int upRightR = (pixel >> 16) & 0xFF;
					pixel = pixels[i * mInWidth + (j - 1)];
					int leftB = pixel & 0xFF;
					int leftG = (pixel >> 8) & 0xFF;
					int leftR = (pixel >> 16) & 0xFF;
					pixel = pixels[i * mInWidth + (j + 1)];
					int rightB = pixel & 0xFF;
					int rightG = (pixel >> 8) & 0xFF;
					int rightR = (pixel >> 16) & 0xFF;
					pixel = pixels[(i + 1) * mInWidth + (j - 1)];
					int downLeftB = pixel & 0xFF;
					int downLeftG = (pixel >> 8) & 0xFF;
					int downLeftR = (pixel >> 16) & 0xFF;
					pixel = pixels[(i + 1) * mInWidth + j];
					int downB = pixel & 0xFF;
					int downG = (pixel >> 8) & 0xFF;
					int downR = (pixel >> 16) & 0xFF;
					pixel = pixels[(i + 1) * mInWidth + (j + 1)];
					int downRightB = pixel & 0xFF;
					int downRightG = (pixel >> 8) & 0xFF;
					int downRightR = (pixel >> 16) & 0xFF;
					// Per-channel minimum. For example, if the nine red bytes are 200, 180, 190,
					// 210, 220, 185, 195, 205 and 175, red becomes 175.
					int minR = Math.Min(Math.Min(Math.Min(Math.Min(centerR, upLeftR), Math.Min(upR, upRightR)), Math.Min(Math.Min(leftR, rightR), Math.Min(downLeftR, downRightR))), downR);
					int minG = Math.Min(Math.Min(Math.Min(centerG, upLeftG), Math.Min(upG, upRightG)), Math.Min(Math.Min(leftG, rightG), Math.Min(downLeftG, downRightG)));
					minG = Math.Min(minG, downG);
					int minB = Math.Min(Math.Min(Math.Min(centerB, upLeftB), Math.Min(upB, upRightB)), Math.Min(Math.Min(leftB, rightB), Math.Min(downLeftB, downRightB)));
					minB = Math.Min(minB, downB);
					// Each minimum is at most 255, so the repacked channels do not overlap, and
					// bits 24-31 come out zero.
					int result = (minR << 16) + (minG << 8) + minB;
					pixels[i * mInWidth + j] = result;
				}
			}
		}

		/// <summary>
		/// Repeats ErodeRawChannel aTimes times and alternates between aOutBuffer and
		/// aTmpLoopBuffer, so no pass reads the buffer it writes. With aTimes = 4 the passes run
		/// in→tmp, tmp→out, out→tmp, then tmp→out, ending in aOutBuffer.
		/// </summary>
		private static void ErodeRawChannelLoop(ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutBuffer, ExclusiveNativeBuffer aTmpLoopBuffer, int aTimes)
		{
			// Counts below 1 throw before any buffer is read or written.
			if (aTimes < 1)
			{
				throw new ArgumentOutOfRangeException("aTimes", "Parameter aTimes must have a value of 1 or bigger");
			}
			if (aTimes == 1)
			{
				ErodeRawChannel(aInBuffer, aOutBuffer);
				return;
			}
			// An even count starts in the scratch buffer and an odd count starts in the output, so
			// that after the flips the last pass writes aOutBuffer.
			bool writeToTmp = aTimes % 2 == 0;
			if (writeToTmp)
			{
				ErodeRawChannel(aInBuffer, aTmpLoopBuffer);
			}
			else
			{
				ErodeRawChannel(aInBuffer, aOutBuffer);
			}
			writeToTmp = !writeToTmp;
			// The first pass is already done, so iterations 2 to aTimes each read the buffer the
			// previous pass filled.
			for (int i = 2; i <= aTimes; i++)
			{
				if (!writeToTmp)
				{
					ErodeRawChannel(aTmpLoopBuffer, aOutBuffer);
				}
				else
				{
					ErodeRawChannel(aOutBuffer, aTmpLoopBuffer);
				}
				writeToTmp = !writeToTmp;
			}
		}

		/// <summary>
		/// Erodes the R, G and B channel buffers independently, each into the matching component of
		/// aOutBuffer.
		/// </summary>
		public static void ErodeRawRGBChannels(ExclusiveNativeBufferRGBTuple aInBuffer, ExclusiveNativeBufferRGBTuple aOutBuffer)
		{
			// Nulls are rejected before any channel is eroded, so no output is partly written.
			if (aInBuffer == null)
			{
				throw new ArgumentNullException("aInBuffer");
			}
			if (aOutBuffer == null)
			{
				throw new ArgumentNullException("aOutBuffer");
			}
			ErodeRawChannel(aInBuffer.R, aOutBuffer.R);
			ErodeRawChannel(aInBuffer.G, aOutBuffer.G);
			ErodeRawChannel(aInBuffer.B, aOutBuffer.B);
		}

		/// <summary>
		/// The minimum counterpart of DilateRawChannel. Every in-use cell gets the smallest value
		/// among itself and its in-region neighbours, compared as whole ints. It has the same
		/// preconditions: at least two rows and two columns, an output distinct from the input, and
		/// the same Width layout as the input.
		/// </summary>
		private unsafe static void ErodeRawChannel(ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutBuffer)
		{
			IntPtr mInMemoryPtr = aInBuffer.MemoryPtr;
			IntPtr mOutMemoryPtr = aOutBuffer.MemoryPtr;
			int mInWidth = aInBuffer.Width;
			int rowsInUse = aInBuffer.RowsInUse;
			int columnsInUse = aInBuffer.ColumnsInUse;
			int* src = (int*)(void*)mInMemoryPtr;
			int* dst = (int*)(void*)mOutMemoryPtr;
			for (int i = 1; i < rowsInUse - 1; i++)
			{
				for (int j = 1; j < columnsInUse - 1; j++)
				{
					int center = src[i * mInWidth + j];
					int upLeft = src[(i - 1) * mInWidth + (j - 1)];
					int up = src[(i - 1) * mInWidth + j];
					int upRight = src[(i - 1) * mInWidth + (j + 1)];
					int left = src[i * mInWidth + (j - 1)];
					int right = src[i * mInWidth + (j + 1)];
					int downLeft = src[(i + 1) * mInWidth + (j - 1)];
					int down = src[(i + 1) * mInWidth + j];
					int downRight = src[(i + 1) * mInWidth + (j + 1)];
					// A nine-way minimum. The grouping of the Math.Min calls does not affect the
					// result.
					int result = Math.Min(Math.Min(Math.Min(center, upLeft), Math.Min(up, upRight)), Math.Min(Math.Min(left, right), Math.Min(downLeft, downRight)));
					result = Math.Min(result, down);
					dst[i * mInWidth + j] = result;
				}
			}
			// The top edge uses six cells from rows 0 and 1. down appears twice, which leaves the
			// minimum unchanged.
			for (int j = 1; j < columnsInUse - 1; j++)
			{
				int center = src[j];
				int left = src[j - 1];
				int right = src[j + 1];
				int downLeft = src[mInWidth + j - 1];
				int down = src[mInWidth + j];
				int downRight = src[mInWidth + j + 1];
				int result = Math.Min(Math.Min(Math.Min(center, left), Math.Min(right, downLeft)), Math.Min(Math.Min(downRight, down), down));
				dst[j] = result;
			}
			// The bottom edge uses the cell's own row plus row RowsInUse-2 above it.
			for (int j = 1; j < columnsInUse - 1; j++)
			{
				int center = src[(rowsInUse - 1) * mInWidth + j];
				int upLeft = src[(rowsInUse - 2) * mInWidth + (j - 1)];
				int up = src[(rowsInUse - 2) * mInWidth + j];
				int upRight = src[(rowsInUse - 2) * mInWidth + (j + 1)];
				int left = src[(rowsInUse - 1) * mInWidth + (j - 1)];
				int right = src[(rowsInUse - 1) * mInWidth + (j + 1)];
				int result = Math.Min(Math.Min(Math.Min(center, upLeft), Math.Min(up, upRight)), Math.Min(Math.Min(left, right), right));
				dst[(rowsInUse - 1) * mInWidth + j] = result;
			}
			// j counts rows here. The written cell is column 0, and the window spans columns 0 and
			// 1.
			for (int j = 1; j < rowsInUse - 1; j++)
			{
				int center = src[j * mInWidth];
				int up = src[(j - 1) * mInWidth];
				int upRight = src[(j - 1) * mInWidth + 1];
				int right = src[j * mInWidth + 1];
				int down = src[(j + 1) * mInWidth];
				int downRight = src[(j + 1) * mInWidth + 1];
				int result = Math.Min(Math.Min(Math.Min(center, down), Math.Min(up, upRight)), Math.Min(Math.Min(right, downRight), down));
				dst[j * mInWidth] = result;
			}
			// The right edge uses column ColumnsInUse-1 and its inner neighbour column
			// ColumnsInUse-2.
			for (int j = 1; j < rowsInUse - 1; j++)
			{
				int center = src[j * mInWidth + columnsInUse - 1];
				int upLeft = src[(j - 1) * mInWidth + columnsInUse - 2];
				int up = src[(j - 1) * mInWidth + columnsInUse - 1];
				int left = src[j * mInWidth + columnsInUse - 2];
				int downLeft = src[(j + 1) * mInWidth + columnsInUse - 2];
				int down = src[(j + 1) * mInWidth + columnsInUse - 1];
				int result = Math.Min(Math.Min(Math.Min(center, upLeft), Math.Min(up, down)), Math.Min(Math.Min(left, downLeft), down));
				dst[j * mInWidth + columnsInUse - 1] = result;
			}
			// Each of the four corners takes the minimum of its 2x2 block.
			int topLeft = *src;
			int topLeftRight = src[1];
			int topLeftDown = src[mInWidth];
			int topLeftDownRight = src[mInWidth + 1];
			int topLeftResult = Math.Min(Math.Min(topLeft, topLeftRight), Math.Min(topLeftDown, topLeftDownRight));
			*dst = topLeftResult;
			int bottomLeft = src[(rowsInUse - 1) * mInWidth];
			int bottomLeftUp = src[(rowsInUse - 2) * mInWidth];
			int bottomLeftUpRight = src[(rowsInUse - 2) * mInWidth + 1];
			int bottomLeftRight = src[(rowsInUse - 1) * mInWidth + 1];
			int bottomLeftResult = Math.Min(Math.Min(bottomLeft, bottomLeftUp), Math.Min(bottomLeftRight, bottomLeftUpRight));
			dst[(rowsInUse - 1) * mInWidth] = bottomLeftResult;
			int topRight = src[columnsInUse - 1];
			int topRightLeft = src[columnsInUse - 2];
			int topRightDownLeft = src[mInWidth + columnsInUse - 2];
			int topRightDown = src[mInWidth + columnsInUse - 1];
			int topRightResult = Math.Min(Math.Min(topRight, topRightLeft), Math.Min(topRightDownLeft, topRightDown));
			dst[columnsInUse - 1] = topRightResult;
			int bottomRight = src[(rowsInUse - 1) * mInWidth + columnsInUse - 1];
			int bottomRightUpLeft = src[(rowsInUse - 2) * mInWidth + columnsInUse - 2];
			int bottomRightUp = src[(rowsInUse - 2) * mInWidth + columnsInUse - 1];
			int bottomRightLeft = src[(rowsInUse - 1) * mInWidth + columnsInUse - 2];
			int bottomRightResult = Math.Min(Math.Min(bottomRight, bottomRightUpLeft), Math.Min(bottomRightUp, bottomRightLeft));
			dst[(rowsInUse - 1) * mInWidth + columnsInUse - 1] = bottomRightResult;

			// The counts are copied last, after every in-use cell of the output has been written
			// once.
			aOutBuffer.RowsInUse = aInBuffer.RowsInUse;
			aOutBuffer.ColumnsInUse = aInBuffer.ColumnsInUse;
		}

		/// <summary>
		/// Returns a new buffer from CloneEmpty that holds the erosion of aInBuffer. The caller
		/// owns it.
		/// </summary>
		private static ExclusiveNativeBuffer ErodeRawChannel(ExclusiveNativeBuffer aInBuffer)
		{
			ExclusiveNativeBuffer exclusiveNativeBuffer = aInBuffer.CloneEmpty();
			ErodeRawChannel(aInBuffer, exclusiveNativeBuffer);
			return exclusiveNativeBuffer;
		}

		/// <summary>
		/// Box-averages each of the three channel buffers into the matching component of
		/// aOutBuffer, one channel after another.
		/// </summary>
		public static void AverageRawChannel(ExclusiveNativeBufferRGBTuple aInBuffer, ExclusiveNativeBufferRGBTuple aOutBuffer)
		{
			// Both tuples are checked first, so a null argument leaves all outputs untouched.
			if (aInBuffer == null)
			{
				throw new ArgumentNullException("aInBuffer");
			}
			if (aOutBuffer == null)
			{
				throw new ArgumentNullException("aOutBuffer");
			}
			AverageRawChannel(aInBuffer.R, aOutBuffer.R);
			AverageRawChannel(aInBuffer.G, aOutBuffer.G);
			AverageRawChannel(aInBuffer.B, aOutBuffer.B);
		}

		/// <summary>
		/// Writes into each in-use cell the integer mean of the cells summed for it. Interior cells
		/// divide a nine-cell sum by 9, edges a six-cell sum by 6, and corners a four-cell sum by
		/// 4. Each divisor matches the number of cells summed, so border results are averages of
		/// real cells only. Whole int values are averaged without splitting them into bytes. The
		/// preconditions are the same as the max and min filters.
		/// </summary>
		private unsafe static void AverageRawChannel(ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutBuffer)
		{
			IntPtr mInMemoryPtr = aInBuffer.MemoryPtr;
			IntPtr mOutMemoryPtr = aOutBuffer.MemoryPtr;
			int mInWidth = aInBuffer.Width;
			int rowsInUse = aInBuffer.RowsInUse;
			int columnsInUse = aInBuffer.ColumnsInUse;
			int* src = (int*)(void*)mInMemoryPtr;
			int* dst = (int*)(void*)mOutMemoryPtr;
			for (int i = 1; i < rowsInUse - 1; i++)
			{
				for (int j = 1; j < columnsInUse - 1; j++)
				{
					int sum = src[i * mInWidth + j];
					sum += src[(i - 1) * mInWidth + (j - 1)];
					sum += src[(i - 1) * mInWidth + j];
					sum += src[(i - 1) * mInWidth + (j + 1)];
					sum += src[i * mInWidth + (j - 1)];
					sum += src[i * mInWidth + (j + 1)];
					sum += src[(i + 1) * mInWidth + (j - 1)];
					sum += src[(i + 1) * mInWidth + j];
					sum += src[(i + 1) * mInWidth + (j + 1)];
					// C# integer division truncates. Values 1 to 9 sum to 45 and give 5; a sum of
					// 53 also gives 5.
					sum /= 9;
					dst[i * mInWidth + j] = sum;
				}
			}
			for (int j = 1; j < columnsInUse - 1; j++)
			{
				int sum = src[j];
				sum += src[j - 1];
				sum += src[j + 1];
				sum += src[mInWidth + j - 1];
				sum += src[mInWidth + j];
				sum += src[mInWidth + j + 1];
				// For the top edge, six cells from rows 0 and 1 are summed. For example, 6, 6, 6,
				// 6, 6 and 7 sum to 37, and 37 / 6 gives 6.
				sum /= 6;
				dst[j] = sum;
			}
			for (int j = 1; j < columnsInUse - 1; j++)
			{
				int sum = src[(rowsInUse - 1) * mInWidth + j];
				sum += src[(rowsInUse - 2) * mInWidth + (j - 1)];
				sum += src[(rowsInUse - 2) * mInWidth + j];
				sum += src[(rowsInUse - 2) * mInWidth + (j + 1)];
				sum += src[(rowsInUse - 1) * mInWidth + (j - 1)];
				sum += src[(rowsInUse - 1) * mInWidth + (j + 1)];
				// The bottom edge sums the cell, its left and right neighbours, and the three
				// cells of row RowsInUse-2.
				sum /= 6;
				dst[(rowsInUse - 1) * mInWidth + j] = sum;
			}
			// j counts rows. The sum covers columns 0 and 1 of rows j-1, j and j+1.
			for (int j = 1; j < rowsInUse - 1; j++)
			{
				int sum = src[j * mInWidth];
				sum += src[(j - 1) * mInWidth];
				sum += src[(j - 1) * mInWidth + 1];
				sum += src[j * mInWidth + 1];
				sum += src[(j + 1) * mInWidth];
				sum += src[(j + 1) * mInWidth + 1];
				sum /= 6;
				dst[j * mInWidth] = sum;
			}
			// The right edge sums columns ColumnsInUse-1 and ColumnsInUse-2 of three adjacent
			// rows.
			for (int j = 1; j < rowsInUse - 1; j++)
			{
				int sum = src[j * mInWidth + columnsInUse - 1];
				sum += src[(j - 1) * mInWidth + columnsInUse - 2];
				sum += src[(j - 1) * mInWidth + columnsInUse - 1];
				sum += src[j * mInWidth + columnsInUse - 2];
				sum += src[(j + 1) * mInWidth + columnsInUse - 2];
				sum += src[(j + 1) * mInWidth + columnsInUse - 1];
				sum /= 6;
				dst[j * mInWidth + columnsInUse - 1] = sum;
			}
			int topLeftSum = *src;
			topLeftSum += src[1];
			topLeftSum += src[mInWidth];
			topLeftSum += src[mInWidth + 1];
			// Corners average a 2x2 block. For example, 10, 11, 12 and 13 sum to 46, and 46 / 4
			// gives 11.
			topLeftSum /= 4;
			*dst = topLeftSum;
			int bottomLeftSum = src[(rowsInUse - 1) * mInWidth];
			bottomLeftSum += src[(rowsInUse - 2) * mInWidth];
			bottomLeftSum += src[(rowsInUse - 2) * mInWidth + 1];
			bottomLeftSum += src[(rowsInUse - 1) * mInWidth + 1];
			bottomLeftSum /= 4;
			dst[(rowsInUse - 1) * mInWidth] = bottomLeftSum;
			int topRightSum = src[columnsInUse - 1];
			topRightSum += src[columnsInUse - 2];
			topRightSum += src[mInWidth + columnsInUse - 2];
			topRightSum += src[mInWidth + columnsInUse - 1];
			topRightSum /= 4;
			dst[columnsInUse - 1] = topRightSum;
			int bottomRightSum = src[(rowsInUse - 1) * mInWidth + columnsInUse - 1];
			bottomRightSum += src[(rowsInUse - 2) * mInWidth + columnsInUse - 2];
			bottomRightSum += src[(rowsInUse - 2) * mInWidth + columnsInUse - 1];
			bottomRightSum += src[(rowsInUse - 1) * mInWidth + columnsInUse - 2];
			bottomRightSum /= 4;
			dst[(rowsInUse - 1) * mInWidth + columnsInUse - 1] = bottomRightSum;

			// The output's in-use counts are set to match the region just written.
			aOutBuffer.RowsInUse = aInBuffer.RowsInUse;
			aOutBuffer.ColumnsInUse = aInBuffer.ColumnsInUse;
		}

		/// <summary>
		/// Averages nine packed colour cells channel by channel. Blue, green and red bytes are
		/// summed separately, so a carry can never spill from one channel into the next. Each sum
		/// is at most 9 * 255 = 2295, which easily fits an int. Because the sum is
		/// order-independent, the callers' argument order does not matter.
		/// </summary>
		private static int SeparatedAverage9(int val1, int val2, int val3, int val4, int val5, int val6, int val7, int val8, int val9)
		{
			int initial = 0;
			int sumG = 0;
			int sumR = 0;
			// initial is 0, so sumB simply starts at the first cell's blue byte.
			int sumB = initial + (val1 & 0xFF);
			sumG += (val1 >> 8) & 0xFF;
			sumR += (val1 >> 16) & 0xFF;
			sumB += val2 & 0xFF;
			sumG += (val2 >> 8) & 0xFF;
			sumR += (val2 >> 16) & 0xFF;
			sumB += val3 & 0xFF;
			sumG += (val3 >> 8) & 0xFF;
			sumR += (val3 >> 16) & 0xFF;
			sumB += val4 & 0xFF;
			sumG += (val4 >> 8) & 0xFF;
			sumR += (val4 >> 16) & 0xFF;
			sumB += val5 & 0xFF;
			sumG += (val5 >> 8) & 0xFF;
			sumR += (val5 >> 16) & 0xFF;
			sumB += val6 & 0xFF;
			sumG += (val6 >> 8) & 0xFF;
			sumR += (val6 >> 16) & 0xFF;
			sumB += val7 & 0xFF;
			sumG += (val7 >> 8) & 0xFF;
			sumR += (val7 >> 16) & 0xFF;
			sumB += val8 & 0xFF;
			sumG += (val8 >> 8) & 0xFF;
			sumR += (val8 >> 16) & 0xFF;
			sumB += val9 & 0xFF;
			sumG += (val9 >> 8) & 0xFF;
			sumR += (val9 >> 16) & 0xFF;
			// Truncating division. For example, blue bytes 10, 20, 30, 40, 50, 60, 70, 80 and 90
			// sum to 450 and average to 50.
			sumB /= 9;
			sumG /= 9;
			sumR /= 9;
			// Each average is at most 255, so the masks keep every channel whole. Bits 24-31 of
			// the result are always zero.
			return (sumB & 0xFF) + ((sumG << 8) & 0xFF00) + ((sumR << 16) & 0xFF0000);
		}

		/// <summary>
		/// The same per-channel nine-cell mean for uint cells. The blue sum is kept in an int and
		/// cast before dividing; it is never negative, so the quotient equals the int version's.
		/// Shifts on uint are logical, and the &amp; 0xFF masks drop bits 24-31 of each input.
		/// </summary>
		private static uint SeparatedAverage9u(uint val1, uint val2, uint val3, uint val4, uint val5, uint val6, uint val7, uint val8, uint val9)
		{
			int initial = 0;
			uint sumG = 0u;
			uint sumR = 0u;
			int sumB = initial + ((int)val1 & 0xFF);
			sumG += (val1 >> 8) & 0xFF;
			sumR += (val1 >> 16) & 0xFF;
			sumB += (int)val2 & 0xFF;
			sumG += (val2 >> 8) & 0xFF;
			sumR += (val2 >> 16) & 0xFF;
			sumB += (int)val3 & 0xFF;
			sumG += (val3 >> 8) & 0xFF;
			sumR += (val3 >> 16) & 0xFF;
			sumB += (int)val4 & 0xFF;
			sumG += (val4 >> 8) & 0xFF;
			sumR += (val4 >> 16) & 0xFF;
			sumB += (int)val5 & 0xFF;
			sumG += (val5 >> 8) & 0xFF;
			sumR += (val5 >> 16) & 0xFF;
			sumB += (int)val6 & 0xFF;
			sumG += (val6 >> 8) & 0xFF;
			sumR += (val6 >> 16) & 0xFF;
			sumB += (int)val7 & 0xFF;
			sumG += (val7 >> 8) & 0xFF;
			sumR += (val7 >> 16) & 0xFF;
			sumB += (int)val8 & 0xFF;
			sumG += (val8 >> 8) & 0xFF;
			sumR += (val8 >> 16) & 0xFF;
			sumB += (int)val9 & 0xFF;
			sumG += (val9 >> 8) & 0xFF;
			sumR += (val9 >> 16) & 0xFF;
			// The blue sum is at most 2295, so the cast to uint keeps its value.
			uint averageB = (uint)sumB / 9u;
			sumG /= 9u;
			sumR /= 9u;
			// Each average fits in eight bits, so the masks keep it whole, and the top byte of the
			// returned value is zero.
			return (averageB & 0xFFu) + ((sumG << 8) & 0xFF00) + ((sumR << 16) & 0xFF0000);
		}

		/// <summary>
		/// A per-channel mean of six packed cells, used for the edge windows. Each sum is at most 6
		/// * 255 = 1530.
		/// </summary>
		private static int SeparatedAverage6(int val1, int val2, int val3, int val4, int val5, int val6)
		{
			int initial = 0;
			int sumG = 0;
			int sumR = 0;
			int sumB = initial + (val1 & 0xFF);
			sumG += (val1 >> 8) & 0xFF;
			sumR += (val1 >> 16) & 0xFF;
			sumB += val2 & 0xFF;
			sumG += (val2 >> 8) & 0xFF;
			sumR += (val2 >> 16) & 0xFF;
			sumB += val3 & 0xFF;
			sumG += (val3 >> 8) & 0xFF;
			sumR += (val3 >> 16) & 0xFF;
			sumB += val4 & 0xFF;
			sumG += (val4 >> 8) & 0xFF;
			sumR += (val4 >> 16) & 0xFF;
			sumB += val5 & 0xFF;
			sumG += (val5 >> 8) & 0xFF;
			sumR += (val5 >> 16) & 0xFF;
			sumB += val6 & 0xFF;
			sumG += (val6 >> 8) & 0xFF;
			sumR += (val6 >> 16) & 0xFF;
			// For example, green bytes 100, 100, 100, 100, 100 and 105 sum to 605, and 605 / 6
			// gives 100.
			sumB /= 6;
			sumG /= 6;
			sumR /= 6;
			return (sumB & 0xFF) + ((sumG << 8) & 0xFF00) + ((sumR << 16) & 0xFF0000);
		}

		/// <summary>
		/// The uint form of the six-cell per-channel mean, with blue summed in an int that is never
		/// negative before the unsigned division.
		/// </summary>
		private static uint SeparatedAverage6u(uint val1, uint val2, uint val3, uint val4, uint val5, uint val6)
		{
			int initial = 0;
			uint sumG = 0u;
			uint sumR = 0u;
			int sumB = initial + ((int)val1 & 0xFF);
			sumG += (val1 >> 8) & 0xFF;
			sumR += (val1 >> 16) & 0xFF;
			sumB += (int)val2 & 0xFF;
			sumG += (val2 >> 8) & 0xFF;
			sumR += (val2 >> 16) & 0xFF;
			sumB += (int)val3 & 0xFF;
			sumG += (val3 >> 8) & 0xFF;
			sumR += (val3 >> 16) & 0xFF;
			sumB += (int)val4 & 0xFF;
			sumG += (val4 >> 8) & 0xFF;
			sumR += (val4 >> 16) & 0xFF;
			sumB += (int)val5 & 0xFF;
			sumG += (val5 >> 8) & 0xFF;
			sumR += (val5 >> 16) & 0xFF;
			sumB += (int)val6 & 0xFF;
			sumG += (val6 >> 8) & 0xFF;
			sumR += (val6 >> 16) & 0xFF;
			uint averageB = (uint)sumB / 6u;
			sumG /= 6u;
			sumR /= 6u;
			return (averageB & 0xFFu) + ((sumG << 8) & 0xFF00) + ((sumR << 16) & 0xFF0000);
		}

		/// <summary>
		/// A per-channel mean of four packed cells, used for the corners. For example, blue bytes
		/// 10, 11, 12 and 13 sum to 46 and give 11.
		/// </summary>
		private static int SeparatedAverage4(int val1, int val2, int val3, int val4)
		{
			int initial = 0;
			int sumG = 0;
			int sumR = 0;
			int sumB = initial + (val1 & 0xFF);
			sumG += (val1 >> 8) & 0xFF;
			sumR += (val1 >> 16) & 0xFF;
			sumB += val2 & 0xFF;
			sumG += (val2 >> 8) & 0xFF;
			sumR += (val2 >> 16) & 0xFF;
			sumB += val3 & 0xFF;
			sumG += (val3 >> 8) & 0xFF;
			sumR += (val3 >> 16) & 0xFF;
			sumB += val4 & 0xFF;
			sumG += (val4 >> 8) & 0xFF;
			sumR += (val4 >> 16) & 0xFF;
			sumB /= 4;
			sumG /= 4;
			sumR /= 4;
			return (sumB & 0xFF) + ((sumG << 8) & 0xFF00) + ((sumR << 16) & 0xFF0000);
		}

		/// <summary>
		/// The uint form of the four-cell per-channel mean. Each channel sum is at most 1020.
		/// </summary>
		private static uint SeparatedAverage4u(uint val1, uint val2, uint val3, uint val4)
		{
			int initial = 0;
			uint sumG = 0u;
			uint sumR = 0u;
			int sumB = initial + ((int)val1 & 0xFF);
			sumG += (val1 >> 8) & 0xFF;
			sumR += (val1 >> 16) & 0xFF;
			sumB += (int)val2 & 0xFF;
			sumG += (val2 >> 8) & 0xFF;
			sumR += (val2 >> 16) & 0xFF;
			sumB += (int)val3 & 0xFF;
			sumG += (val3 >> 8) & 0xFF;
			sumR += (val3 >> 16) & 0xFF;
			sumB += (int)val4 & 0xFF;
			sumG += (val4 >> 8) & 0xFF;
			sumR += (val4 >> 16) & 0xFF;
			uint averageB = (uint)sumB / 4u;
			sumG /= 4u;
			sumR /= 4u;
			return (averageB & 0xFFu) + ((sumG << 8) & 0xFF00) + ((sumR << 16) & 0xFF0000);
		}

		/// <summary>
		/// Computes the same nine-cell per-channel mean as SeparatedAverage9, then clears the
		/// lowest three bits of each channel, so every channel of the result is a multiple of 8.
		/// </summary>
		private static int SeparatedAverage9AndNot8(int val1, int val2, int val3, int val4, int val5, int val6, int val7, int val8, int val9)
		{
			int initial = 0;
			int sumG = 0;
			int sumR = 0;
			int sumB = initial + (val1 & 0xFF);
			sumG += (val1 >> 8) & 0xFF;
			sumR += (val1 >> 16) & 0xFF;
			sumB += val2 & 0xFF;
			sumG += (val2 >> 8) & 0xFF;
			sumR += (val2 >> 16) & 0xFF;
			sumB += val3 & 0xFF;
			sumG += (val3 >> 8) & 0xFF;
			sumR += (val3 >> 16) & 0xFF;
			sumB += val4 & 0xFF;
			sumG += (val4 >> 8) & 0xFF;
			sumR += (val4 >> 16) & 0xFF;
			sumB += val5 & 0xFF;
			sumG += (val5 >> 8) & 0xFF;
			sumR += (val5 >> 16) & 0xFF;
			sumB += val6 & 0xFF;
			sumG += (val6 >> 8) & 0xFF;
			sumR += (val6 >> 16) & 0xFF;
			sumB += val7 & 0xFF;
			sumG += (val7 >> 8) & 0xFF;
			sumR += (val7 >> 16) & 0xFF;
			sumB += val8 & 0xFF;
			sumG += (val8 >> 8) & 0xFF;
			sumR += (val8 >> 16) & 0xFF;
			sumB += val9 & 0xFF;
			sumG += (val9 >> 8) & 0xFF;
			sumR += (val9 >> 16) & 0xFF;
			sumB /= 9;
			sumG /= 9;
			sumR /= 9;
			// The mask 0xF8 keeps bits 3-7 of each byte. For example, 50 (0x32) becomes 48, 55
			// becomes 48, and 255 becomes 248.
			return (sumB & 0xF8) + ((sumG << 8) & 0xF800) + ((sumR << 16) & 0xF80000);
		}

		/// <summary>
		/// A six-cell per-channel mean with the low three bits of each channel cleared, used for
		/// the edge windows.
		/// </summary>
		private static int SeparatedAverage6AndNot8(int val1, int val2, int val3, int val4, int val5, int val6)
		{
			int initial = 0;
			int sumG = 0;
			int sumR = 0;
			int sumB = initial + (val1 & 0xFF);
			sumG += (val1 >> 8) & 0xFF;
			sumR += (val1 >> 16) & 0xFF;
			sumB += val2 & 0xFF;
			sumG += (val2 >> 8) & 0xFF;
			sumR += (val2 >> 16) & 0xFF;
			sumB += val3 & 0xFF;
			sumG += (val3 >> 8) & 0xFF;
			sumR += (val3 >> 16) & 0xFF;
			sumB += val4 & 0xFF;
			sumG += (val4 >> 8) & 0xFF;
			sumR += (val4 >> 16) & 0xFF;
			sumB += val5 & 0xFF;
			sumG += (val5 >> 8) & 0xFF;
			sumR += (val5 >> 16) & 0xFF;
			sumB += val6 & 0xFF;
			sumG += (val6 >> 8) & 0xFF;
			sumR += (val6 >> 16) & 0xFF;
			sumB /= 6;
			sumG /= 6;
			sumR /= 6;
			// The same 0xF8 masking as the nine-cell form. For example, an average of 7 becomes 0.
			return (sumB & 0xF8) + ((sumG << 8) & 0xF800) + ((sumR << 16) & 0xF80000);
		}

		/// <summary>
		/// A four-cell per-channel mean with the low three bits of each channel cleared, used for
		/// the corners.
		/// </summary>
		private static int SeparatedAverage4AndNot8(int val1, int val2, int val3, int val4)
		{
			int initial = 0;
			int sumG = 0;
			int sumR = 0;
			int sumB = initial + (val1 & 0xFF);
			sumG += (val1 >> 8) & 0xFF;
			sumR += (val1 >> 16) & 0xFF;
			sumB += val2 & 0xFF;
			sumG += (val2 >> 8) & 0xFF;
			sumR += (val2 >> 16) & 0xFF;
			sumB += val3 & 0xFF;
			sumG += (val3 >> 8) & 0xFF;
			sumR += (val3 >> 16) & 0xFF;
			sumB += val4 & 0xFF;
			sumG += (val4 >> 8) & 0xFF;
			sumR += (val4 >> 16) & 0xFF;
			sumB /= 4;
			sumG /= 4;
			sumR /= 4;
			return (sumB & 0xF8) + ((sumG << 8) & 0xF800) + ((sumR << 16) & 0xF80000);
		}

		/// <summary>
		/// Computes a per-channel box mean of packed colour cells from aInBuffer into aOutBuffer,
		/// leaving every channel a multiple of 8. It uses the same interior, edge and corner
		/// coverage, and the same preconditions, as AverageRawChannel.
		/// </summary>
		private unsafe static void AverageRawAndNot8Image(ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutBuffer)
		{
			IntPtr mInMemoryPtr = aInBuffer.MemoryPtr;
			IntPtr mOutMemoryPtr = aOutBuffer.MemoryPtr;
			int mInWidth = aInBuffer.Width;
			int rowsInUse = aInBuffer.RowsInUse;
			int columnsInUse = aInBuffer.ColumnsInUse;
			int row = 0;
			int* src = (int*)(void*)mInMemoryPtr;
			int* dst = (int*)(void*)mOutMemoryPtr;
			for (int i = 1; i < rowsInUse - 1; i++)
			{
				// row mirrors i in this loop, so upLeft's (row - 1) addresses the same row as (i -
				// 1).
				row = i;
				for (int j = 1; j < columnsInUse - 1; j++)
				{
					int center = src[i * mInWidth + j];
					int upLeft = src[(row - 1) * mInWidth + (j - 1)];
					int up = src[(i - 1) * mInWidth + j];
					int upRight = src[(i - 1) * mInWidth + (j + 1)];
					int left = src[i * mInWidth + (j - 1)];
					int right = src[i * mInWidth + (j + 1)];
					int downLeft = src[(i + 1) * mInWidth + (j - 1)];
					int down = src[(i + 1) * mInWidth + j];
					int downRight = src[(i + 1) * mInWidth + (j + 1)];
					// The argument order differs from the window layout, but the mean does not
					// depend on order.
					int result = SeparatedAverage9AndNot8(center, upLeft, up, upRight, left, right, downLeft, downRight, down);
					dst[i * mInWidth + j] = result;
				}
			}
			for (int j = 1; j < columnsInUse - 1; j++)
			{
				int center = src[j];
				int left = src[j - 1];
				int right = src[j + 1];
				int downLeft = src[mInWidth + j - 1];
				int down = src[mInWidth + j];
				int downRight = src[mInWidth + j + 1];
				// The six top-edge cells come from rows 0 and 1, and they are averaged with the
				// low channel bits cleared.
				int result = SeparatedAverage6AndNot8(center, left, right, downLeft, down, downRight);
				dst[j] = result;
			}
			for (int j = 1; j < columnsInUse - 1; j++)
			{
				int center = src[(rowsInUse - 1) * mInWidth + j];
				int upLeft = src[(rowsInUse - 2) * mInWidth + (j - 1)];
				int up = src[(rowsInUse - 2) * mInWidth + j];
				int upRight = src[(rowsInUse - 2) * mInWidth + (j + 1)];
				int left = src[(rowsInUse - 1) * mInWidth + (j - 1)];
				int right = src[(rowsInUse - 1) * mInWidth + (j + 1)];
				int result = SeparatedAverage6AndNot8(center, upLeft, up, upRight, left, right);
				dst[(rowsInUse - 1) * mInWidth + j] = result;
			}
			// row is reused as the loop variable for the left column. The written cell is column 0
			// of each middle row.
			for (row = 1; row < rowsInUse - 1; row++)
			{
				int center = src[row * mInWidth];
				int up = src[(row - 1) * mInWidth];
				int upRight = src[(row - 1) * mInWidth + 1];
				int right = src[row * mInWidth + 1];
				int down = src[(row + 1) * mInWidth];
				int downRight = src[(row + 1) * mInWidth + 1];
				int result = SeparatedAverage6AndNot8(center, up, upRight, right, down, downRight);
				dst[row * mInWidth] = result;
			}
			// For the right column, each window takes columns ColumnsInUse-1 and ColumnsInUse-2 of
			// three adjacent rows.
			for (row = 1; row < rowsInUse - 1; row++)
			{
				int center = src[row * mInWidth + columnsInUse - 1];
				int upLeft = src[(row - 1) * mInWidth + columnsInUse - 2];
				int up = src[(row - 1) * mInWidth + columnsInUse - 1];
				int left = src[row * mInWidth + columnsInUse - 2];
				int downLeft = src[(row + 1) * mInWidth + columnsInUse - 2];
				int down = src[(row + 1) * mInWidth + columnsInUse - 1];
				int result = SeparatedAverage6AndNot8(center, upLeft, up, left, downLeft, down);
				dst[row * mInWidth + columnsInUse - 1] = result;
			}
			int topLeft = *src;
			int topLeftRight = src[1];
			int topLeftDown = src[mInWidth];
			int topLeftDownRight = src[mInWidth + 1];
			// Each corner averages its 2x2 block through the four-cell masked helper.
			int topLeftResult = SeparatedAverage4AndNot8(topLeft, topLeftRight, topLeftDown, topLeftDownRight);
			*dst = topLeftResult;
			int bottomLeft = src[(rowsInUse - 1) * mInWidth];
			int bottomLeftUp = src[(rowsInUse - 2) * mInWidth];
			int bottomLeftUpRight = src[(rowsInUse - 2) * mInWidth + 1];
			int bottomLeftRight = src[(rowsInUse - 1) * mInWidth + 1];
			int bottomLeftResult = SeparatedAverage4AndNot8(bottomLeft, bottomLeftUp, bottomLeftUpRight, bottomLeftRight);
			dst[(rowsInUse - 1) * mInWidth] = bottomLeftResult;
			int topRight = src[columnsInUse - 1];
			int topRightLeft = src[columnsInUse - 2];
			int topRightDownLeft = src[mInWidth + columnsInUse - 2];
			int topRightDown = src[mInWidth + columnsInUse - 1];
			int topRightResult = SeparatedAverage4AndNot8(topRight, topRightLeft, topRightDownLeft, topRightDown);
			dst[columnsInUse - 1] = topRightResult;
			int bottomRight = src[(rowsInUse - 1) * mInWidth + columnsInUse - 1];
			int bottomRightUpLeft = src[(rowsInUse - 2) * mInWidth + columnsInUse - 2];
			int bottomRightUp = src[(rowsInUse - 2) * mInWidth + columnsInUse - 1];
			int bottomRightLeft = src[(rowsInUse - 1) * mInWidth + columnsInUse - 2];
			int bottomRightResult = SeparatedAverage4AndNot8(bottomRight, bottomRightUpLeft, bottomRightUp, bottomRightLeft);
			dst[(rowsInUse - 1) * mInWidth + columnsInUse - 1] = bottomRightResult;

			// The in-use counts are copied after every cell of the region has been written.
			aOutBuffer.RowsInUse = aInBuffer.RowsInUse;
			aOutBuffer.ColumnsInUse = aInBuffer.ColumnsInUse;
		}

		/// <summary>
		/// Computes a per-channel box mean of packed colour cells without any bit clearing. It uses
		/// nine-cell windows inside, six-cell windows on the edges and four-cell windows at the
		/// corners.
		/// </summary>
		private unsafe static void AverageRawImage(ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutBuffer)
		{
			IntPtr mInMemoryPtr = aInBuffer.MemoryPtr;
			IntPtr mOutMemoryPtr = aOutBuffer.MemoryPtr;
			int mInWidth = aInBuffer.Width;
			int rowsInUse = aInBuffer.RowsInUse;
			int columnsInUse = aInBuffer.ColumnsInUse;
			int* src = (int*)(void*)mInMemoryPtr;
			int* dst = (int*)(void*)mOutMemoryPtr;
			for (int i = 1; i < rowsInUse - 1; i++)
			{
				for (int j = 1; j < columnsInUse - 1; j++)
				{
					int center = src[i * mInWidth + j];
					int upLeft = src[(i - 1) * mInWidth + (j - 1)];
					int up = src[(i - 1) * mInWidth + j];
					int upRight = src[(i - 1) * mInWidth + (j + 1)];
					int left = src[i * mInWidth + (j - 1)];
					int right = src[i * mInWidth + (j + 1)];
					int downLeft = src[(i + 1) * mInWidth + (j - 1)];
					int down = src[(i + 1) * mInWidth + j];
					int downRight = src[(i + 1) * mInWidth + (j + 1)];
					// The blue, green and red bytes of the nine cells are averaged separately. The
					// result's top byte is zero.
					int result = SeparatedAverage9(center, upLeft, up, upRight, left, right, downLeft, downRight, down);
					dst[i * mInWidth + j] = result;
				}
			}
			for (int j = 1; j < columnsInUse - 1; j++)
			{
				int center = src[j];
				int left = src[j - 1];
				int right = src[j + 1];
				int downLeft = src[mInWidth + j - 1];
				int down = src[mInWidth + j];
				int downRight = src[mInWidth + j + 1];
				// The top-edge window has no row above it, so six cells are averaged per channel.
				int result = SeparatedAverage6(center, left, right, downLeft, down, downRight);
				dst[j] = result;
			}
			for (int j = 1; j < columnsInUse - 1; j++)
			{
				int center = src[(rowsInUse - 1) * mInWidth + j];
				int upLeft = src[(rowsInUse - 2) * mInWidth + (j - 1)];
				int up = src[(rowsInUse - 2) * mInWidth + j];
				int upRight = src[(rowsInUse - 2) * mInWidth + (j + 1)];
				int left = src[(rowsInUse - 1) * mInWidth + (j - 1)];
				int right = src[(rowsInUse - 1) * mInWidth + (j + 1)];
				int result = SeparatedAverage6(center, upLeft, up, upRight, left, right);
				dst[(rowsInUse - 1) * mInWidth + j] = result;
			}
			for (int j = 1; j < rowsInUse - 1; j++)
			{
				int center = src[j * mInWidth];
				int up = src[(j - 1) * mInWidth];
				int upRight = src[(j - 1) * mInWidth + 1];
				int right = src[j * mInWidth + 1];
				int down = src[(j + 1) * mInWidth];
				int downRight = src[(j + 1) * mInWidth + 1];
				// j counts rows. The left-column window uses columns 0 and 1.
				int result = SeparatedAverage6(center, up, upRight, right, down, downRight);
				dst[j * mInWidth] = result;
			}
			for (int j = 1; j < rowsInUse - 1; j++)
			{
				int center = src[j * mInWidth + columnsInUse - 1];
				int upLeft = src[(j - 1) * mInWidth + columnsInUse - 2];
				int up = src[(j - 1) * mInWidth + columnsInUse - 1];
				int left = src[j * mInWidth + columnsInUse - 2];
				int downLeft = src[(j + 1) * mInWidth + columnsInUse - 2];
				int down = src[(j + 1) * mInWidth + columnsInUse - 1];
				int result = SeparatedAverage6(center, upLeft, up, left, downLeft, down);
				dst[j * mInWidth + columnsInUse - 1] = result;
			}
			int topLeft = *src;
			int topLeftRight = src[1];
			int topLeftDown = src[mInWidth];
			int topLeftDownRight = src[mInWidth + 1];
			// Corner cells average four cells per channel.
			int topLeftResult = SeparatedAverage4(topLeft, topLeftRight, topLeftDown, topLeftDownRight);
			*dst = topLeftResult;
			int bottomLeft = src[(rowsInUse - 1) * mInWidth];
			int bottomLeftUp = src[(rowsInUse - 2) * mInWidth];
			int bottomLeftUpRight = src[(rowsInUse - 2) * mInWidth + 1];
			int bottomLeftRight = src[(rowsInUse - 1) * mInWidth + 1];
			int bottomLeftResult = SeparatedAverage4(bottomLeft, bottomLeftUp, bottomLeftUpRight, bottomLeftRight);
			dst[(rowsInUse - 1) * mInWidth] = bottomLeftResult;
			int topRight = src[columnsInUse - 1];
			int topRightLeft = src[columnsInUse - 2];
			int topRightDownLeft = src[mInWidth + columnsInUse - 2];
			int topRightDown = src[mInWidth + columnsInUse - 1];
			int topRightResult = SeparatedAverage4(topRight, topRightLeft, topRightDownLeft, topRightDown);
			dst[columnsInUse - 1] = topRightResult;
			int bottomRight = src[(rowsInUse - 1) * mInWidth + columnsInUse - 1];
			int bottomRightUpLeft = src[(rowsInUse - 2) * mInWidth + columnsInUse - 2];
			int bottomRightUp = src[(rowsInUse - 2) * mInWidth + columnsInUse - 1];
			int bottomRightLeft = src[(rowsInUse - 1) * mInWidth + columnsInUse - 2];
			int bottomRightResult = SeparatedAverage4(bottomRight, bottomRightUpLeft, bottomRightUp, bottomRightLeft);
			dst[(rowsInUse - 1) * mInWidth + columnsInUse - 1] = bottomRightResult;

			// The output's in-use counts are set to the input's, covering the region just filled.
			aOutBuffer.RowsInUse = aInBuffer.RowsInUse;
			aOutBuffer.ColumnsInUse = aInBuffer.ColumnsInUse;
		}

		/// <summary>
		/// Computes a per-channel box mean from a circular snapshot buffer into a plain buffer.
		/// Logical row r of the source is physical row (TopLine + r) &amp; CircularRowsMask, and
		/// reading starts aRegX cells into that row. The output is written unwrapped, with row r at
		/// stride * r, so dst is indexed with the snapshot's stride, not with aOutBuffer's Width.
		/// Windows are nine cells inside, six on the edges and four at the corners, with at least
		/// two rows and two columns needed.
		/// </summary>
		private unsafe static void AverageRawSnapshootImage(ExclusiveNativeSnapshotBuffer aInBuffer, ExclusiveNativeBuffer aOutBuffer, int aRegX)
		{
			IntPtr memoryPtr = aInBuffer.MemoryPtr;
			IntPtr mOutMemoryPtr = aOutBuffer.MemoryPtr;
			// Stride is in bytes, and >> 2 turns it into a count of 4-byte cells. For example, a
			// stride of 4096 bytes becomes 1024 cells.
			int stride = aInBuffer.Stride >> 2;
			int rowsInUse = aInBuffer.RowsInUse;
			int columnsInUse = aInBuffer.ColumnsInUse;
			// The mask maps logical rows onto the ring. With a mask of 7 and TopLine 6, logical
			// rows 0, 1 and 2 map to physical rows 6, 7 and 0.
			int rowsMask = (int)aInBuffer.CircularRowsMask;
			long topLine = aInBuffer.TopLine;
			uint* src = (uint*)(void*)memoryPtr;
			uint* dst = (uint*)(void*)mOutMemoryPtr;
			for (int row = 1; row < rowsInUse - 1; row++)
			{
				// The offset is computed in long, so stride * row is formed in 64-bit arithmetic.
				// It is a count of cells, and multiplying by 4 converts it to bytes for the
				// byte-pointer step, which lands on the same cell as src + lineOffset.
				long lineOffset = (long)stride * ((topLine + row) & (long)rowsMask) + (long)aRegX;
				uint* linePtr = (uint*)((byte*)src + lineOffset * 4);
				uint* upLinePtr = (uint*)((byte*)src + ((long)stride * ((topLine + row - 1) & (long)rowsMask) + (long)aRegX) * 4);
				uint* downLinePtr = (uint*)((byte*)src + ((long)stride * ((topLine + row + 1) & (long)rowsMask) + (long)aRegX) * 4);
				for (int column = 1; column < columnsInUse - 1; column++)
				{
					// pixelPtr points at the current column, so left and right are read at -1 and
					// +1 on the same wrapped row.
					uint* pixelPtr = linePtr + column;
					uint center = *pixelPtr;
					// Neighbours above and below are read from their own wrapped rows, so the
					// logically adjacent rows are used also at the wrap point of the ring.
					uint upLeft = upLinePtr[column - 1];
					uint up = upLinePtr[column];
					uint upRight = upLinePtr[column + 1];
					uint left = pixelPtr[-1];
					uint right = pixelPtr[1];
					uint downLeft = downLinePtr[column - 1];
					uint down = downLinePtr[column];
					uint downRight = downLinePtr[column + 1];
					uint result = SeparatedAverage9u(center, upLeft, up, upRight, left, right, downLeft, downRight, down);
					// The destination row is neither wrapped nor shifted by aRegX, so output row r
					// is always at stride * r.
					dst[stride * row + column] = result;
				}
			}
			// The top edge uses the wrapped position of logical row 0; the row below it is
			// wrapped on its own too, as is every neighbour row below.
			long offset = (long)stride * (topLine & rowsMask) + (long)aRegX;
			// rowPtr points at logical row 0 of the ring, offset by aRegX.
			uint* rowPtr = (uint*)((byte*)src + offset * 4);
			// downRowPtr points at logical row 1, which is the only neighbour row the top edge
			// has.
			uint* downRowPtr = (uint*)((byte*)src + ((long)stride * ((topLine + 1) & rowsMask) + (long)aRegX) * 4);
			for (int column = 1; column < columnsInUse - 1; column++)
			{
				uint center = rowPtr[column];
				uint left = rowPtr[column - 1];
				uint right = rowPtr[column + 1];
				uint downLeft = downRowPtr[column - 1];
				uint down = downRowPtr[column];
				uint downRight = downRowPtr[column + 1];
				// The top-edge window uses six cells from logical rows 0 and 1, averaged per
				// channel.
				uint result = SeparatedAverage6u(center, left, right, downLeft, down, downRight);
				dst[column] = result;
			}
			// The bottom edge uses the wrapped position of logical row rowsInUse - 1; the row
			// above it is wrapped on its own too.
			offset = (long)stride * ((rowsInUse - 1 + topLine) & rowsMask) + (long)aRegX;
			// rowPtr now points at logical row RowsInUse-1 of the ring.
			rowPtr = (uint*)((byte*)src + offset * 4);
			// upRowPtr points at logical row RowsInUse-2, the row above the bottom edge.
			uint* upRowPtr = (uint*)((byte*)src + ((long)stride * ((rowsInUse - 2 + topLine) & rowsMask) + (long)aRegX) * 4);
			for (int column = 1; column < columnsInUse - 1; column++)
			{
				uint center = rowPtr[column];
				uint upLeft = upRowPtr[column - 1];
				uint up = upRowPtr[column];
				uint upRight = upRowPtr[column + 1];
				uint left = rowPtr[column - 1];
				uint right = rowPtr[column + 1];
				uint result = SeparatedAverage6u(center, upLeft, up, upRight, left, right);
				// The bottom-edge result goes to unwrapped output row RowsInUse-1.
				dst[stride * (rowsInUse - 1) + column] = result;
			}
			for (int row = 1; row < rowsInUse - 1; row++)
			{
				// For the left column, all three row pointers are recomputed for each middle row,
				// because adjacent logical rows need not be adjacent in memory.
				offset = (long)stride * ((row + topLine) & rowsMask) + (long)aRegX;
				rowPtr = (uint*)((byte*)src + offset * 4);
				upRowPtr = (uint*)((byte*)src + ((long)stride * ((row - 1 + topLine) & rowsMask) + (long)aRegX) * 4);
				downRowPtr = (uint*)((byte*)src + ((long)stride * ((row + 1 + topLine) & rowsMask) + (long)aRegX) * 4);
				uint* edgePtr = rowPtr;
				uint center = edgePtr[0];
				uint up = upRowPtr[0];
				uint upRight = upRowPtr[1];
				uint right = edgePtr[1];
				uint down = downRowPtr[0];
				uint downRight = downRowPtr[1];
				uint result = SeparatedAverage6u(center, up, upRight, right, down, downRight);
				// The result goes to column 0 of unwrapped output row row.
				dst[stride * row] = result;
			}
			for (int row = 1; row < rowsInUse - 1; row++)
			{
				// The right column repeats the same per-row pointer recomputation.
				offset = (long)stride * ((row + topLine) & rowsMask) + (long)aRegX;
				rowPtr = (uint*)((byte*)src + offset * 4);
				upRowPtr = (uint*)((byte*)src + ((long)stride * ((row - 1 + topLine) & rowsMask) + (long)aRegX) * 4);
				downRowPtr = (uint*)((byte*)src + ((long)stride * ((row + 1 + topLine) & rowsMask) + (long)aRegX) * 4);
				// edgePtr points at the last in-use column, so edgePtr[-1] is column
				// ColumnsInUse-2.
				uint* edgePtr = rowPtr + (columnsInUse - 1);
				uint center = edgePtr[0];
				uint upLeft = upRowPtr[columnsInUse - 2];
				uint up = upRowPtr[columnsInUse - 1];
				uint left = edgePtr[-1];
				uint downLeft = downRowPtr[columnsInUse - 2];
				uint down = downRowPtr[columnsInUse - 1];
				uint result = SeparatedAverage6u(center, upLeft, up, left, downLeft, down);
				dst[stride * row + (columnsInUse - 1)] = result;
			}
			// For the corners, rowPtr is logical row 0, downRowPtr is logical row 1 and upRowPtr
			// is logical row RowsInUse-2. downRowPtr is reused for both top corners, and upRowPtr
			// for both bottom corners.
			offset = (long)stride * (topLine & rowsMask) + (long)aRegX;
			rowPtr = (uint*)((byte*)src + offset * 4);
			downRowPtr = (uint*)((byte*)src + ((long)stride * ((topLine + 1) & rowsMask) + (long)aRegX) * 4);
			upRowPtr = (uint*)((byte*)src + ((long)stride * ((rowsInUse - 2 + topLine) & rowsMask) + (long)aRegX) * 4);
			uint* topLeftPtr = rowPtr;
			uint topLeft = topLeftPtr[0];
			uint topLeftRight = topLeftPtr[1];
			uint topLeftDown = downRowPtr[0];
			uint topLeftDownRight = downRowPtr[1];
			uint topLeftResult = SeparatedAverage4u(topLeft, topLeftRight, topLeftDown, topLeftDownRight);
			*dst = topLeftResult;
			// rowPtr switches to logical row RowsInUse-1 for the bottom-left corner, which also
			// reads upRowPtr.
			offset = (long)stride * ((rowsInUse - 1 + topLine) & rowsMask) + (long)aRegX;
			rowPtr = (uint*)((byte*)src + offset * 4);
			uint* bottomLeftPtr = rowPtr;
			uint bottomLeft = bottomLeftPtr[0];
			uint bottomLeftUp = upRowPtr[0];
			uint bottomLeftUpRight = upRowPtr[1];
			uint bottomLeftRight = bottomLeftPtr[1];
			uint bottomLeftResult = SeparatedAverage4u(bottomLeft, bottomLeftUp, bottomLeftUpRight, bottomLeftRight);
			dst[stride * (rowsInUse - 1)] = bottomLeftResult;
			// rowPtr is recomputed back to logical row 0 for the top-right corner, which reads
			// downRowPtr for the cells below it.
			offset = (long)stride * (topLine & rowsMask) + (long)aRegX;
			rowPtr = (uint*)((byte*)src + offset * 4);
			uint* topRightPtr = rowPtr + columnsInUse - 1;
			uint topRight = topRightPtr[0];
			uint topRightLeft = topRightPtr[-1];
			uint topRightDownLeft = downRowPtr[columnsInUse - 2];
			uint topRightDown = downRowPtr[columnsInUse - 1];
			uint topRightResult = SeparatedAverage4u(topRight, topRightLeft, topRightDownLeft, topRightDown);
			dst[columnsInUse - 1] = topRightResult;
			// rowPtr moves to logical row RowsInUse-1 for the bottom-right corner, and upRowPtr
			// still points at logical row RowsInUse-2.
			offset = (long)stride * ((rowsInUse - 1 + topLine) & rowsMask) + (long)aRegX;
			rowPtr = (uint*)((byte*)src + offset * 4);
			uint* bottomRightPtr = rowPtr + columnsInUse - 1;
			uint bottomRight = bottomRightPtr[0];
			uint bottomRightUpLeft = upRowPtr[columnsInUse - 2];
			uint bottomRightUp = upRowPtr[columnsInUse - 1];
			uint bottomRightLeft = bottomRightPtr[-1];
			uint bottomRightResult = SeparatedAverage4u(bottomRight, bottomRightUpLeft, bottomRightUp, bottomRightLeft);
			// The bottom-right result is written at stride * (RowsInUse-1) + ColumnsInUse-1 in the
			// unwrapped output.
			dst[stride * (rowsInUse - 1) + (columnsInUse - 1)] = bottomRightResult;

			// The output takes the snapshot's in-use counts, which describe the region just
			// written.
			aOutBuffer.RowsInUse = aInBuffer.RowsInUse;
			aOutBuffer.ColumnsInUse = aInBuffer.ColumnsInUse;
		}

		/// <summary>
		/// Returns a new buffer from CloneEmpty filled with the box mean of aInBuffer, computed as
		/// whole int values by AverageRawChannel. The caller owns the returned buffer.
		/// </summary>
		private static ExclusiveNativeBuffer InterpolateRawChannel(ExclusiveNativeBuffer aInBuffer)
		{
			ExclusiveNativeBuffer exclusiveNativeBuffer = aInBuffer.CloneEmpty();
			AverageRawChannel(aInBuffer, exclusiveNativeBuffer);
			return exclusiveNativeBuffer;
		}
	}
}
