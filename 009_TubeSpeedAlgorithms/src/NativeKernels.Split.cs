using System;

namespace TubeSpeedAlgorithms
{
	/// <summary>
	/// The native kernels the nqAlgorithms and nqBlobFilter wrappers call, written in C# with plain
	/// loops (one loop serves the AVX2 and the plain variant). Conventions:
	/// - BGRA pixels are 32-bit words with blue in the lowest byte; 16-bit ("word") images hold
	///   four UInt16 per pixel in the same order.
	/// - A byte plane keeps pixel x of row y at plane + y * stride + x; the planes share the
	///   source stride unless a stride of their own is passed.
	/// - Signed byte planes hold value - 128 (the unsigned value with bit 7 flipped).
	/// - Grey is (redWeight * R + greenWeight * G + blueWeight * B + 128) >> 8 with 8.8 weights.
	/// - Snapshot forms read source row y at memory row (y + topLine) &amp; rowMask and source
	///   column x + xReg (kept inside the columns in use); their outputs are unwrapped.
	/// - Padded forms get the pointers two rows before the images and the row count plus four;
	///   these margin rows are neither read nor written.
	/// - Maps and masks: 0xFF where a condition holds, 0 elsewhere; any non-zero byte counts as set.
	/// </summary>
	internal static unsafe partial class NativeKernels
	{
		private const int MarginRows = 2;

		private static int s_NumberOfFeeds = 1;

		private static bool s_UseAvx2;

		private static bool s_Use24V8Erosion;

		public static int GetNumberOfFeeds()
		{
			return s_NumberOfFeeds;
		}

		public static void SetNumberOfFeeds(int numberOfFeeds)
		{
			s_NumberOfFeeds = numberOfFeeds;
		}

		public static bool GetUseAvx2()
		{
			return s_UseAvx2;
		}

		public static void SetUseAvx2(bool useAvx2)
		{
			s_UseAvx2 = useAvx2;
		}

		public static bool GetUse24V8Erosion()
		{
			return s_Use24V8Erosion;
		}

		public static void SetUse24V8Erosion(bool use24V8Erosion)
		{
			s_Use24V8Erosion = use24V8Erosion;
		}

		#region Helpers

		private static byte* Row(void* image, long y, long topLine, long rowMask, long stride)
		{
			return (byte*)image + ((y + topLine) & rowMask) * stride;
		}

		private static int Clamp(int v, int min, int max)
		{
			return v < min ? min : (v > max ? max : v);
		}

		private static uint SourcePixel(void* src, int x, int y, int columns, int stride, int topLine, int xReg, long rowMask)
		{
			return ((uint*)Row(src, y, topLine, rowMask, stride))[Clamp(x + xReg, 0, columns - 1)];
		}

		private static int Channel(uint bgra, int channel)
		{
			return (int)(bgra >> (8 * channel)) & 0xFF;
		}

		private static int Gray(uint bgra, short redWeight, short greenWeight, short blueWeight)
		{
			return Clamp((redWeight * Channel(bgra, 2) + greenWeight * Channel(bgra, 1) + blueWeight * Channel(bgra, 0) + 128) >> 8, 0, 255);
		}

		private static byte ToPlane(int value, bool signed)
		{
			return (byte)(signed ? value ^ 0x80 : value);
		}

		private static byte* Unpad(long ptr, int stride)
		{
			return ptr == 0 ? null : (byte*)ptr + MarginRows * stride;
		}

		#endregion

		#region Splits

		/// <summary>
		/// Writes the grey, red, green and blue planes that are not null.
		/// </summary>
		private static void Split(int columns, int rows, int stride, int topLine, int xReg, long rowMask, void* src, byte* gray, byte* red, byte* green, byte* blue, short redWeight, short greenWeight, short blueWeight, bool signed)
		{
			for (int y = 0; y < rows; y++)
			{
				long o = (long)y * stride;
				for (int x = 0; x < columns; x++)
				{
					uint p = SourcePixel(src, x, y, columns, stride, topLine, xReg, rowMask);
					if (gray != null)
						gray[o + x] = ToPlane(Gray(p, redWeight, greenWeight, blueWeight), signed);
					if (red != null)
						red[o + x] = ToPlane(Channel(p, 2), signed);
					if (green != null)
						green[o + x] = ToPlane(Channel(p, 1), signed);
					if (blue != null)
						blue[o + x] = ToPlane(Channel(p, 0), signed);
				}
			}
		}

		public static void FastBGRASplitToBGRUnsignedByte(int columns, int rows, int stride, long src, long red, long green, long blue)
		{
			Split(columns, rows - 2 * MarginRows, stride, 0, 0, -1, Unpad(src, stride), null, Unpad(red, stride), Unpad(green, stride), Unpad(blue, stride), 0, 0, 0, false);
		}

		public static void FastBGRASplitToBGRUnsignedByte(int columns, int rows, int stride, int topLine, int xReg, ulong rowMask, void* src, void* red, void* green, void* blue)
		{
			Split(columns, rows, stride, topLine, xReg, (long)rowMask, src, null, (byte*)red, (byte*)green, (byte*)blue, 0, 0, 0, false);
		}

		public static void FastBGRASplitToGrGUnsignedByte(int columns, int rows, int stride, long src, long gray, long green, short redWeight, short greenWeight, short blueWeight)
		{
			Split(columns, rows - 2 * MarginRows, stride, 0, 0, -1, Unpad(src, stride), Unpad(gray, stride), null, Unpad(green, stride), null, redWeight, greenWeight, blueWeight, false);
		}

		public static void FastBGRASplitToGrGUnsignedByte(int columns, int rows, int stride, int topLine, int xReg, ulong rowMask, void* src, void* gray, void* green, short redWeight, short greenWeight, short blueWeight)
		{
			Split(columns, rows, stride, topLine, xReg, (long)rowMask, src, (byte*)gray, null, (byte*)green, null, redWeight, greenWeight, blueWeight, false);
		}

		public static void FastBGRASplitToBGRSignedByte(int columns, int rows, int stride, long src, long red, long green, long blue)
		{
			Split(columns, rows - 2 * MarginRows, stride, 0, 0, -1, Unpad(src, stride), null, Unpad(red, stride), Unpad(green, stride), Unpad(blue, stride), 0, 0, 0, true);
		}

		public static void FastBGRASplitToGrBGRSignedByte(int columns, int rows, int stride, long src, long gray, long red, long green, long blue, short redWeight, short greenWeight, short blueWeight)
		{
			Split(columns, rows - 2 * MarginRows, stride, 0, 0, -1, Unpad(src, stride), Unpad(gray, stride), Unpad(red, stride), Unpad(green, stride), Unpad(blue, stride), redWeight, greenWeight, blueWeight, true);
		}

		public static void FastBGRASplitToGrGSignedByte(int columns, int rows, int stride, long src, long gray, long green, short redWeight, short greenWeight, short blueWeight)
		{
			Split(columns, rows - 2 * MarginRows, stride, 0, 0, -1, Unpad(src, stride), Unpad(gray, stride), null, Unpad(green, stride), null, redWeight, greenWeight, blueWeight, true);
		}

		public static void FastBGRASplitSnapshotToBGRSignedByte(int columns, int rows, int stride, int topLine, int xReg, ulong rowMask, void* src, void* red, void* green, void* blue)
		{
			Split(columns, rows, stride, topLine, xReg, (long)rowMask, src, null, (byte*)red, (byte*)green, (byte*)blue, 0, 0, 0, true);
		}

		public static void FastBGRASplitSnapshotToGrGSignedByte(int columns, int rows, int stride, int topLine, int xReg, ulong rowMask, void* src, void* gray, void* green, short redWeight, short greenWeight, short blueWeight)
		{
			Split(columns, rows, stride, topLine, xReg, (long)rowMask, src, (byte*)gray, null, (byte*)green, null, redWeight, greenWeight, blueWeight, true);
		}

		/// <summary>
		/// 16-bit split: each channel word, ANDed with wordBitMask, into its UInt16 plane.
		/// </summary>
		public static void FastBGRASplitWordAnd(int columns, int rows, int stride, void* src, void* red, void* green, void* blue, int wordBitMask)
		{
			for (int y = 0; y < rows; y++)
			{
				ushort* s = (ushort*)((byte*)src + (long)y * stride);
				long o = (long)y * stride / 2;
				for (int x = 0; x < columns; x++)
				{
					((ushort*)red)[o + x] = (ushort)(s[4 * x + 2] & wordBitMask);
					((ushort*)green)[o + x] = (ushort)(s[4 * x + 1] & wordBitMask);
					((ushort*)blue)[o + x] = (ushort)(s[4 * x] & wordBitMask);
				}
			}
		}

		public static void FastBGRASplitWord(int columns, int rows, int stride, void* src, void* red, void* green, void* blue)
		{
			FastBGRASplitWordAnd(columns, rows, stride, src, red, green, blue, 0xFFFF);
		}

		#endregion

		#region Min/max reference maps

		/// <summary>
		/// Tolerance band around a reference value v: v * (1 - colorTolerance) - lightTolerance *
		/// fullScale up to v * (1 + colorTolerance) + lightTolerance * fullScale, kept inside 0 to
		/// fullScale (the rule of MinMaxCalculation).
		/// </summary>
		private static void Band(int v, double lightTolerance, double colorTolerance, int fullScale, out int min, out int max)
		{
			int light = (int)(lightTolerance * fullScale);
			min = Clamp((int)(v * (1.0 - colorTolerance)) - light, 0, fullScale);
			max = Clamp((int)(v * (1.0 + colorTolerance)) + light, 0, fullScale);
		}

		/// <summary>
		/// Min and max planes of one value per pixel: channel 0..2 (blue, green, red) or 3 (grey),
		/// ANDed with the low byte of wordBitMask before the band is taken.
		/// </summary>
		private static void MinMax(int columns, int rows, int stride, int topLine, int xReg, long rowMask, void* src, int channel, short redWeight, short greenWeight, short blueWeight, byte* min, byte* max, int wordBitMask, double lightTolerance, double colorTolerance, bool signed)
		{
			for (int y = 0; y < rows; y++)
			{
				long o = (long)y * stride;
				for (int x = 0; x < columns; x++)
				{
					uint p = SourcePixel(src, x, y, columns, stride, topLine, xReg, rowMask);
					int v = (channel == 3 ? Gray(p, redWeight, greenWeight, blueWeight) : Channel(p, channel)) & wordBitMask & 0xFF;
					Band(v, lightTolerance, colorTolerance, 255, out int lo, out int hi);
					min[o + x] = ToPlane(lo, signed);
					max[o + x] = ToPlane(hi, signed);
				}
			}
		}

		private static void MinMaxBGR(int columns, int rows, int stride, int topLine, int xReg, long rowMask, void* src, byte* minRed, byte* minGreen, byte* minBlue, byte* maxRed, byte* maxGreen, byte* maxBlue, int wordBitMask, double lightToleranceRed, double lightToleranceGreen, double lightToleranceBlue, double colorToleranceRed, double colorToleranceGreen, double colorToleranceBlue, bool signed)
		{
			MinMax(columns, rows, stride, topLine, xReg, rowMask, src, 2, 0, 0, 0, minRed, maxRed, wordBitMask, lightToleranceRed, colorToleranceRed, signed);
			MinMax(columns, rows, stride, topLine, xReg, rowMask, src, 1, 0, 0, 0, minGreen, maxGreen, wordBitMask, lightToleranceGreen, colorToleranceGreen, signed);
			MinMax(columns, rows, stride, topLine, xReg, rowMask, src, 0, 0, 0, 0, minBlue, maxBlue, wordBitMask, lightToleranceBlue, colorToleranceBlue, signed);
		}

		private static void MinMaxGrG(int columns, int rows, int stride, int topLine, int xReg, long rowMask, void* src, short redWeight, short greenWeight, short blueWeight, byte* minGray, byte* minGreen, byte* maxGray, byte* maxGreen, int wordBitMask, double lightToleranceGray, double lightToleranceGreen, double colorToleranceGray, double colorToleranceGreen, bool signed)
		{
			MinMax(columns, rows, stride, topLine, xReg, rowMask, src, 3, redWeight, greenWeight, blueWeight, minGray, maxGray, wordBitMask, lightToleranceGray, colorToleranceGray, signed);
			MinMax(columns, rows, stride, topLine, xReg, rowMask, src, 1, 0, 0, 0, minGreen, maxGreen, wordBitMask, lightToleranceGreen, colorToleranceGreen, signed);
		}

		/// <summary>
		/// 16-bit form: UInt16 planes, the light tolerance scaled to 65535.
		/// </summary>
		public static void FastBGRASplitMinMaxWordAnd(int columns, int rows, int stride, void* src, void* minRed, void* minGreen, void* minBlue, void* maxRed, void* maxGreen, void* maxBlue, int wordBitMask, double lightToleranceRed, double lightToleranceGreen, double lightToleranceBlue, double colorToleranceRed, double colorToleranceGreen, double colorToleranceBlue)
		{
			void*[] mins = { minBlue, minGreen, minRed };
			void*[] maxs = { maxBlue, maxGreen, maxRed };
			double[] lights = { lightToleranceBlue, lightToleranceGreen, lightToleranceRed };
			double[] colors = { colorToleranceBlue, colorToleranceGreen, colorToleranceRed };
			for (int y = 0; y < rows; y++)
			{
				ushort* s = (ushort*)((byte*)src + (long)y * stride);
				long o = (long)y * stride / 2;
				for (int x = 0; x < columns; x++)
				{
					for (int c = 0; c < 3; c++)
					{
						Band(s[4 * x + c] & wordBitMask & 0xFFFF, lights[c], colors[c], 0xFFFF, out int lo, out int hi);
						((ushort*)mins[c])[o + x] = (ushort)lo;
						((ushort*)maxs[c])[o + x] = (ushort)hi;
					}
				}
			}
		}

		public static void FastBGRASplitToBGRMinMaxByteAndUnsigned(int columns, int rows, int stride, long src, long minRed, long minGreen, long minBlue, long maxRed, long maxGreen, long maxBlue, int wordBitMask, double lightToleranceRed, double lightToleranceGreen, double lightToleranceBlue, double colorToleranceRed, double colorToleranceGreen, double colorToleranceBlue)
		{
			MinMaxBGR(columns, rows - 2 * MarginRows, stride, 0, 0, -1, Unpad(src, stride), Unpad(minRed, stride), Unpad(minGreen, stride), Unpad(minBlue, stride), Unpad(maxRed, stride), Unpad(maxGreen, stride), Unpad(maxBlue, stride), wordBitMask, lightToleranceRed, lightToleranceGreen, lightToleranceBlue, colorToleranceRed, colorToleranceGreen, colorToleranceBlue, false);
		}

		public static void FastBGRASplitToBGRMinMaxByteAndUnsigned(int columns, int rows, int stride, int topLine, int xReg, ulong rowMask, void* src, void* minRed, void* minGreen, void* minBlue, void* maxRed, void* maxGreen, void* maxBlue, int wordBitMask, double lightToleranceRed, double lightToleranceGreen, double lightToleranceBlue, double colorToleranceRed, double colorToleranceGreen, double colorToleranceBlue)
		{
			MinMaxBGR(columns, rows, stride, topLine, xReg, (long)rowMask, src, (byte*)minRed, (byte*)minGreen, (byte*)minBlue, (byte*)maxRed, (byte*)maxGreen, (byte*)maxBlue, wordBitMask, lightToleranceRed, lightToleranceGreen, lightToleranceBlue, colorToleranceRed, colorToleranceGreen, colorToleranceBlue, false);
		}

		public static void FastBGRASplitToBGRMinMaxByteAndSigned(int columns, int rows, int stride, long src, long minRed, long minGreen, long minBlue, long maxRed, long maxGreen, long maxBlue, int wordBitMask, double lightToleranceRed, double lightToleranceGreen, double lightToleranceBlue, double colorToleranceRed, double colorToleranceGreen, double colorToleranceBlue)
		{
			MinMaxBGR(columns, rows - 2 * MarginRows, stride, 0, 0, -1, Unpad(src, stride), Unpad(minRed, stride), Unpad(minGreen, stride), Unpad(minBlue, stride), Unpad(maxRed, stride), Unpad(maxGreen, stride), Unpad(maxBlue, stride), wordBitMask, lightToleranceRed, lightToleranceGreen, lightToleranceBlue, colorToleranceRed, colorToleranceGreen, colorToleranceBlue, true);
		}

		public static void FastBGRASplitSnapshotToBGRMinMaxByteAndSigned(int columns, int rows, int stride, int topLine, int xReg, ulong rowMask, void* src, void* minRed, void* minGreen, void* minBlue, void* maxRed, void* maxGreen, void* maxBlue, int wordBitMask, double lightToleranceRed, double lightToleranceGreen, double lightToleranceBlue, double colorToleranceRed, double colorToleranceGreen, double colorToleranceBlue)
		{
			MinMaxBGR(columns, rows, stride, topLine, xReg, (long)rowMask, src, (byte*)minRed, (byte*)minGreen, (byte*)minBlue, (byte*)maxRed, (byte*)maxGreen, (byte*)maxBlue, wordBitMask, lightToleranceRed, lightToleranceGreen, lightToleranceBlue, colorToleranceRed, colorToleranceGreen, colorToleranceBlue, true);
		}

		public static void FastBGRASplitToGrMinMaxByteAndSigned(int columns, int rows, int stride, long src, short redWeight, short greenWeight, short blueWeight, long minGray, long maxGray, int wordBitMask, double lightToleranceGray, double colorToleranceGray)
		{
			MinMax(columns, rows - 2 * MarginRows, stride, 0, 0, -1, Unpad(src, stride), 3, redWeight, greenWeight, blueWeight, Unpad(minGray, stride), Unpad(maxGray, stride), wordBitMask, lightToleranceGray, colorToleranceGray, true);
		}

		public static void FastBGRASplitToGrGMinMaxByteAndUnsigned(int columns, int rows, int stride, long src, short redWeight, short greenWeight, short blueWeight, long minGray, long minGreen, long maxGray, long maxGreen, int wordBitMask, double lightToleranceGray, double lightToleranceGreen, double colorToleranceGray, double colorToleranceGreen)
		{
			MinMaxGrG(columns, rows - 2 * MarginRows, stride, 0, 0, -1, Unpad(src, stride), redWeight, greenWeight, blueWeight, Unpad(minGray, stride), Unpad(minGreen, stride), Unpad(maxGray, stride), Unpad(maxGreen, stride), wordBitMask, lightToleranceGray, lightToleranceGreen, colorToleranceGray, colorToleranceGreen, false);
		}

		public static void FastBGRASplitToGrGMinMaxByteAndUnsigned(int columns, int rows, int stride, int topLine, int xReg, ulong rowMask, void* src, short redWeight, short greenWeight, short blueWeight, void* minGray, void* minGreen, void* maxGray, void* maxGreen, int wordBitMask, double lightToleranceGray, double lightToleranceGreen, double colorToleranceGray, double colorToleranceGreen)
		{
			MinMaxGrG(columns, rows, stride, topLine, xReg, (long)rowMask, src, redWeight, greenWeight, blueWeight, (byte*)minGray, (byte*)minGreen, (byte*)maxGray, (byte*)maxGreen, wordBitMask, lightToleranceGray, lightToleranceGreen, colorToleranceGray, colorToleranceGreen, false);
		}

		public static void FastBGRASplitToGrGMinMaxByteAndSigned(int columns, int rows, int stride, long src, short redWeight, short greenWeight, short blueWeight, long minGray, long minGreen, long maxGray, long maxGreen, int wordBitMask, double lightToleranceGray, double lightToleranceGreen, double colorToleranceGray, double colorToleranceGreen)
		{
			MinMaxGrG(columns, rows - 2 * MarginRows, stride, 0, 0, -1, Unpad(src, stride), redWeight, greenWeight, blueWeight, Unpad(minGray, stride), Unpad(minGreen, stride), Unpad(maxGray, stride), Unpad(maxGreen, stride), wordBitMask, lightToleranceGray, lightToleranceGreen, colorToleranceGray, colorToleranceGreen, true);
		}

		public static void FastBGRASplitSnapshotToGrGMinMaxByteAndSigned(int columns, int rows, int stride, int topLine, int xReg, ulong rowMask, void* src, short redWeight, short greenWeight, short blueWeight, void* minGray, void* minGreen, void* maxGray, void* maxGreen, int wordBitMask, double lightToleranceGray, double lightToleranceGreen, double colorToleranceGray, double colorToleranceGreen)
		{
			MinMaxGrG(columns, rows, stride, topLine, xReg, (long)rowMask, src, redWeight, greenWeight, blueWeight, (byte*)minGray, (byte*)minGreen, (byte*)maxGray, (byte*)maxGreen, wordBitMask, lightToleranceGray, lightToleranceGreen, colorToleranceGray, colorToleranceGreen, true);
		}

		#endregion
	}
}
