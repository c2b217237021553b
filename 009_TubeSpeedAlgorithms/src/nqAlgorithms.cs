/*
 * Static front end for a set of native image kernels. Most public methods read raw addresses,
 * strides and used sizes from their buffer arguments and pass them to one or two NativeKernels
 * entry points. They then copy the source's ColumnsInUse and RowsInUse onto the outputs, so later
 * calls see the size that was produced. Overloads that take an ExclusiveNativeBufferSnapshot pass
 * TopLine, an x register value and CircularRowsMask, and leave row placement to the kernel. The
 * byte split overloads that take a plain ExclusiveNativeBuffer move every address back two rows
 * and add four to the row count. Colour weights become shorts scaled by 256, bit counts become
 * 16-bit masks, and the three properties only forward settings held by NativeKernels.
 */
namespace TubeSpeedAlgorithms
{
	/// <summary>
	/// The class has no fields and every member is static, so calls share no state here except the
	/// settings NativeKernels keeps behind the three properties.
	/// </summary>
	public class nqAlgorithms
	{
		/// <summary>
		/// Pure pass-through to NativeKernels. No value is cached and no range check is made on
		/// this side, so a get returns whatever NativeKernels reports after the most recent set
		/// from any caller.
		/// </summary>
		public static int NumberOfFeeds
		{
			get
			{
				return NativeKernels.GetNumberOfFeeds();
			}
			set
			{
				NativeKernels.SetNumberOfFeeds(value);
			}
		}

		/// <summary>
		/// Shared switch stored by NativeKernels, not in a field of this class, so a set from one
		/// caller is what every other caller reads back.
		/// </summary>
		public static bool UseAvx2
		{
			// MarshalAs U1 makes the getter's bool cross an interop boundary as a single byte
			// holding 0 or 1, instead of the four-byte form the marshaler uses for bool by
			// default.
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return NativeKernels.GetUseAvx2();
			}
			// The value handed to the setter gets the same one-byte bool form.
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			set
			{
				NativeKernels.SetUseAvx2(value);
			}
		}

		/// <summary>
		/// Stored by NativeKernels in the same way as UseAvx2, with the same one-byte marshalling.
		/// The connectivity switches further down pick their kernel entry from their own argument,
		/// not from this property.
		/// </summary>
		public static bool Use24V8Erosion
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return NativeKernels.GetUse24V8Erosion();
			}
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			set
			{
				NativeKernels.SetUse24V8Erosion(value);
			}
		}

		/// <summary>
		/// Convenience overload that unpacks the tuple into its R, G and B buffers and calls the
		/// four-buffer snapshot overload, so the used size is written onto each channel buffer
		/// separately.
		/// </summary>
		public static void fastBGRASplitToBGRUnsignedByte(Native.ExclusiveNativeSnapshotBuffer src, Native.ExclusiveNativeBufferRGBTuple dst, int xReg)
		{
			fastBGRASplitToBGRUnsignedByte(src, dst.R, dst.G, dst.B, xReg);
		}

		/// <summary>
		/// Same unpacking for a plain buffer. The two-row address shift and the extra rows are
		/// applied in the four-buffer overload this calls.
		/// </summary>
		public static void fastBGRASplitToBGRUnsignedByte(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBufferRGBTuple dst)
		{
			fastBGRASplitToBGRUnsignedByte(src, dst.R, dst.G, dst.B);
		}

		/// <summary>
		/// Snapshot split. Unlike the plain-buffer overload, no address is shifted and the row
		/// count goes across unchanged. Row placement is left to the kernel, which receives TopLine
		/// cast to int, the caller's xReg and CircularRowsMask cast to ulong. Only the snapshot's
		/// stride is passed, so the red, green and blue planes are walked with that stride and must
		/// be laid out with it.
		/// </summary>
		public static unsafe void fastBGRASplitToBGRUnsignedByte(Native.ExclusiveNativeSnapshotBuffer src, Native.ExclusiveNativeBuffer red, Native.ExclusiveNativeBuffer green, Native.ExclusiveNativeBuffer blue, int xReg)
		{
			int stride = src.Stride;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr redPtr = red.MemoryPtr;
			System.IntPtr greenPtr = green.MemoryPtr;
			System.IntPtr bluePtr = blue.MemoryPtr;
			// Pointers go across as void* from ToPointer here, while the plain-buffer overload
			// passes Int64 addresses. The two calls therefore reach different NativeKernels
			// overloads that share one name.
			NativeKernels.FastBGRASplitToBGRUnsignedByte(src.ColumnsInUse, src.RowsInUse, stride, (int)src.TopLine, xReg, (ulong)src.CircularRowsMask, srcPtr.ToPointer(), redPtr.ToPointer(), greenPtr.ToPointer(), bluePtr.ToPointer());
			// Sizes are copied only after the kernel returns. If the call throws, the outputs keep
			// their previous ColumnsInUse and RowsInUse.
			red.ColumnsInUse = src.ColumnsInUse;
			red.RowsInUse = src.RowsInUse;
			green.ColumnsInUse = src.ColumnsInUse;
			green.RowsInUse = src.RowsInUse;
			blue.ColumnsInUse = src.ColumnsInUse;
			blue.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Plain-buffer split. The kernel gets every address moved back by two rows and a row count
		/// raised by four, so its range runs from two rows above the first used row to two rows
		/// below the last. Example: Stride 2560 and RowsInUse 480 give addresses lowered by 5120
		/// bytes and a count of 484 rows. Each of the four buffers therefore needs that margin on
		/// both sides, laid out with src's stride, which is the only stride passed.
		/// </summary>
		public static unsafe void fastBGRASplitToBGRUnsignedByte(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer red, Native.ExclusiveNativeBuffer green, Native.ExclusiveNativeBuffer blue)
		{
			int stride = src.Stride;
			// Two rows in bytes. Subtracting the same amount from the source and from every output
			// keeps row k of the source paired with row k of each plane.
			int offset = src.Stride * 2;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr redPtr = red.MemoryPtr;
			System.IntPtr greenPtr = green.MemoryPtr;
			System.IntPtr bluePtr = blue.MemoryPtr;
			// Addresses travel as Int64 values from ToInt64. This is what allows the two-row
			// offset to be subtracted as plain integer arithmetic before the call.
			NativeKernels.FastBGRASplitToBGRUnsignedByte(src.ColumnsInUse, src.RowsInUse + 4, stride, srcPtr.ToInt64() - offset, redPtr.ToInt64() - offset, greenPtr.ToInt64() - offset, bluePtr.ToInt64() - offset);
			// The stored height is the caller's RowsInUse, not the RowsInUse + 4 handed to the
			// kernel, so the margin rows never appear as used rows.
			red.ColumnsInUse = src.ColumnsInUse;
			red.RowsInUse = src.RowsInUse;
			green.ColumnsInUse = src.ColumnsInUse;
			green.RowsInUse = src.RowsInUse;
			blue.ColumnsInUse = src.ColumnsInUse;
			blue.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Unpacks Gray and Green from the tuple interface and calls the three-buffer snapshot
		/// overload. The three weights pass through as doubles and are scaled only in that
		/// overload.
		/// </summary>
		public static void fastBGRASplitToGrGUnsignedByte(Native.ExclusiveNativeSnapshotBuffer src, Native.IExclusiveNativeBufferGrGTuple dst, int xReg, double redWeight, double greenWeight, double blueWeight)
		{
			fastBGRASplitToGrGUnsignedByte(src, dst.Gray, dst.Green, xReg, redWeight, greenWeight, blueWeight);
		}

		/// <summary>
		/// Plain-buffer counterpart of the overload above. It delegates to the three-buffer form,
		/// which applies the two-row shift.
		/// </summary>
		public static void fastBGRASplitToGrGUnsignedByte(Native.ExclusiveNativeBuffer src, Native.IExclusiveNativeBufferGrGTuple dst, double redWeight, double greenWeight, double blueWeight)
		{
			fastBGRASplitToGrGUnsignedByte(src, dst.Gray, dst.Green, redWeight, greenWeight, blueWeight);
		}

		/// <summary>
		/// Snapshot split into a weighted gray plane and a green plane. The kernel places rows from
		/// TopLine, xReg and CircularRowsMask. Both outputs share the snapshot's stride, and each
		/// weight is turned into a short before the call.
		/// </summary>
		public static unsafe void fastBGRASplitToGrGUnsignedByte(Native.ExclusiveNativeSnapshotBuffer src, Native.ExclusiveNativeBuffer gray, Native.ExclusiveNativeBuffer green, int xReg, double redWeight, double greenWeight, double blueWeight)
		{
			int stride = src.Stride;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr grayPtr = gray.MemoryPtr;
			System.IntPtr greenPtr = green.MemoryPtr;
			// Each weight is multiplied by 256, increased by 0.5 and cast to int, which truncates
			// toward zero; for non-negative weights this rounds to nearest. Example: 0.299, 0.587
			// and 0.114 become 77, 150 and 29, which sum to 256. A weight of 128.0 gives 32768,
			// and the unchecked short cast turns it into -32768, so weights from 128 upward do not
			// survive as the same number.
			NativeKernels.FastBGRASplitToGrGUnsignedByte(src.ColumnsInUse, src.RowsInUse, stride, (int)src.TopLine, xReg, (ulong)src.CircularRowsMask, srcPtr.ToPointer(), grayPtr.ToPointer(), greenPtr.ToPointer(), (short)(int)(redWeight * 256.0 + 0.5), (short)(int)(greenWeight * 256.0 + 0.5), (short)(int)(blueWeight * 256.0 + 0.5));
			gray.ColumnsInUse = src.ColumnsInUse;
			gray.RowsInUse = src.RowsInUse;
			green.ColumnsInUse = src.ColumnsInUse;
			green.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Plain-buffer gray and green split. It uses the same two-row shift and four extra rows as
		/// the BGR split. Gray and green share src's stride, and the weights are scaled to shorts
		/// exactly as in the snapshot form.
		/// </summary>
		public static unsafe void fastBGRASplitToGrGUnsignedByte(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer gray, Native.ExclusiveNativeBuffer green, double redWeight, double greenWeight, double blueWeight)
		{
			int stride = src.Stride;
			int offset = src.Stride * 2;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr grayPtr = gray.MemoryPtr;
			System.IntPtr greenPtr = green.MemoryPtr;
			// The source, gray and green addresses are all lowered by the same offset before the
			// call, so the margin applies to the outputs as well as to the source.
			NativeKernels.FastBGRASplitToGrGUnsignedByte(src.ColumnsInUse, src.RowsInUse + 4, stride, srcPtr.ToInt64() - offset, grayPtr.ToInt64() - offset, greenPtr.ToInt64() - offset, (short)(int)(redWeight * 256.0 + 0.5), (short)(int)(greenWeight * 256.0 + 0.5), (short)(int)(blueWeight * 256.0 + 0.5));
			gray.ColumnsInUse = src.ColumnsInUse;
			gray.RowsInUse = src.RowsInUse;
			green.ColumnsInUse = src.ColumnsInUse;
			green.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Signed-byte BGR split of a plain buffer, with the destination given as a tuple.
		/// Addresses are shifted back two rows and the kernel gets RowsInUse + 4 rows, as in the
		/// unsigned split. The size is then written once through the tuple's own ColumnsInUse and
		/// RowsInUse, not on R, G and B one at a time.
		/// </summary>
		public static unsafe void fastBGRASplitToBGRSignedByte(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBufferRGBTuple dst)
		{
			int stride = src.Stride;
			int offset = src.Stride * 2;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr redPtr = dst.R.MemoryPtr;
			System.IntPtr greenPtr = dst.G.MemoryPtr;
			System.IntPtr bluePtr = dst.B.MemoryPtr;
			// All three plane addresses are lowered by src's two-row offset, so the planes must
			// use src's stride.
			NativeKernels.FastBGRASplitToBGRSignedByte(src.ColumnsInUse, src.RowsInUse + 4, stride, srcPtr.ToInt64() - offset, redPtr.ToInt64() - offset, greenPtr.ToInt64() - offset, bluePtr.ToInt64() - offset);
			dst.ColumnsInUse = src.ColumnsInUse;
			dst.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Signed gray and green split of a plain buffer. The shift, the row count and the weight
		/// scaling match fastBGRASplitToGrGUnsignedByte. The size is set through a cast to
		/// IExclusiveNativeBufferTuple, which is the type used here to write ColumnsInUse and
		/// RowsInUse on this destination.
		/// </summary>
		public static unsafe void fastBGRASplitToGrGSignedByte(Native.ExclusiveNativeBuffer src, Native.IExclusiveNativeBufferGrGTuple dst, double redWeight, double greenWeight, double blueWeight)
		{
			int stride = src.Stride;
			int offset = src.Stride * 2;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr grayPtr = dst.Gray.MemoryPtr;
			System.IntPtr greenPtr = dst.Green.MemoryPtr;
			// The three weights become shorts scaled by 256. With the weights 0.299, 0.587 and
			// 0.114 the kernel receives 77, 150 and 29.
			NativeKernels.FastBGRASplitToGrGSignedByte(src.ColumnsInUse, src.RowsInUse + 4, stride, srcPtr.ToInt64() - offset, grayPtr.ToInt64() - offset, greenPtr.ToInt64() - offset, (short)(int)(redWeight * 256.0 + 0.5), (short)(int)(greenWeight * 256.0 + 0.5), (short)(int)(blueWeight * 256.0 + 0.5));
			((Native.IExclusiveNativeBufferTuple)dst).ColumnsInUse = src.ColumnsInUse;
			((Native.IExclusiveNativeBufferTuple)dst).RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// A single kernel call fills a weighted gray plane and separate signed red, green and blue
		/// planes from one source. All five addresses are shifted back two rows and share src's
		/// stride. The kernel takes the planes in gray, red, green, blue order after the source,
		/// followed by the three scaled weights.
		/// </summary>
		public static unsafe void fastBGRASplitToGrBGRSignedByte(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBufferGrRGBTuple dst, double redWeight, double greenWeight, double blueWeight)
		{
			int stride = src.Stride;
			int offset = src.Stride * 2;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr grayPtr = dst.Gray.MemoryPtr;
			System.IntPtr redPtr = dst.R.MemoryPtr;
			System.IntPtr greenPtr = dst.G.MemoryPtr;
			System.IntPtr bluePtr = dst.B.MemoryPtr;
			NativeKernels.FastBGRASplitToGrBGRSignedByte(src.ColumnsInUse, src.RowsInUse + 4, stride, srcPtr.ToInt64() - offset, grayPtr.ToInt64() - offset, redPtr.ToInt64() - offset, greenPtr.ToInt64() - offset, bluePtr.ToInt64() - offset, (short)(int)(redWeight * 256.0 + 0.5), (short)(int)(greenWeight * 256.0 + 0.5), (short)(int)(blueWeight * 256.0 + 0.5));
			// The tuple takes src's used size once the call returns, not the padded count of
			// RowsInUse + 4.
			dst.ColumnsInUse = src.ColumnsInUse;
			dst.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Snapshot counterpart of fastBGRASplitToBGRSignedByte. Pointers are unshifted and the row
		/// count is unchanged, while TopLine, xReg and CircularRowsMask let the kernel place rows.
		/// The tuple's size is set once at the end.
		/// </summary>
		public static unsafe void fastBGRASplitSnapshotToBGRSignedByte(Native.ExclusiveNativeSnapshotBuffer src, Native.ExclusiveNativeBufferRGBTuple dst, int xReg)
		{
			int stride = src.Stride;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr redPtr = dst.R.MemoryPtr;
			System.IntPtr greenPtr = dst.G.MemoryPtr;
			System.IntPtr bluePtr = dst.B.MemoryPtr;
			NativeKernels.FastBGRASplitSnapshotToBGRSignedByte(src.ColumnsInUse, src.RowsInUse, stride, (int)src.TopLine, xReg, (ulong)src.CircularRowsMask, srcPtr.ToPointer(), redPtr.ToPointer(), greenPtr.ToPointer(), bluePtr.ToPointer());
			dst.ColumnsInUse = src.ColumnsInUse;
			dst.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Snapshot signed gray and green split. The three weights are scaled by 256 and rounded as
		/// elsewhere, and both outputs are addressed with the snapshot's stride.
		/// </summary>
		public static unsafe void fastBGRASplitSnapshotToGrGSignedByte(Native.ExclusiveNativeSnapshotBuffer src, Native.IExclusiveNativeBufferGrGTuple dst, int xReg, double redWeight, double greenWeight, double blueWeight)
		{
			int stride = src.Stride;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr grayPtr = dst.Gray.MemoryPtr;
			System.IntPtr greenPtr = dst.Green.MemoryPtr;
			NativeKernels.FastBGRASplitSnapshotToGrGSignedByte(src.ColumnsInUse, src.RowsInUse, stride, (int)src.TopLine, xReg, (ulong)src.CircularRowsMask, srcPtr.ToPointer(), grayPtr.ToPointer(), greenPtr.ToPointer(), (short)(int)(redWeight * 256.0 + 0.5), (short)(int)(greenWeight * 256.0 + 0.5), (short)(int)(blueWeight * 256.0 + 0.5));
			((Native.IExclusiveNativeBufferTuple)dst).ColumnsInUse = src.ColumnsInUse;
			((Native.IExclusiveNativeBufferTuple)dst).RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Split without the two-row shift. The kernel gets the unshifted MemoryPtr addresses and
		/// the plain RowsInUse. Only src's stride is passed, so the three planes use it as well. No
		/// weights or masks are involved, and this is the path fastBGRASplitWordClearBits takes
		/// when rightBits is 0.
		/// </summary>
		public static unsafe void fastBGRASplitWord(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer red, Native.ExclusiveNativeBuffer green, Native.ExclusiveNativeBuffer blue)
		{
			int stride = src.Stride;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr redPtr = red.MemoryPtr;
			System.IntPtr greenPtr = green.MemoryPtr;
			System.IntPtr bluePtr = blue.MemoryPtr;
			// The used size and stride come from src alone, and the outputs are given as raw
			// pointers with no size of their own.
			NativeKernels.FastBGRASplitWord(src.ColumnsInUse, src.RowsInUse, stride, srcPtr.ToPointer(), redPtr.ToPointer(), greenPtr.ToPointer(), bluePtr.ToPointer());
			red.ColumnsInUse = src.ColumnsInUse;
			red.RowsInUse = src.RowsInUse;
			green.ColumnsInUse = src.ColumnsInUse;
			green.RowsInUse = src.RowsInUse;
			blue.ColumnsInUse = src.ColumnsInUse;
			blue.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Tuple form of the word split. It forwards R, G and B to the four-buffer overload, which
		/// sets each plane's size.
		/// </summary>
		public static void fastBGRASplitWord(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBufferRGBTuple dst)
		{
			fastBGRASplitWord(src, dst.R, dst.G, dst.B);
		}

		/// <summary>
		/// Same layout as fastBGRASplitWord, with wordBitMask passed to a separate kernel entry.
		/// The uint mask is cast to int in the default unchecked context, so its bits pass across
		/// unchanged; for example 0xFFF0 arrives as 65520.
		/// </summary>
		public static unsafe void fastBGRASplitWordAnd(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer red, Native.ExclusiveNativeBuffer green, Native.ExclusiveNativeBuffer blue, uint wordBitMask)
		{
			int stride = src.Stride;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr redPtr = red.MemoryPtr;
			System.IntPtr greenPtr = green.MemoryPtr;
			System.IntPtr bluePtr = blue.MemoryPtr;
			NativeKernels.FastBGRASplitWordAnd(src.ColumnsInUse, src.RowsInUse, stride, srcPtr.ToPointer(), redPtr.ToPointer(), greenPtr.ToPointer(), bluePtr.ToPointer(), (int)wordBitMask);
			red.ColumnsInUse = src.ColumnsInUse;
			red.RowsInUse = src.RowsInUse;
			green.ColumnsInUse = src.ColumnsInUse;
			green.RowsInUse = src.RowsInUse;
			blue.ColumnsInUse = src.ColumnsInUse;
			blue.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Builds the mask from a count of low bits to clear. When rightBits is 0, the plain word
		/// split runs instead of an And with an all-ones mask.
		/// </summary>
		public static void fastBGRASplitWordClearBits(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer red, Native.ExclusiveNativeBuffer green, Native.ExclusiveNativeBuffer blue, int rightBits)
		{
			if (0 == rightBits)
			{
				fastBGRASplitWord(src, red, green, blue);
			}
			else
			{
				// Shifting 65535 right and then back left by rightBits clears the lowest rightBits
				// bits of a 16-bit word. Example: rightBits 4 gives 4095 and then 65520, which is
				// 0xFFF0. Shift counts on uint use only their low five bits, so rightBits 16 gives
				// 0, while rightBits 32 acts like 0 and gives 65535.
				fastBGRASplitWordAnd(src, red, green, blue, 65535u >> rightBits << rightBits);
			}
		}

		/// <summary>
		/// Splits the source into six planes at once, a min and a max for each colour. The kernel
		/// gets wordBitMask cast to int, plus three light tolerances and three colour tolerances as
		/// doubles. No two-row shift is applied, all seven buffers share src's stride, and each of
		/// the six outputs then takes src's size.
		/// </summary>
		public static unsafe void fastBGRASplitMinMaxWordAnd(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer minRed, Native.ExclusiveNativeBuffer minGreen, Native.ExclusiveNativeBuffer minBlue, Native.ExclusiveNativeBuffer maxRed, Native.ExclusiveNativeBuffer maxGreen, Native.ExclusiveNativeBuffer maxBlue, uint wordBitMask, double aLightToleranceRed, double aLightToleranceGreen, double aLightToleranceBlue, double aColorToleranceRed, double aColorToleranceGreen, double aColorToleranceBlue)
		{
			int stride = src.Stride;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr minRedPtr = minRed.MemoryPtr;
			System.IntPtr minGreenPtr = minGreen.MemoryPtr;
			System.IntPtr minBluePtr = minBlue.MemoryPtr;
			System.IntPtr maxRedPtr = maxRed.MemoryPtr;
			System.IntPtr maxGreenPtr = maxGreen.MemoryPtr;
			System.IntPtr maxBluePtr = maxBlue.MemoryPtr;
			NativeKernels.FastBGRASplitMinMaxWordAnd(src.ColumnsInUse, src.RowsInUse, stride, srcPtr.ToPointer(), minRedPtr.ToPointer(), minGreenPtr.ToPointer(), minBluePtr.ToPointer(), maxRedPtr.ToPointer(), maxGreenPtr.ToPointer(), maxBluePtr.ToPointer(), (int)wordBitMask, aLightToleranceRed, aLightToleranceGreen, aLightToleranceBlue, aColorToleranceRed, aColorToleranceGreen, aColorToleranceBlue);
			minRed.ColumnsInUse = src.ColumnsInUse;
			minRed.RowsInUse = src.RowsInUse;
			minGreen.ColumnsInUse = src.ColumnsInUse;
			minGreen.RowsInUse = src.RowsInUse;
			minBlue.ColumnsInUse = src.ColumnsInUse;
			minBlue.RowsInUse = src.RowsInUse;
			maxRed.ColumnsInUse = src.ColumnsInUse;
			maxRed.RowsInUse = src.RowsInUse;
			maxGreen.ColumnsInUse = src.ColumnsInUse;
			maxGreen.RowsInUse = src.RowsInUse;
			maxBlue.ColumnsInUse = src.ColumnsInUse;
			maxBlue.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Unlike fastBGRASplitWordClearBits, this method has no special case for rightBits 0. The
		/// mask is always built, giving 65535 for 0, and the And variant always runs. The int
		/// expression is cast to uint afterwards, and for rightBits 0 to 15 it equals the uint form
		/// used above.
		/// </summary>
		public static void fastBGRASplitMinMaxWordClearBits(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer minRed, Native.ExclusiveNativeBuffer minGreen, Native.ExclusiveNativeBuffer minBlue, Native.ExclusiveNativeBuffer maxRed, Native.ExclusiveNativeBuffer maxGreen, Native.ExclusiveNativeBuffer maxBlue, int rightBits, double aLightToleranceRed, double aLightToleranceGreen, double aLightToleranceBlue, double aColorToleranceRed, double aColorToleranceGreen, double aColorToleranceBlue)
		{
			fastBGRASplitMinMaxWordAnd(src, minRed, minGreen, minBlue, maxRed, maxGreen, maxBlue, (uint)(65535 >> rightBits << rightBits), aLightToleranceRed, aLightToleranceGreen, aLightToleranceBlue, aColorToleranceRed, aColorToleranceGreen, aColorToleranceBlue);
		}

		/// <summary>
		/// Snapshot min/max split into two RGB tuples. Pointers are unshifted, the row count is
		/// unchanged, and the kernel places rows from TopLine, xReg and CircularRowsMask. The six
		/// output planes use the snapshot's stride, and both tuples take its size once the call
		/// returns.
		/// </summary>
		public static unsafe void fastBGRASplitToBGRMinMaxByteAndUnsigned(Native.ExclusiveNativeSnapshotBuffer src, Native.ExclusiveNativeBufferRGBTuple min, Native.ExclusiveNativeBufferRGBTuple max, uint wordBitMask, double aLightToleranceRed, double aLightToleranceGreen, double aLightToleranceBlue, double aColorToleranceRed, double aColorToleranceGreen, double aColorToleranceBlue, int xReg)
		{
			int stride = src.Stride;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr minRedPtr = min.R.MemoryPtr;
			System.IntPtr minGreenPtr = min.G.MemoryPtr;
			System.IntPtr minBluePtr = min.B.MemoryPtr;
			System.IntPtr maxRedPtr = max.R.MemoryPtr;
			System.IntPtr maxGreenPtr = max.G.MemoryPtr;
			System.IntPtr maxBluePtr = max.B.MemoryPtr;
			// The argument order is: source geometry, source pointer, the three min planes, the
			// three max planes, the mask, the three light tolerances, and then the three colour
			// tolerances.
			NativeKernels.FastBGRASplitToBGRMinMaxByteAndUnsigned(src.ColumnsInUse, src.RowsInUse, stride, (int)src.TopLine, xReg, (ulong)src.CircularRowsMask, srcPtr.ToPointer(), minRedPtr.ToPointer(), minGreenPtr.ToPointer(), minBluePtr.ToPointer(), maxRedPtr.ToPointer(), maxGreenPtr.ToPointer(), maxBluePtr.ToPointer(), (int)wordBitMask, aLightToleranceRed, aLightToleranceGreen, aLightToleranceBlue, aColorToleranceRed, aColorToleranceGreen, aColorToleranceBlue);
			min.ColumnsInUse = src.ColumnsInUse;
			min.RowsInUse = src.RowsInUse;
			max.ColumnsInUse = src.ColumnsInUse;
			max.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Plain-buffer min/max split with the two-row shift and four extra rows. The source shift
		/// is written inline as stride * 2, which equals offset, so the source and every output
		/// move back by the same number of bytes.
		/// </summary>
		public static unsafe void fastBGRASplitToBGRMinMaxByteAndUnsigned(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBufferRGBTuple min, Native.ExclusiveNativeBufferRGBTuple max, uint wordBitMask, double aLightToleranceRed, double aLightToleranceGreen, double aLightToleranceBlue, double aColorToleranceRed, double aColorToleranceGreen, double aColorToleranceBlue)
		{
			int stride = src.Stride;
			int offset = src.Stride * 2;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr minRedPtr = min.R.MemoryPtr;
			System.IntPtr minGreenPtr = min.G.MemoryPtr;
			System.IntPtr minBluePtr = min.B.MemoryPtr;
			System.IntPtr maxRedPtr = max.R.MemoryPtr;
			System.IntPtr maxGreenPtr = max.G.MemoryPtr;
			System.IntPtr maxBluePtr = max.B.MemoryPtr;
			NativeKernels.FastBGRASplitToBGRMinMaxByteAndUnsigned(src.ColumnsInUse, src.RowsInUse + 4, stride, srcPtr.ToInt64() - stride * 2, minRedPtr.ToInt64() - offset, minGreenPtr.ToInt64() - offset, minBluePtr.ToInt64() - offset, maxRedPtr.ToInt64() - offset, maxGreenPtr.ToInt64() - offset, maxBluePtr.ToInt64() - offset, (int)wordBitMask, aLightToleranceRed, aLightToleranceGreen, aLightToleranceBlue, aColorToleranceRed, aColorToleranceGreen, aColorToleranceBlue);
			min.ColumnsInUse = src.ColumnsInUse;
			min.RowsInUse = src.RowsInUse;
			max.ColumnsInUse = src.ColumnsInUse;
			max.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Converts rightBits to a 16-bit mask, as fastBGRASplitMinMaxWordClearBits does, and runs
		/// the snapshot And variant. xReg moves from the last parameter to the last argument of
		/// that call.
		/// </summary>
		public static void fastBGRASplitToBGRMinMaxByteClearBitsUnsigned(Native.ExclusiveNativeSnapshotBuffer src, Native.ExclusiveNativeBufferRGBTuple min, Native.ExclusiveNativeBufferRGBTuple max, int rightBits, double aLightToleranceRed, double aLightToleranceGreen, double aLightToleranceBlue, double aColorToleranceRed, double aColorToleranceGreen, double aColorToleranceBlue, int xReg)
		{
			fastBGRASplitToBGRMinMaxByteAndUnsigned(src, min, max, (uint)(65535 >> rightBits << rightBits), aLightToleranceRed, aLightToleranceGreen, aLightToleranceBlue, aColorToleranceRed, aColorToleranceGreen, aColorToleranceBlue, xReg);
		}

		/// <summary>
		/// Plain-buffer form of the same mask conversion. The two-row shift happens in the And
		/// overload it calls.
		/// </summary>
		public static void fastBGRASplitToBGRMinMaxByteClearBitsUnsigned(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBufferRGBTuple min, Native.ExclusiveNativeBufferRGBTuple max, int rightBits, double aLightToleranceRed, double aLightToleranceGreen, double aLightToleranceBlue, double aColorToleranceRed, double aColorToleranceGreen, double aColorToleranceBlue)
		{
			fastBGRASplitToBGRMinMaxByteAndUnsigned(src, min, max, (uint)(65535 >> rightBits << rightBits), aLightToleranceRed, aLightToleranceGreen, aLightToleranceBlue, aColorToleranceRed, aColorToleranceGreen, aColorToleranceBlue);
		}

		/// <summary>
		/// Signed snapshot min/max split. It calls FastBGRASplitSnapshotToBGRMinMaxByteAndSigned,
		/// while the unsigned snapshot form calls an overload of the non-snapshot name. The
		/// argument order, TopLine handling and size updates are otherwise the same.
		/// </summary>
		public static unsafe void fastBGRASplitToBGRMinMaxByteAndSigned(Native.ExclusiveNativeSnapshotBuffer src, Native.ExclusiveNativeBufferRGBTuple min, Native.ExclusiveNativeBufferRGBTuple max, uint wordBitMask, double aLightToleranceRed, double aLightToleranceGreen, double aLightToleranceBlue, double aColorToleranceRed, double aColorToleranceGreen, double aColorToleranceBlue, int xReg)
		{
			int stride = src.Stride;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr minRedPtr = min.R.MemoryPtr;
			System.IntPtr minGreenPtr = min.G.MemoryPtr;
			System.IntPtr minBluePtr = min.B.MemoryPtr;
			System.IntPtr maxRedPtr = max.R.MemoryPtr;
			System.IntPtr maxGreenPtr = max.G.MemoryPtr;
			System.IntPtr maxBluePtr = max.B.MemoryPtr;
			NativeKernels.FastBGRASplitSnapshotToBGRMinMaxByteAndSigned(src.ColumnsInUse, src.RowsInUse, stride, (int)src.TopLine, xReg, (ulong)src.CircularRowsMask, srcPtr.ToPointer(), minRedPtr.ToPointer(), minGreenPtr.ToPointer(), minBluePtr.ToPointer(), maxRedPtr.ToPointer(), maxGreenPtr.ToPointer(), maxBluePtr.ToPointer(), (int)wordBitMask, aLightToleranceRed, aLightToleranceGreen, aLightToleranceBlue, aColorToleranceRed, aColorToleranceGreen, aColorToleranceBlue);
			min.ColumnsInUse = src.ColumnsInUse;
			min.RowsInUse = src.RowsInUse;
			max.ColumnsInUse = src.ColumnsInUse;
			max.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Signed plain-buffer min/max split, laid out like the unsigned one: addresses are lowered
		/// by two strides, the kernel gets RowsInUse + 4 rows, and all seven buffers use src's
		/// stride.
		/// </summary>
		public static unsafe void fastBGRASplitToBGRMinMaxByteAndSigned(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBufferRGBTuple min, Native.ExclusiveNativeBufferRGBTuple max, uint wordBitMask, double aLightToleranceRed, double aLightToleranceGreen, double aLightToleranceBlue, double aColorToleranceRed, double aColorToleranceGreen, double aColorToleranceBlue)
		{
			int stride = src.Stride;
			int offset = src.Stride * 2;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr minRedPtr = min.R.MemoryPtr;
			System.IntPtr minGreenPtr = min.G.MemoryPtr;
			System.IntPtr minBluePtr = min.B.MemoryPtr;
			System.IntPtr maxRedPtr = max.R.MemoryPtr;
			System.IntPtr maxGreenPtr = max.G.MemoryPtr;
			System.IntPtr maxBluePtr = max.B.MemoryPtr;
			NativeKernels.FastBGRASplitToBGRMinMaxByteAndSigned(src.ColumnsInUse, src.RowsInUse + 4, stride, srcPtr.ToInt64() - stride * 2, minRedPtr.ToInt64() - offset, minGreenPtr.ToInt64() - offset, minBluePtr.ToInt64() - offset, maxRedPtr.ToInt64() - offset, maxGreenPtr.ToInt64() - offset, maxBluePtr.ToInt64() - offset, (int)wordBitMask, aLightToleranceRed, aLightToleranceGreen, aLightToleranceBlue, aColorToleranceRed, aColorToleranceGreen, aColorToleranceBlue);
			min.ColumnsInUse = src.ColumnsInUse;
			min.RowsInUse = src.RowsInUse;
			max.ColumnsInUse = src.ColumnsInUse;
			max.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Mask-from-bit-count wrapper for the signed snapshot split. rightBits 4 yields 0xFFF0, as
		/// in the other ClearBits methods.
		/// </summary>
		public static void fastBGRASplitToBGRMinMaxByteClearBitsSigned(Native.ExclusiveNativeSnapshotBuffer src, Native.ExclusiveNativeBufferRGBTuple min, Native.ExclusiveNativeBufferRGBTuple max, int rightBits, double aLightToleranceRed, double aLightToleranceGreen, double aLightToleranceBlue, double aColorToleranceRed, double aColorToleranceGreen, double aColorToleranceBlue, int xReg)
		{
			fastBGRASplitToBGRMinMaxByteAndSigned(src, min, max, (uint)(65535 >> rightBits << rightBits), aLightToleranceRed, aLightToleranceGreen, aLightToleranceBlue, aColorToleranceRed, aColorToleranceGreen, aColorToleranceBlue, xReg);
		}

		/// <summary>
		/// Plain-buffer wrapper for the signed min/max split, using the same mask construction.
		/// </summary>
		public static void fastBGRASplitToBGRMinMaxByteClearBitsSigned(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBufferRGBTuple min, Native.ExclusiveNativeBufferRGBTuple max, int rightBits, double aLightToleranceRed, double aLightToleranceGreen, double aLightToleranceBlue, double aColorToleranceRed, double aColorToleranceGreen, double aColorToleranceBlue)
		{
			fastBGRASplitToBGRMinMaxByteAndSigned(src, min, max, (uint)(65535 >> rightBits << rightBits), aLightToleranceRed, aLightToleranceGreen, aLightToleranceBlue, aColorToleranceRed, aColorToleranceGreen, aColorToleranceBlue);
		}

		/// <summary>
		/// Fills min and max for gray as well as for red, green and blue by running two kernels
		/// over the same source. The first is the signed RGB min/max split and receives no gray
		/// tolerances. The second writes the gray planes and gets the scaled weights plus only the
		/// gray tolerances. Both calls receive the same shifted source address and row count. The
		/// gray planes are reached through mGray on each tuple.
		/// </summary>
		public static unsafe void fastBGRASplitToGrBGRMinMaxByteAndSigned(Native.ExclusiveNativeBuffer src, double redWeight, double greenWeight, double blueWeight, Native.ExclusiveNativeBufferGrRGBTuple min, Native.ExclusiveNativeBufferGrRGBTuple max, uint wordBitMask, double aLightToleranceGray, double aLightToleranceRed, double aLightToleranceGreen, double aLightToleranceBlue, double aColorToleranceGray, double aColorToleranceRed, double aColorToleranceGreen, double aColorToleranceBlue)
		{
			int stride = src.Stride;
			int offset = src.Stride * 2;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr minGrayPtr = min.mGray.MemoryPtr;
			System.IntPtr minRedPtr = min.R.MemoryPtr;
			System.IntPtr minGreenPtr = min.G.MemoryPtr;
			System.IntPtr minBluePtr = min.B.MemoryPtr;
			System.IntPtr maxGrayPtr = max.mGray.MemoryPtr;
			System.IntPtr maxRedPtr = max.R.MemoryPtr;
			System.IntPtr maxGreenPtr = max.G.MemoryPtr;
			System.IntPtr maxBluePtr = max.B.MemoryPtr;
			NativeKernels.FastBGRASplitToBGRMinMaxByteAndSigned(src.ColumnsInUse, src.RowsInUse + 4, stride, srcPtr.ToInt64() - stride * 2, minRedPtr.ToInt64() - offset, minGreenPtr.ToInt64() - offset, minBluePtr.ToInt64() - offset, maxRedPtr.ToInt64() - offset, maxGreenPtr.ToInt64() - offset, maxBluePtr.ToInt64() - offset, (int)wordBitMask, aLightToleranceRed, aLightToleranceGreen, aLightToleranceBlue, aColorToleranceRed, aColorToleranceGreen, aColorToleranceBlue);
			// This call reads the same shifted source as the call above. The min and max gray
			// addresses are lowered by the same two-row offset.
			NativeKernels.FastBGRASplitToGrMinMaxByteAndSigned(src.ColumnsInUse, src.RowsInUse + 4, stride, srcPtr.ToInt64() - stride * 2, (short)(int)(redWeight * 256.0 + 0.5), (short)(int)(greenWeight * 256.0 + 0.5), (short)(int)(blueWeight * 256.0 + 0.5), minGrayPtr.ToInt64() - offset, maxGrayPtr.ToInt64() - offset, (int)wordBitMask, aLightToleranceGray, aColorToleranceGray);
			// Sizes are set once on each tuple, after both kernel calls have returned.
			min.ColumnsInUse = src.ColumnsInUse;
			min.RowsInUse = src.RowsInUse;
			max.ColumnsInUse = src.ColumnsInUse;
			max.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Converts rightBits into the 16-bit mask and forwards every weight and tolerance
		/// unchanged to the gray-plus-RGB min/max split.
		/// </summary>
		public static void fastBGRASplitToGrBGRMinMaxByteClearBitsSigned(Native.ExclusiveNativeBuffer src, double redWeight, double greenWeight, double blueWeight, Native.ExclusiveNativeBufferGrRGBTuple min, Native.ExclusiveNativeBufferGrRGBTuple max, int rightBits, double aLightToleranceGray, double aLightToleranceRed, double aLightToleranceGreen, double aLightToleranceBlue, double aColorToleranceGray, double aColorToleranceRed, double aColorToleranceGreen, double aColorToleranceBlue)
		{
			fastBGRASplitToGrBGRMinMaxByteAndSigned(src, redWeight, greenWeight, blueWeight, min, max, (uint)(65535 >> rightBits << rightBits), aLightToleranceGray, aLightToleranceRed, aLightToleranceGreen, aLightToleranceBlue, aColorToleranceGray, aColorToleranceRed, aColorToleranceGreen, aColorToleranceBlue);
		}

		/// <summary>
		/// Min/max split into a weighted gray plane and a green plane, unsigned. The kernel gets
		/// the shifted source, then the three weights as shorts. It then gets the output addresses
		/// in min gray, min green, max gray, max green order, each lowered by two strides. The mask
		/// and the gray and green tolerances come last.
		/// </summary>
		public static unsafe void fastBGRASplitToGrGMinMaxByteAndUnsigned(Native.ExclusiveNativeBuffer src, double redWeight, double greenWeight, double blueWeight, Native.IExclusiveNativeBufferGrGTuple min, Native.IExclusiveNativeBufferGrGTuple max, uint wordBitMask, double aLightToleranceGray, double aLightToleranceGreen, double aColorToleranceGray, double aColorToleranceGreen)
		{
			int stride = src.Stride;
			int offset = src.Stride * 2;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr minGrayPtr = min.Gray.MemoryPtr;
			System.IntPtr minGreenPtr = min.Green.MemoryPtr;
			System.IntPtr maxGrayPtr = max.Gray.MemoryPtr;
			System.IntPtr maxGreenPtr = max.Green.MemoryPtr;
			// Light tolerances come before colour tolerances, with gray before green in each pair.
			NativeKernels.FastBGRASplitToGrGMinMaxByteAndUnsigned(src.ColumnsInUse, src.RowsInUse + 4, stride, srcPtr.ToInt64() - stride * 2, (short)(int)(redWeight * 256.0 + 0.5), (short)(int)(greenWeight * 256.0 + 0.5), (short)(int)(blueWeight * 256.0 + 0.5), minGrayPtr.ToInt64() - offset, minGreenPtr.ToInt64() - offset, maxGrayPtr.ToInt64() - offset, maxGreenPtr.ToInt64() - offset, (int)wordBitMask, aLightToleranceGray, aLightToleranceGreen, aColorToleranceGray, aColorToleranceGreen);
			((Native.IExclusiveNativeBufferTuple)min).ColumnsInUse = src.ColumnsInUse;
			((Native.IExclusiveNativeBufferTuple)min).RowsInUse = src.RowsInUse;
			((Native.IExclusiveNativeBufferTuple)max).ColumnsInUse = src.ColumnsInUse;
			((Native.IExclusiveNativeBufferTuple)max).RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Mask wrapper for the unsigned gray and green min/max split. The tolerances keep their
		/// positions.
		/// </summary>
		public static void fastBGRASplitToGrGMinMaxByteClearBitsUnsigned(Native.ExclusiveNativeBuffer src, double redWeight, double greenWeight, double blueWeight, Native.IExclusiveNativeBufferGrGTuple min, Native.IExclusiveNativeBufferGrGTuple max, int rightBits, double aLightToleranceGray, double aLightToleranceGreen, double aColorToleranceGray, double aColorToleranceGreen)
		{
			fastBGRASplitToGrGMinMaxByteAndUnsigned(src, redWeight, greenWeight, blueWeight, min, max, (uint)(65535 >> rightBits << rightBits), aLightToleranceGray, aLightToleranceGreen, aColorToleranceGray, aColorToleranceGreen);
		}

		/// <summary>
		/// Signed counterpart of the unsigned gray and green min/max split, with the same argument
		/// order and the same shifting.
		/// </summary>
		public static unsafe void fastBGRASplitToGrGMinMaxByteAndSigned(Native.ExclusiveNativeBuffer src, double redWeight, double greenWeight, double blueWeight, Native.IExclusiveNativeBufferGrGTuple min, Native.IExclusiveNativeBufferGrGTuple max, uint wordBitMask, double aLightToleranceGray, double aLightToleranceGreen, double aColorToleranceGray, double aColorToleranceGreen)
		{
			int stride = src.Stride;
			int offset = src.Stride * 2;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr minGrayPtr = min.Gray.MemoryPtr;
			System.IntPtr minGreenPtr = min.Green.MemoryPtr;
			System.IntPtr maxGrayPtr = max.Gray.MemoryPtr;
			System.IntPtr maxGreenPtr = max.Green.MemoryPtr;
			NativeKernels.FastBGRASplitToGrGMinMaxByteAndSigned(src.ColumnsInUse, src.RowsInUse + 4, stride, srcPtr.ToInt64() - stride * 2, (short)(int)(redWeight * 256.0 + 0.5), (short)(int)(greenWeight * 256.0 + 0.5), (short)(int)(blueWeight * 256.0 + 0.5), minGrayPtr.ToInt64() - offset, minGreenPtr.ToInt64() - offset, maxGrayPtr.ToInt64() - offset, maxGreenPtr.ToInt64() - offset, (int)wordBitMask, aLightToleranceGray, aLightToleranceGreen, aColorToleranceGray, aColorToleranceGreen);
			((Native.IExclusiveNativeBufferTuple)min).ColumnsInUse = src.ColumnsInUse;
			((Native.IExclusiveNativeBufferTuple)min).RowsInUse = src.RowsInUse;
			((Native.IExclusiveNativeBufferTuple)max).ColumnsInUse = src.ColumnsInUse;
			((Native.IExclusiveNativeBufferTuple)max).RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Mask wrapper for the signed gray and green min/max split.
		/// </summary>
		public static void fastBGRASplitToGrGMinMaxByteClearBitsSigned(Native.ExclusiveNativeBuffer src, double redWeight, double greenWeight, double blueWeight, Native.IExclusiveNativeBufferGrGTuple min, Native.IExclusiveNativeBufferGrGTuple max, int rightBits, double aLightToleranceGray, double aLightToleranceGreen, double aColorToleranceGray, double aColorToleranceGreen)
		{
			fastBGRASplitToGrGMinMaxByteAndSigned(src, redWeight, greenWeight, blueWeight, min, max, (uint)(65535 >> rightBits << rightBits), aLightToleranceGray, aLightToleranceGreen, aColorToleranceGray, aColorToleranceGreen);
		}

		/// <summary>
		/// Snapshot gray and green min/max split, unsigned. The ClearBits wrapper below passes its
		/// gray and green tolerances into the parameters named aLightToleranceRed and
		/// aLightToleranceGreen, and its colour pair the same way, matched by position. Sizes are
		/// written through the IExclusiveNativeBufferTuple cast after the call.
		/// </summary>
		public static unsafe void fastBGRASplitSnapshotToGrGMinMaxByteAndUnsigned(Native.ExclusiveNativeSnapshotBuffer src, double redWeight, double greenWeight, double blueWeight, Native.IExclusiveNativeBufferGrGTuple min, Native.IExclusiveNativeBufferGrGTuple max, uint wordBitMask, double aLightToleranceRed, double aLightToleranceGreen, double aColorToleranceRed, double aColorToleranceGreen, int xReg)
		{
			int stride = src.Stride;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr minGrayPtr = min.Gray.MemoryPtr;
			System.IntPtr minGreenPtr = min.Green.MemoryPtr;
			System.IntPtr maxGrayPtr = max.Gray.MemoryPtr;
			System.IntPtr maxGreenPtr = max.Green.MemoryPtr;
			// Reaches the overload of FastBGRASplitToGrGMinMaxByteAndUnsigned that takes TopLine,
			// xReg, CircularRowsMask and plain pointers, with no two-row shift.
			NativeKernels.FastBGRASplitToGrGMinMaxByteAndUnsigned(src.ColumnsInUse, src.RowsInUse, stride, (int)src.TopLine, xReg, (ulong)src.CircularRowsMask, srcPtr.ToPointer(), (short)(int)(redWeight * 256.0 + 0.5), (short)(int)(greenWeight * 256.0 + 0.5), (short)(int)(blueWeight * 256.0 + 0.5), minGrayPtr.ToPointer(), minGreenPtr.ToPointer(), maxGrayPtr.ToPointer(), maxGreenPtr.ToPointer(), (int)wordBitMask, aLightToleranceRed, aLightToleranceGreen, aColorToleranceRed, aColorToleranceGreen);
			((Native.IExclusiveNativeBufferTuple)min).ColumnsInUse = src.ColumnsInUse;
			((Native.IExclusiveNativeBufferTuple)min).RowsInUse = src.RowsInUse;
			((Native.IExclusiveNativeBufferTuple)max).ColumnsInUse = src.ColumnsInUse;
			((Native.IExclusiveNativeBufferTuple)max).RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Mask wrapper. aLightToleranceGray and aColorToleranceGray land in the snapshot method's
		/// parameters ending in Red, because arguments are matched by position.
		/// </summary>
		public static void fastBGRASplitSnapshotToGrGMinMaxByteClearBitsUnsigned(Native.ExclusiveNativeSnapshotBuffer src, double redWeight, double greenWeight, double blueWeight, Native.IExclusiveNativeBufferGrGTuple min, Native.IExclusiveNativeBufferGrGTuple max, int rightBits, double aLightToleranceGray, double aLightToleranceGreen, double aColorToleranceGray, double aColorToleranceGreen, int xReg)
		{
			fastBGRASplitSnapshotToGrGMinMaxByteAndUnsigned(src, redWeight, greenWeight, blueWeight, min, max, (uint)(65535 >> rightBits << rightBits), aLightToleranceGray, aLightToleranceGreen, aColorToleranceGray, aColorToleranceGreen, xReg);
		}

		/// <summary>
		/// Signed snapshot form. It calls FastBGRASplitSnapshotToGrGMinMaxByteAndSigned with the
		/// same argument layout as the unsigned snapshot form.
		/// </summary>
		public static unsafe void fastBGRASplitSnapshotToGrGMinMaxByteAndSigned(Native.ExclusiveNativeSnapshotBuffer src, double redWeight, double greenWeight, double blueWeight, Native.IExclusiveNativeBufferGrGTuple min, Native.IExclusiveNativeBufferGrGTuple max, uint wordBitMask, double aLightToleranceRed, double aLightToleranceGreen, double aColorToleranceRed, double aColorToleranceGreen, int xReg)
		{
			int stride = src.Stride;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr minGrayPtr = min.Gray.MemoryPtr;
			System.IntPtr minGreenPtr = min.Green.MemoryPtr;
			System.IntPtr maxGrayPtr = max.Gray.MemoryPtr;
			System.IntPtr maxGreenPtr = max.Green.MemoryPtr;
			NativeKernels.FastBGRASplitSnapshotToGrGMinMaxByteAndSigned(src.ColumnsInUse, src.RowsInUse, stride, (int)src.TopLine, xReg, (ulong)src.CircularRowsMask, srcPtr.ToPointer(), (short)(int)(redWeight * 256.0 + 0.5), (short)(int)(greenWeight * 256.0 + 0.5), (short)(int)(blueWeight * 256.0 + 0.5), minGrayPtr.ToPointer(), minGreenPtr.ToPointer(), maxGrayPtr.ToPointer(), maxGreenPtr.ToPointer(), (int)wordBitMask, aLightToleranceRed, aLightToleranceGreen, aColorToleranceRed, aColorToleranceGreen);
			((Native.IExclusiveNativeBufferTuple)min).ColumnsInUse = src.ColumnsInUse;
			((Native.IExclusiveNativeBufferTuple)min).RowsInUse = src.RowsInUse;
			((Native.IExclusiveNativeBufferTuple)max).ColumnsInUse = src.ColumnsInUse;
			((Native.IExclusiveNativeBufferTuple)max).RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Mask wrapper for the signed snapshot gray and green split, with the same positional
		/// mapping of tolerances as the unsigned wrapper.
		/// </summary>
		public static void fastBGRASplitSnapshotToGrGMinMaxByteClearBitsSigned(Native.ExclusiveNativeSnapshotBuffer src, double redWeight, double greenWeight, double blueWeight, Native.IExclusiveNativeBufferGrGTuple min, Native.IExclusiveNativeBufferGrGTuple max, int rightBits, double aLightToleranceGray, double aLightToleranceGreen, double aColorToleranceGray, double aColorToleranceGreen, int xReg)
		{
			fastBGRASplitSnapshotToGrGMinMaxByteAndSigned(src, redWeight, greenWeight, blueWeight, min, max, (uint)(65535 >> rightBits << rightBits), aLightToleranceGray, aLightToleranceGreen, aColorToleranceGray, aColorToleranceGreen, xReg);
		}

		/// <summary>
		/// Passes src1, src2, map, the mask byte and dst to BlendImagesByte. src1's full Width and
		/// Height are used rather than ColumnsInUse and RowsInUse, with an origin of 0, 0. Only
		/// src1's stride is passed, so src2, map and dst are walked with it. dst's ColumnsInUse and
		/// RowsInUse are left as they were.
		/// </summary>
		public static unsafe void BlendImagesByte(Native.ExclusiveNativeBuffer src1, Native.ExclusiveNativeBuffer src2, Native.ExclusiveNativeBuffer dst, Native.ExclusiveNativeBuffer map, byte mask)
		{
			System.IntPtr src1Ptr = src1.MemoryPtr;
			int stride = src1.Stride;
			int width = src1.Width;
			int height = src1.Height;
			System.IntPtr src2Ptr = src2.MemoryPtr;
			System.IntPtr mapPtr = map.MemoryPtr;
			System.IntPtr dstPtr = dst.MemoryPtr;
			// The two zeros are the origin that accompanies width and height in the kernel's
			// argument list, so the region starts at the first pixel.
			NativeKernels.BlendImagesByte(src1Ptr.ToPointer(), stride, 0, 0, width, height, src2Ptr.ToPointer(), mapPtr.ToPointer(), mask, dstPtr.ToPointer());
		}

		/// <summary>
		/// Applies three float coefficients over src's full Width × Height pixels. No stride is
		/// passed, so the kernel receives a pixel count rather than rows.
		/// </summary>
		public static unsafe void fastBGRAChannelMultiply(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer dst, float fRedCoefficient, float fGreenCoefficient, float fBlueCoefficient)
		{
			// Taken from the allocated size, not from the used size. Example: a 640 × 480 buffer
			// gives 307200 pixels even if RowsInUse is smaller.
			int pixelCount = src.Width * src.Height;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr dstPtr = dst.MemoryPtr;
			NativeKernels.FastBGRAChannelMultiply(srcPtr.ToPointer(), dstPtr.ToPointer(), pixelCount, fRedCoefficient, fGreenCoefficient, fBlueCoefficient);
			// Reference comparison. When dst is the same object as src the call runs in place and
			// the size is left alone. Otherwise dst takes src's used size.
			if ((object)dst != (object)src)
			{
				dst.ColumnsInUse = src.ColumnsInUse;
				dst.RowsInUse = src.RowsInUse;
			}
		}

		/// <summary>
		/// Bytewise AND kernel over X and Y into Res. X and Y must match in used size, and Res must
		/// be at least that large in allocated Width and Height. Each buffer's own stride is
		/// passed, so the strides may differ. The kernel's bool is returned, and Res takes X's used
		/// size.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public static unsafe bool fastOperatorANDByte(Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			// This check runs first, so when X and Y differ and Res is also too small, only the
			// X/Y message is thrown. Example: X and Y both 100 × 50 pass here, and a Res with
			// Width 80 then fails the next check.
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					// The bool from the kernel is returned unchanged. Res's size is updated before
					// the return whatever that value is.
					bool result = NativeKernels.FastOperatorANDByte(X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, (byte*)xPtr.ToPointer(), (byte*)yPtr.ToPointer(), (byte*)resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return result;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Same checks, size update and bool return as fastOperatorANDByte. Only the kernel entry,
		/// FastOperatorANDByte256, differs.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public static unsafe bool fastOperatorANDByte_256(Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					bool result = NativeKernels.FastOperatorANDByte256(X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, (byte*)xPtr.ToPointer(), (byte*)yPtr.ToPointer(), (byte*)resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return result;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// OR counterpart, with the same checks, per-buffer strides, size update and bool return.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public static unsafe bool fastOperatorORByte(Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					bool result = NativeKernels.FastOperatorORByte(X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, (byte*)xPtr.ToPointer(), (byte*)yPtr.ToPointer(), (byte*)resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return result;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Runs FastLowerOrEqualUnsignedByte over X and Y into Res. Unlike the AND and OR methods,
		/// nothing is returned. A size mismatch between X and Y, or a Res smaller than X's used
		/// area, throws ArgumentException before the kernel runs.
		/// </summary>
		public static unsafe void fastLowerOrEqualUnsignedByte(Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					// Three strides are passed, in X, Y, Res order, followed by the three pointers
					// in the same order.
					NativeKernels.FastLowerOrEqualUnsignedByte(X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, xPtr.ToPointer(), yPtr.ToPointer(), resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Same size checks and size update as fastLowerOrEqualUnsignedByte. aConst goes to the
		/// Const kernel entry as its first argument, ahead of the sizes and strides.
		/// </summary>
		public static unsafe void probably_broken_fastLowerOrEqualUnsignedByte(byte aConst, Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					NativeKernels.FastLowerOrEqualUnsignedByteConst(aConst, X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, xPtr.ToPointer(), yPtr.ToPointer(), resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Same checks and argument layout as fastLowerOrEqualUnsignedByte. Only the kernel entry
		/// differs.
		/// </summary>
		public static unsafe void fastLowerOrEqualUnsignedByteOr(Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					NativeKernels.FastLowerOrEqualUnsignedByteOr(X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, xPtr.ToPointer(), yPtr.ToPointer(), resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Const variant of fastLowerOrEqualUnsignedByteOr. aConst is passed first and everything
		/// else keeps its position.
		/// </summary>
		public static unsafe void probably_broken_fastLowerOrEqualUnsignedByteOr(byte aConst, Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					NativeKernels.FastLowerOrEqualUnsignedByteOrConst(aConst, X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, xPtr.ToPointer(), yPtr.ToPointer(), resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Greater-or-equal entry with the same X/Y match rule, the same Res capacity rule and the
		/// same size update as the lower-or-equal methods.
		/// </summary>
		public static unsafe void fastGreaterOrEqualUnsignedByte(Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					NativeKernels.FastGreaterOrEqualUnsignedByte(X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, xPtr.ToPointer(), yPtr.ToPointer(), resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Const variant of fastGreaterOrEqualUnsignedByte, with aConst passed first.
		/// </summary>
		public static unsafe void probably_broken_fastGreaterOrEqualUnsignedByte(byte aConst, Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					NativeKernels.FastGreaterOrEqualUnsignedByteConst(aConst, X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, xPtr.ToPointer(), yPtr.ToPointer(), resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Or entry of the unsigned greater-or-equal kernel, checked the same way.
		/// </summary>
		public static unsafe void fastGreaterOrEqualUnsignedByteOr(Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					NativeKernels.FastGreaterOrEqualUnsignedByteOr(X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, xPtr.ToPointer(), yPtr.ToPointer(), resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Const variant of fastGreaterOrEqualUnsignedByteOr, with aConst passed first.
		/// </summary>
		public static unsafe void probably_broken_fastGreaterOrEqualUnsignedByteOr(byte aConst, Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					NativeKernels.FastGreaterOrEqualUnsignedByteOrConst(aConst, X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, xPtr.ToPointer(), yPtr.ToPointer(), resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Signed lower-or-equal entry. The checks and the size update are the same as for the
		/// unsigned methods, and only the kernel differs.
		/// </summary>
		public static unsafe void fastLowerOrEqualSignedByte(Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					NativeKernels.FastLowerOrEqualSignedByte(X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, xPtr.ToPointer(), yPtr.ToPointer(), resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Or entry of the signed lower-or-equal kernel.
		/// </summary>
		public static unsafe void fastLowerOrEqualSignedByteOr(Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					NativeKernels.FastLowerOrEqualSignedByteOr(X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, xPtr.ToPointer(), yPtr.ToPointer(), resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Signed greater-or-equal entry, with the same checks.
		/// </summary>
		public static unsafe void fastGreaterOrEqualSignedByte(Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					NativeKernels.FastGreaterOrEqualSignedByte(X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, xPtr.ToPointer(), yPtr.ToPointer(), resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Or entry of the signed greater-or-equal kernel.
		/// </summary>
		public static unsafe void fastGreaterOrEqualSignedByteOr(Native.ExclusiveNativeBuffer X, Native.ExclusiveNativeBuffer Y, Native.ExclusiveNativeBuffer Res)
		{
			if (X.ColumnsInUse == Y.ColumnsInUse && X.RowsInUse == Y.RowsInUse)
			{
				if (X.ColumnsInUse <= Res.Width && X.RowsInUse <= Res.Height)
				{
					System.IntPtr xPtr = X.MemoryPtr;
					System.IntPtr yPtr = Y.MemoryPtr;
					System.IntPtr resPtr = Res.MemoryPtr;
					NativeKernels.FastGreaterOrEqualSignedByteOr(X.ColumnsInUse, X.RowsInUse, X.Stride, Y.Stride, Res.Stride, xPtr.ToPointer(), yPtr.ToPointer(), resPtr.ToPointer());
					Res.ColumnsInUse = X.ColumnsInUse;
					Res.RowsInUse = X.RowsInUse;
					return;
				}
				throw new System.ArgumentException("(X->ColumnsInUse > Res->Width) || (X->RowsInUse > Res->Height)");
			}
			throw new System.ArgumentException("(X->ColumnsInUse != Y->ColumnsInUse) || X->RowsInUse != Y->RowsInUse)");
		}

		/// <summary>
		/// Three-input range call. aMin and aMax must match aX's used size exactly, and aRes must
		/// be at least that large in allocated size. The checks run for min, then max, then result.
		/// Each message includes the actual numbers through string.Format.
		/// </summary>
		public static unsafe void fastLowerOrEqualAndGreaterOrEqualSignedByte(Native.ExclusiveNativeBuffer aX, Native.ExclusiveNativeBuffer aMin, Native.ExclusiveNativeBuffer aMax, Native.ExclusiveNativeBuffer aRes)
		{
			if (aX.ColumnsInUse == aMin.ColumnsInUse && aX.RowsInUse == aMin.RowsInUse)
			{
				if (aX.ColumnsInUse == aMax.ColumnsInUse && aX.RowsInUse == aMax.RowsInUse)
				{
					if (aX.ColumnsInUse <= aRes.Width && aX.RowsInUse <= aRes.Height)
					{
						System.IntPtr xPtr = aX.MemoryPtr;
						System.IntPtr minPtr = aMin.MemoryPtr;
						System.IntPtr maxPtr = aMax.MemoryPtr;
						System.IntPtr resPtr = aRes.MemoryPtr;
						NativeKernels.FastLowerOrEqualAndGreaterOrEqualSignedByte(aX.ColumnsInUse, aX.RowsInUse, aX.Stride, aMin.Stride, aMax.Stride, aRes.Stride, xPtr.ToPointer(), minPtr.ToPointer(), maxPtr.ToPointer(), resPtr.ToPointer());
						aRes.ColumnsInUse = aX.ColumnsInUse;
						aRes.RowsInUse = aX.RowsInUse;
						return;
					}
					// Example: aX using 640 × 480 with a 320 × 480 aRes gives "(aX->ColumnsInUse
					// 640 > aRes->Width 320) || (aX->RowsInUse 480 > aRes->Height 480)".
					throw new System.ArgumentException(string.Format("(aX->ColumnsInUse {0} > aRes->Width {1}) || (aX->RowsInUse {2} > aRes->Height {3})", new object[4]
					{
						aX.ColumnsInUse,
						aRes.Width,
						aX.RowsInUse,
						aRes.Height
					}));
				}
				throw new System.ArgumentException(string.Format("(aX->ColumnsInUse {0} != aMax->ColumnsInUse {1}) || aX->RowsInUse {2} != aMax->RowsInUse {3})", new object[4]
				{
					aX.ColumnsInUse,
					aMax.ColumnsInUse,
					aX.RowsInUse,
					aMax.RowsInUse
				}));
			}
			throw new System.ArgumentException(string.Format("(aX->ColumnsInUse {0} != aMin->ColumnsInUse {1}) || aX->RowsInUse {2} != aMin->RowsInUse {3})", new object[4]
			{
				aX.ColumnsInUse,
				aMin.ColumnsInUse,
				aX.RowsInUse,
				aMin.RowsInUse
			}));
		}

		/// <summary>
		/// Private twin of fastLowerOrEqualAndGreaterOrEqualSignedByte, with the same checks,
		/// messages and kernel call.
		/// </summary>
		private static unsafe void fastLowerOrEqualAndGreaterOrEqualSignedByte2Core(Native.ExclusiveNativeBuffer aX, Native.ExclusiveNativeBuffer aMin, Native.ExclusiveNativeBuffer aMax, Native.ExclusiveNativeBuffer aRes)
		{
			if (aX.ColumnsInUse == aMin.ColumnsInUse && aX.RowsInUse == aMin.RowsInUse)
			{
				if (aX.ColumnsInUse == aMax.ColumnsInUse && aX.RowsInUse == aMax.RowsInUse)
				{
					if (aX.ColumnsInUse <= aRes.Width && aX.RowsInUse <= aRes.Height)
					{
						System.IntPtr xPtr = aX.MemoryPtr;
						System.IntPtr minPtr = aMin.MemoryPtr;
						System.IntPtr maxPtr = aMax.MemoryPtr;
						System.IntPtr resPtr = aRes.MemoryPtr;
						NativeKernels.FastLowerOrEqualAndGreaterOrEqualSignedByte(aX.ColumnsInUse, aX.RowsInUse, aX.Stride, aMin.Stride, aMax.Stride, aRes.Stride, xPtr.ToPointer(), minPtr.ToPointer(), maxPtr.ToPointer(), resPtr.ToPointer());
						aRes.ColumnsInUse = aX.ColumnsInUse;
						aRes.RowsInUse = aX.RowsInUse;
						return;
					}
					throw new System.ArgumentException(string.Format("(aX->ColumnsInUse {0} > aRes->Width {1}) || (aX->RowsInUse {2} > aRes->Height {3})", new object[4]
					{
						aX.ColumnsInUse,
						aRes.Width,
						aX.RowsInUse,
						aRes.Height
					}));
				}
				throw new System.ArgumentException(string.Format("(aX->ColumnsInUse {0} != aMax->ColumnsInUse {1}) || aX->RowsInUse {2} != aMax->RowsInUse {3})", new object[4]
				{
					aX.ColumnsInUse,
					aMax.ColumnsInUse,
					aX.RowsInUse,
					aMax.RowsInUse
				}));
			}
			throw new System.ArgumentException(string.Format("(aX->ColumnsInUse {0} != aMin->ColumnsInUse {1}) || aX->RowsInUse {2} != aMin->RowsInUse {3})", new object[4]
			{
				aX.ColumnsInUse,
				aMin.ColumnsInUse,
				aX.RowsInUse,
				aMin.RowsInUse
			}));
		}

		/// <summary>
		/// Same three checks in the same order as the non-Or form, but the messages are fixed
		/// strings without the sizes. The kernel is the Or entry.
		/// </summary>
		public static unsafe void fastLowerOrEqualAndGreaterOrEqualSignedByteOr(Native.ExclusiveNativeBuffer aX, Native.ExclusiveNativeBuffer aMin, Native.ExclusiveNativeBuffer aMax, Native.ExclusiveNativeBuffer aRes)
		{
			if (aX.ColumnsInUse == aMin.ColumnsInUse && aX.RowsInUse == aMin.RowsInUse)
			{
				if (aX.ColumnsInUse == aMax.ColumnsInUse && aX.RowsInUse == aMax.RowsInUse)
				{
					if (aX.ColumnsInUse <= aRes.Width && aX.RowsInUse <= aRes.Height)
					{
						System.IntPtr xPtr = aX.MemoryPtr;
						System.IntPtr minPtr = aMin.MemoryPtr;
						System.IntPtr maxPtr = aMax.MemoryPtr;
						System.IntPtr resPtr = aRes.MemoryPtr;
						NativeKernels.FastLowerOrEqualAndGreaterOrEqualSignedByteOr(aX.ColumnsInUse, aX.RowsInUse, aX.Stride, aMin.Stride, aMax.Stride, aRes.Stride, xPtr.ToPointer(), minPtr.ToPointer(), maxPtr.ToPointer(), resPtr.ToPointer());
						aRes.ColumnsInUse = aX.ColumnsInUse;
						aRes.RowsInUse = aX.RowsInUse;
						return;
					}
					throw new System.ArgumentException("(aX->ColumnsInUse > aRes->Width) || (aX->RowsInUse > aRes->Height)");
				}
				throw new System.ArgumentException("(aX->ColumnsInUse != aMax->ColumnsInUse) || aX->RowsInUse != aMax->RowsInUse)");
			}
			throw new System.ArgumentException("(aX->ColumnsInUse != aMin->ColumnsInUse) || aX->RowsInUse != aMin->RowsInUse)");
		}

		/// <summary>
		/// Same checks and layout as fastLowerOrEqualAndGreaterOrEqualSignedByteOr, calling the
		/// OrRef kernel entry instead.
		/// </summary>
		public static unsafe void fastLowerOrEqualAndGreaterOrEqualSignedByteOr_ref(Native.ExclusiveNativeBuffer aX, Native.ExclusiveNativeBuffer aMin, Native.ExclusiveNativeBuffer aMax, Native.ExclusiveNativeBuffer aRes)
		{
			if (aX.ColumnsInUse == aMin.ColumnsInUse && aX.RowsInUse == aMin.RowsInUse)
			{
				if (aX.ColumnsInUse == aMax.ColumnsInUse && aX.RowsInUse == aMax.RowsInUse)
				{
					if (aX.ColumnsInUse <= aRes.Width && aX.RowsInUse <= aRes.Height)
					{
						System.IntPtr xPtr = aX.MemoryPtr;
						System.IntPtr minPtr = aMin.MemoryPtr;
						System.IntPtr maxPtr = aMax.MemoryPtr;
						System.IntPtr resPtr = aRes.MemoryPtr;
						NativeKernels.FastLowerOrEqualAndGreaterOrEqualSignedByteOrRef(aX.ColumnsInUse, aX.RowsInUse, aX.Stride, aMin.Stride, aMax.Stride, aRes.Stride, xPtr.ToPointer(), minPtr.ToPointer(), maxPtr.ToPointer(), resPtr.ToPointer());
						aRes.ColumnsInUse = aX.ColumnsInUse;
						aRes.RowsInUse = aX.RowsInUse;
						return;
					}
					throw new System.ArgumentException("(aX->ColumnsInUse > aRes->Width) || (aX->RowsInUse > aRes->Height)");
				}
				throw new System.ArgumentException("(aX->ColumnsInUse != aMax->ColumnsInUse) || aX->RowsInUse != aMax->RowsInUse)");
			}
			throw new System.ArgumentException("(aX->ColumnsInUse != aMin->ColumnsInUse) || aX->RowsInUse != aMin->RowsInUse)");
		}

		/// <summary>
		/// Private twin of the Or method above, with the same checks and the same kernel entry.
		/// </summary>
		private static unsafe void fastLowerOrEqualAndGreaterOrEqualSignedByteOr2Core(Native.ExclusiveNativeBuffer aX, Native.ExclusiveNativeBuffer aMin, Native.ExclusiveNativeBuffer aMax, Native.ExclusiveNativeBuffer aRes)
		{
			if (aX.ColumnsInUse == aMin.ColumnsInUse && aX.RowsInUse == aMin.RowsInUse)
			{
				if (aX.ColumnsInUse == aMax.ColumnsInUse && aX.RowsInUse == aMax.RowsInUse)
				{
					if (aX.ColumnsInUse <= aRes.Width && aX.RowsInUse <= aRes.Height)
					{
						System.IntPtr xPtr = aX.MemoryPtr;
						System.IntPtr minPtr = aMin.MemoryPtr;
						System.IntPtr maxPtr = aMax.MemoryPtr;
						System.IntPtr resPtr = aRes.MemoryPtr;
						NativeKernels.FastLowerOrEqualAndGreaterOrEqualSignedByteOr(aX.ColumnsInUse, aX.RowsInUse, aX.Stride, aMin.Stride, aMax.Stride, aRes.Stride, xPtr.ToPointer(), minPtr.ToPointer(), maxPtr.ToPointer(), resPtr.ToPointer());
						aRes.ColumnsInUse = aX.ColumnsInUse;
						aRes.RowsInUse = aX.RowsInUse;
						return;
					}
					throw new System.ArgumentException("(aX->ColumnsInUse > aRes->Width) || (aX->RowsInUse > aRes->Height)");
				}
				throw new System.ArgumentException("(aX->ColumnsInUse != aMax->ColumnsInUse) || aX->RowsInUse != aMax->RowsInUse)");
			}
			throw new System.ArgumentException("(aX->ColumnsInUse != aMin->ColumnsInUse) || aX->RowsInUse != aMin->RowsInUse)");
		}

		/// <summary>
		/// Adds aMask as a fifth buffer. After the min, max and result checks, aMask must also
		/// cover aX's used size in allocated Width and Height. The mask's stride comes first among
		/// the five strides, and its address first among the pointers.
		/// </summary>
		public static unsafe void fastLowerOrEqualAndGreaterOrEqualWithAndMaskSignedByteOr(Native.ExclusiveNativeBuffer aMask, Native.ExclusiveNativeBuffer aX, Native.ExclusiveNativeBuffer aMin, Native.ExclusiveNativeBuffer aMax, Native.ExclusiveNativeBuffer aRes)
		{
			if (aX.ColumnsInUse == aMin.ColumnsInUse && aX.RowsInUse == aMin.RowsInUse)
			{
				if (aX.ColumnsInUse == aMax.ColumnsInUse && aX.RowsInUse == aMax.RowsInUse)
				{
					if (aX.ColumnsInUse <= aRes.Width && aX.RowsInUse <= aRes.Height)
					{
						// This check comes last, so an undersized aMask is reported only once the
						// other three checks have passed.
						if (aX.ColumnsInUse <= aMask.Width && aX.RowsInUse <= aMask.Height)
						{
							System.IntPtr maskPtr = aMask.MemoryPtr;
							System.IntPtr xPtr = aX.MemoryPtr;
							System.IntPtr minPtr = aMin.MemoryPtr;
							System.IntPtr maxPtr = aMax.MemoryPtr;
							System.IntPtr resPtr = aRes.MemoryPtr;
							NativeKernels.FastLowerOrEqualAndGreaterOrEqualWithAndMaskSignedByteOr(aX.ColumnsInUse, aX.RowsInUse, aMask.Stride, aX.Stride, aMin.Stride, aMax.Stride, aRes.Stride, maskPtr.ToPointer(), xPtr.ToPointer(), minPtr.ToPointer(), maxPtr.ToPointer(), resPtr.ToPointer());
							aRes.ColumnsInUse = aX.ColumnsInUse;
							aRes.RowsInUse = aX.RowsInUse;
							return;
						}
						throw new System.ArgumentException("(aX->ColumnsInUse > aMask->Width) || (aX->RowsInUse > aMask->Height)");
					}
					throw new System.ArgumentException("(aX->ColumnsInUse > aRes->Width) || (aX->RowsInUse > aRes->Height)");
				}
				throw new System.ArgumentException("(aX->ColumnsInUse != aMax->ColumnsInUse) || aX->RowsInUse != aMax->RowsInUse)");
			}
			throw new System.ArgumentException("(aX->ColumnsInUse != aMin->ColumnsInUse) || aX->RowsInUse != aMin->RowsInUse)");
		}

		/// <summary>
		/// Same checks and argument layout as the masked Or method, calling the WithAndMask OrRef
		/// kernel entry.
		/// </summary>
		public static unsafe void fastLowerOrEqualAndGreaterOrEqualWithAndMaskSignedByteOr_ref(Native.ExclusiveNativeBuffer aMask, Native.ExclusiveNativeBuffer aX, Native.ExclusiveNativeBuffer aMin, Native.ExclusiveNativeBuffer aMax, Native.ExclusiveNativeBuffer aRes)
		{
			if (aX.ColumnsInUse == aMin.ColumnsInUse && aX.RowsInUse == aMin.RowsInUse)
			{
				if (aX.ColumnsInUse == aMax.ColumnsInUse && aX.RowsInUse == aMax.RowsInUse)
				{
					if (aX.ColumnsInUse <= aRes.Width && aX.RowsInUse <= aRes.Height)
					{
						if (aX.ColumnsInUse <= aMask.Width && aX.RowsInUse <= aMask.Height)
						{
							System.IntPtr maskPtr = aMask.MemoryPtr;
							System.IntPtr xPtr = aX.MemoryPtr;
							System.IntPtr minPtr = aMin.MemoryPtr;
							System.IntPtr maxPtr = aMax.MemoryPtr;
							System.IntPtr resPtr = aRes.MemoryPtr;
							NativeKernels.FastLowerOrEqualAndGreaterOrEqualWithAndMaskSignedByteOrRef(aX.ColumnsInUse, aX.RowsInUse, aMask.Stride, aX.Stride, aMin.Stride, aMax.Stride, aRes.Stride, maskPtr.ToPointer(), xPtr.ToPointer(), minPtr.ToPointer(), maxPtr.ToPointer(), resPtr.ToPointer());
							aRes.ColumnsInUse = aX.ColumnsInUse;
							aRes.RowsInUse = aX.RowsInUse;
							return;
						}
						throw new System.ArgumentException("(aX->ColumnsInUse > aMask->Width) || (aX->RowsInUse > aMask->Height)");
					}
					throw new System.ArgumentException("(aX->ColumnsInUse > aRes->Width) || (aX->RowsInUse > aRes->Height)");
				}
				throw new System.ArgumentException("(aX->ColumnsInUse != aMax->ColumnsInUse) || aX->RowsInUse != aMax->RowsInUse)");
			}
			throw new System.ArgumentException("(aX->ColumnsInUse != aMin->ColumnsInUse) || aX->RowsInUse != aMin->RowsInUse)");
		}

		/// <summary>
		/// AndNot-mask variant with the same four checks in the same order, the mask stride and
		/// pointer first, and the same size update.
		/// </summary>
		public static unsafe void fastLowerOrEqualAndGreaterOrEqualWithAndNotMaskSignedByteOr(Native.ExclusiveNativeBuffer aMask, Native.ExclusiveNativeBuffer aX, Native.ExclusiveNativeBuffer aMin, Native.ExclusiveNativeBuffer aMax, Native.ExclusiveNativeBuffer aRes)
		{
			if (aX.ColumnsInUse == aMin.ColumnsInUse && aX.RowsInUse == aMin.RowsInUse)
			{
				if (aX.ColumnsInUse == aMax.ColumnsInUse && aX.RowsInUse == aMax.RowsInUse)
				{
					if (aX.ColumnsInUse <= aRes.Width && aX.RowsInUse <= aRes.Height)
					{
						if (aX.ColumnsInUse <= aMask.Width && aX.RowsInUse <= aMask.Height)
						{
							System.IntPtr maskPtr = aMask.MemoryPtr;
							System.IntPtr xPtr = aX.MemoryPtr;
							System.IntPtr minPtr = aMin.MemoryPtr;
							System.IntPtr maxPtr = aMax.MemoryPtr;
							System.IntPtr resPtr = aRes.MemoryPtr;
							NativeKernels.FastLowerOrEqualAndGreaterOrEqualWithAndNotMaskSignedByteOr(aX.ColumnsInUse, aX.RowsInUse, aMask.Stride, aX.Stride, aMin.Stride, aMax.Stride, aRes.Stride, maskPtr.ToPointer(), xPtr.ToPointer(), minPtr.ToPointer(), maxPtr.ToPointer(), resPtr.ToPointer());
							aRes.ColumnsInUse = aX.ColumnsInUse;
							aRes.RowsInUse = aX.RowsInUse;
							return;
						}
						throw new System.ArgumentException("(aX->ColumnsInUse > aMask->Width) || (aX->RowsInUse > aMask->Height)");
					}
					throw new System.ArgumentException("(aX->ColumnsInUse > aRes->Width) || (aX->RowsInUse > aRes->Height)");
				}
				throw new System.ArgumentException("(aX->ColumnsInUse != aMax->ColumnsInUse) || aX->RowsInUse != aMax->RowsInUse)");
			}
			throw new System.ArgumentException("(aX->ColumnsInUse != aMin->ColumnsInUse) || aX->RowsInUse != aMin->RowsInUse)");
		}

		/// <summary>
		/// Ref entry of the AndNot-mask variant, checked and laid out the same way.
		/// </summary>
		public static unsafe void fastLowerOrEqualAndGreaterOrEqualWithAndNotMaskSignedByteOr_ref(Native.ExclusiveNativeBuffer aMask, Native.ExclusiveNativeBuffer aX, Native.ExclusiveNativeBuffer aMin, Native.ExclusiveNativeBuffer aMax, Native.ExclusiveNativeBuffer aRes)
		{
			if (aX.ColumnsInUse == aMin.ColumnsInUse && aX.RowsInUse == aMin.RowsInUse)
			{
				if (aX.ColumnsInUse == aMax.ColumnsInUse && aX.RowsInUse == aMax.RowsInUse)
				{
					if (aX.ColumnsInUse <= aRes.Width && aX.RowsInUse <= aRes.Height)
					{
						if (aX.ColumnsInUse <= aMask.Width && aX.RowsInUse <= aMask.Height)
						{
							System.IntPtr maskPtr = aMask.MemoryPtr;
							System.IntPtr xPtr = aX.MemoryPtr;
							System.IntPtr minPtr = aMin.MemoryPtr;
							System.IntPtr maxPtr = aMax.MemoryPtr;
							System.IntPtr resPtr = aRes.MemoryPtr;
							NativeKernels.FastLowerOrEqualAndGreaterOrEqualWithAndNotMaskSignedByteOrRef(aX.ColumnsInUse, aX.RowsInUse, aMask.Stride, aX.Stride, aMin.Stride, aMax.Stride, aRes.Stride, maskPtr.ToPointer(), xPtr.ToPointer(), minPtr.ToPointer(), maxPtr.ToPointer(), resPtr.ToPointer());
							aRes.ColumnsInUse = aX.ColumnsInUse;
							aRes.RowsInUse = aX.RowsInUse;
							return;
						}
						throw new System.ArgumentException("(aX->ColumnsInUse > aMask->Width) || (aX->RowsInUse > aMask->Height)");
					}
					throw new System.ArgumentException("(aX->ColumnsInUse > aRes->Width) || (aX->RowsInUse > aRes->Height)");
				}
				throw new System.ArgumentException("(aX->ColumnsInUse != aMax->ColumnsInUse) || aX->RowsInUse != aMax->RowsInUse)");
			}
			throw new System.ArgumentException("(aX->ColumnsInUse != aMin->ColumnsInUse) || aX->RowsInUse != aMin->RowsInUse)");
		}

		/// <summary>
		/// Runs one kernel over two sets of min, max and average tuples, each holding gray, red,
		/// green and blue planes, plus a feature map, and writes aResult. aAvg2 must match aMin1
		/// and aMax1 in used size, and aAvg1 must match aMin2 and aMax2. Both averages must fit
		/// within aResult and aFeatureMap. In the messages, aX2 stands for aAvg2, aX1 for aAvg1,
		/// aMask for aFeatureMap and aRes for aResult.
		/// </summary>
		public static unsafe void fastLowerOrEqualAndGreaterOrEqualSignedByte2ImagesBothDirection(Native.ExclusiveNativeBuffer aFeatureMap, Native.ExclusiveNativeBufferGrRGBTuple aMin1, Native.ExclusiveNativeBufferGrRGBTuple aMax1, Native.ExclusiveNativeBufferGrRGBTuple aAvg1, Native.ExclusiveNativeBufferGrRGBTuple aMin2, Native.ExclusiveNativeBufferGrRGBTuple aMax2, Native.ExclusiveNativeBufferGrRGBTuple aAvg2, Native.ExclusiveNativeBuffer aResult)
		{
			if (aMin1.R.ColumnsInUse == aMin1.R.ColumnsInUse && aMin1.G.ColumnsInUse == aMin1.G.ColumnsInUse && aMin1.B.ColumnsInUse == aMin1.B.ColumnsInUse && aMin1.Gray.ColumnsInUse == aMin1.Gray.ColumnsInUse && aMin1.R.RowsInUse == aMin1.R.RowsInUse && aMin1.G.RowsInUse == aMin1.G.RowsInUse && aMin1.B.RowsInUse == aMin1.B.RowsInUse && aMin1.Gray.RowsInUse == aMin1.Gray.RowsInUse)
			{
				if (aMin2.R.ColumnsInUse == aMin2.R.ColumnsInUse && aMin2.G.ColumnsInUse == aMin2.G.ColumnsInUse && aMin2.B.ColumnsInUse == aMin2.B.ColumnsInUse && aMin2.Gray.ColumnsInUse == aMin2.Gray.ColumnsInUse && aMin2.R.RowsInUse == aMin2.R.RowsInUse && aMin2.G.RowsInUse == aMin2.G.RowsInUse && aMin2.B.RowsInUse == aMin2.B.RowsInUse && aMin2.Gray.RowsInUse == aMin2.Gray.RowsInUse)
				{
					// This is the cross pairing: image 2's average is held to image 1's min and
					// max here, and further down image 1's average is held to image 2's min and
					// max.
					if (aAvg2.ColumnsInUse == aMin1.ColumnsInUse && aAvg2.RowsInUse == aMin1.RowsInUse)
					{
						if (aAvg2.ColumnsInUse == aMax1.ColumnsInUse && aAvg2.RowsInUse == aMax1.RowsInUse)
						{
							// Capacity checks compare used sizes with allocated Width and Height,
							// so a larger result or feature map passes.
							if (aAvg2.ColumnsInUse <= aResult.Width && aAvg2.RowsInUse <= aResult.Height)
							{
								if (aAvg2.ColumnsInUse <= aFeatureMap.Width && aAvg2.RowsInUse <= aFeatureMap.Height)
								{
									// The same four checks are repeated for aAvg1 against image
									// 2's min and max and against the shared result and feature
									// map.
									if (aAvg1.ColumnsInUse == aMin2.ColumnsInUse && aAvg1.RowsInUse == aMin2.RowsInUse)
									{
										if (aAvg1.ColumnsInUse == aMax2.ColumnsInUse && aAvg1.RowsInUse == aMax2.RowsInUse)
										{
											if (aAvg1.ColumnsInUse <= aResult.Width && aAvg1.RowsInUse <= aResult.Height)
											{
												if (aAvg1.ColumnsInUse <= aFeatureMap.Width && aAvg1.RowsInUse <= aFeatureMap.Height)
												{
													System.IntPtr featureMapPtr = aFeatureMap.MemoryPtr;
													System.IntPtr avg1RedPtr = aAvg1.R.MemoryPtr;
													System.IntPtr avg1GreenPtr = aAvg1.G.MemoryPtr;
													System.IntPtr avg1BluePtr = aAvg1.B.MemoryPtr;
													System.IntPtr avg1GrayPtr = aAvg1.Gray.MemoryPtr;
													System.IntPtr min1RedPtr = aMin1.R.MemoryPtr;
													System.IntPtr min1GreenPtr = aMin1.G.MemoryPtr;
													System.IntPtr min1BluePtr = aMin1.B.MemoryPtr;
													System.IntPtr min1GrayPtr = aMin1.Gray.MemoryPtr;
													System.IntPtr max1RedPtr = aMax1.R.MemoryPtr;
													System.IntPtr max1GreenPtr = aMax1.G.MemoryPtr;
													System.IntPtr max1BluePtr = aMax1.B.MemoryPtr;
													System.IntPtr max1GrayPtr = aMax1.Gray.MemoryPtr;
													System.IntPtr avg2RedPtr = aAvg2.R.MemoryPtr;
													System.IntPtr avg2GreenPtr = aAvg2.G.MemoryPtr;
													System.IntPtr avg2BluePtr = aAvg2.B.MemoryPtr;
													System.IntPtr avg2GrayPtr = aAvg2.Gray.MemoryPtr;
													System.IntPtr min2RedPtr = aMin2.R.MemoryPtr;
													System.IntPtr min2GreenPtr = aMin2.G.MemoryPtr;
													System.IntPtr min2BluePtr = aMin2.B.MemoryPtr;
													System.IntPtr min2GrayPtr = aMin2.Gray.MemoryPtr;
													System.IntPtr max2RedPtr = aMax2.R.MemoryPtr;
													System.IntPtr max2GreenPtr = aMax2.G.MemoryPtr;
													System.IntPtr max2BluePtr = aMax2.B.MemoryPtr;
													System.IntPtr max2GrayPtr = aMax2.Gray.MemoryPtr;
													System.IntPtr resultPtr = aResult.MemoryPtr;
													// Each plane goes across as an Int64 address in avg,
													// min, max order per colour: red, green, blue and
													// then gray, first for set 1 and then for set 2. The
													// only stride passed is aFeatureMap's, and no
													// two-row shift is applied.
													NativeKernels.FastLowerOrEqualAndGreaterOrEqualSignedByte2ImagesBothDirection(aAvg1.ColumnsInUse, aAvg1.RowsInUse, aFeatureMap.Stride, featureMapPtr.ToPointer(), avg1RedPtr.ToInt64(), min1RedPtr.ToInt64(), max1RedPtr.ToInt64(), avg1GreenPtr.ToInt64(), min1GreenPtr.ToInt64(), max1GreenPtr.ToInt64(), avg1BluePtr.ToInt64(), min1BluePtr.ToInt64(), max1BluePtr.ToInt64(), avg1GrayPtr.ToInt64(), min1GrayPtr.ToInt64(), max1GrayPtr.ToInt64(), avg2RedPtr.ToInt64(), min2RedPtr.ToInt64(), max2RedPtr.ToInt64(), avg2GreenPtr.ToInt64(), min2GreenPtr.ToInt64(), max2GreenPtr.ToInt64(), avg2BluePtr.ToInt64(), min2BluePtr.ToInt64(), max2BluePtr.ToInt64(), avg2GrayPtr.ToInt64(), min2GrayPtr.ToInt64(), max2GrayPtr.ToInt64(), resultPtr.ToPointer());
													// The result's size comes from aAvg1. The checks
													// above guarantee that it fits in aResult.
													aResult.ColumnsInUse = aAvg1.ColumnsInUse;
													aResult.RowsInUse = aAvg1.RowsInUse;
													return;
												}
												throw new System.ArgumentException("(aX1->ColumnsInUse > aMask->Width) || (aX1->RowsInUse > aMask->Height)");
											}
											throw new System.ArgumentException("(aX1->ColumnsInUse > aRes->Width) || (aX1->RowsInUse > aRes->Height)");
										}
										throw new System.ArgumentException("(aX1->ColumnsInUse != aMax2->ColumnsInUse) || aX1->RowsInUse != aMax2->RowsInUse)");
									}
									throw new System.ArgumentException("(aX1->ColumnsInUse != aMin2->ColumnsInUse) || aX1->RowsInUse != aMin2->RowsInUse)");
								}
								throw new System.ArgumentException("(aX2->ColumnsInUse > aMask->Width) || (aX2->RowsInUse > aMask->Height)");
							}
							throw new System.ArgumentException("(aX2->ColumnsInUse > aRes->Width) || (aX2->RowsInUse > aRes->Height)");
						}
						throw new System.ArgumentException("(aX2->ColumnsInUse != aMax1->ColumnsInUse) || aX2->RowsInUse != aMax1->RowsInUse)");
					}
					throw new System.ArgumentException("(aX2->ColumnsInUse != aMin1->ColumnsInUse) || aX2->RowsInUse != aMin1->RowsInUse)");
				}
				throw new System.ArgumentException("Some dimensions (ColumnsInUse or RowsInUse) differs between R or G or B or Gray channels on input image 2");
			}
			throw new System.ArgumentException("Some dimensions (ColumnsInUse or RowsInUse) differs between R or G or B or Gray channels on input image 1");
		}

		/// <summary>
		/// Copies aSrc's used area by passing both strides separately, so source and destination
		/// may have different row pitches. aDst then takes aSrc's used size.
		/// </summary>
		public static unsafe void fastBufferCopy(Native.ExclusiveNativeBuffer aSrc, Native.ExclusiveNativeBuffer aDst)
		{
			System.IntPtr srcPtr = aSrc.MemoryPtr;
			System.IntPtr dstPtr = aDst.MemoryPtr;
			NativeKernels.FastBufferCopy(aSrc.ColumnsInUse, aSrc.RowsInUse, aSrc.Stride, aDst.Stride, srcPtr.ToPointer(), dstPtr.ToPointer());
			aDst.ColumnsInUse = aSrc.ColumnsInUse;
			aDst.RowsInUse = aSrc.RowsInUse;
		}

		/// <summary>
		/// Blurs the three channel planes one after another in R, G, B order. Each call sets the
		/// size of its own destination channel.
		/// </summary>
		public static void fastBlur3x3Byte(Native.ExclusiveNativeBufferRGBTuple src, Native.ExclusiveNativeBufferRGBTuple dst)
		{
			fastBlur3x3Byte(src.R, dst.R);
			fastBlur3x3Byte(src.G, dst.G);
			fastBlur3x3Byte(src.B, dst.B);
		}

		/// <summary>
		/// Single-plane 3x3 blur with unshifted Int64 addresses. Only src's stride goes to the
		/// kernel, so dst must share it.
		/// </summary>
		public static unsafe void fastBlur3x3Byte(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer dst)
		{
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr dstPtr = dst.MemoryPtr;
			NativeKernels.FastBlur3x3Byte(src.ColumnsInUse, src.RowsInUse, src.Stride, srcPtr.ToInt64(), dstPtr.ToInt64());
			dst.ColumnsInUse = src.ColumnsInUse;
			dst.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// BGRA version with the same call shape: src's used size and stride, and unshifted
		/// addresses.
		/// </summary>
		public static unsafe void fastBlur3x3BGRA(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer dst)
		{
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr dstPtr = dst.MemoryPtr;
			NativeKernels.FastBlur3x3BGRA(src.ColumnsInUse, src.RowsInUse, src.Stride, srcPtr.ToInt64(), dstPtr.ToInt64());
			dst.ColumnsInUse = src.ColumnsInUse;
			dst.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Adds a map buffer, passed to the kernel ahead of src and dst. Map, src and dst are all
		/// addressed with src's stride.
		/// </summary>
		public static unsafe void fastBlur3x3BGRAWithAndMap(Native.ExclusiveNativeBuffer map, Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer dst)
		{
			System.IntPtr dstPtr = dst.MemoryPtr;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr mapPtr = map.MemoryPtr;
			NativeKernels.FastBlur3x3BGRAWithAndMap(src.ColumnsInUse, src.RowsInUse, src.Stride, mapPtr.ToInt64(), srcPtr.ToInt64(), dstPtr.ToInt64());
			dst.ColumnsInUse = src.ColumnsInUse;
			dst.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Snapshot blur. The kernel places rows from TopLine, aRegX and CircularRowsMask, and dst,
		/// a plain buffer, is written with the snapshot's stride.
		/// </summary>
		public static unsafe void fastBlur3x3BGRASnapshot(Native.ExclusiveNativeSnapshotBuffer src, Native.ExclusiveNativeBuffer dst, int aRegX)
		{
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr dstPtr = dst.MemoryPtr;
			NativeKernels.FastBlur3x3BGRASnapshot(src.ColumnsInUse, src.RowsInUse, src.Stride, (int)src.TopLine, aRegX, (ulong)src.CircularRowsMask, srcPtr.ToInt64(), dstPtr.ToInt64());
			dst.ColumnsInUse = src.ColumnsInUse;
			dst.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Snapshot blur with a map. After the snapshot geometry, the argument order is map,
		/// source, destination.
		/// </summary>
		public static unsafe void fastBlur3x3BGRASnapshotWithAndMap(Native.ExclusiveNativeBuffer map, Native.ExclusiveNativeSnapshotBuffer src, Native.ExclusiveNativeBuffer dst, int aRegX)
		{
			System.IntPtr dstPtr = dst.MemoryPtr;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr mapPtr = map.MemoryPtr;
			NativeKernels.FastBlur3x3BGRASnapshotWithAndMap(src.ColumnsInUse, src.RowsInUse, src.Stride, (int)src.TopLine, aRegX, (ulong)src.CircularRowsMask, mapPtr.ToInt64(), srcPtr.ToInt64(), dstPtr.ToInt64());
			dst.ColumnsInUse = src.ColumnsInUse;
			dst.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// A single kernel call writes dstBlur and the gray, red, green and blue planes of dst from
		/// the snapshot, using map as well. Every output is addressed with the snapshot's stride.
		/// The kernel takes the planes in gray, red, green, blue order, although the locals are
		/// read in red, green, blue, gray order.
		/// </summary>
		public static unsafe void fastBlur3x3BGRASnapshotWithAndMapSplitToGrBGRSignedByte(Native.ExclusiveNativeBuffer map, Native.ExclusiveNativeSnapshotBuffer src, Native.ExclusiveNativeBuffer dstBlur, int aRegX, Native.ExclusiveNativeBufferGrRGBTuple dst, double redWeight, double greenWeight, double blueWeight)
		{
			System.IntPtr redPtr = dst.R.MemoryPtr;
			System.IntPtr greenPtr = dst.G.MemoryPtr;
			System.IntPtr bluePtr = dst.B.MemoryPtr;
			System.IntPtr grayPtr = dst.Gray.MemoryPtr;
			System.IntPtr blurPtr = dstBlur.MemoryPtr;
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr mapPtr = map.MemoryPtr;
			// Weights are scaled to shorts as in the split methods, so 0.299, 0.587 and 0.114
			// become 77, 150 and 29.
			NativeKernels.FastBlur3x3BGRASnapshotWithAndMapSplitToGrBGRSignedByte(src.ColumnsInUse, src.RowsInUse, src.Stride, (int)src.TopLine, aRegX, (ulong)src.CircularRowsMask, mapPtr.ToInt64(), srcPtr.ToInt64(), blurPtr.ToInt64(), grayPtr.ToInt64(), redPtr.ToInt64(), greenPtr.ToInt64(), bluePtr.ToInt64(), (short)(int)(redWeight * 256.0 + 0.5), (short)(int)(greenWeight * 256.0 + 0.5), (short)(int)(blueWeight * 256.0 + 0.5));
			// Both dstBlur and the dst tuple take the snapshot's used size.
			dstBlur.ColumnsInUse = src.ColumnsInUse;
			dstBlur.RowsInUse = src.RowsInUse;
			dst.ColumnsInUse = src.ColumnsInUse;
			dst.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Accepts a connectivity of 4 or 8 and then gives both outputs src's used size.
		/// </summary>
		public static void fastDilationAndErosion(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer dstDilation, Native.ExclusiveNativeBuffer dstErosion, int connectivity)
		{
			// Any other value, 24 included, throws before either output is touched.
			switch (connectivity)
			{
			case 8:
			case 4:
				break;
			default:
				throw new System.ArgumentException("Unsupported connectivity. Value must be 4 or 8.", "connectivity");
			}
			dstDilation.ColumnsInUse = src.ColumnsInUse;
			dstDilation.RowsInUse = src.RowsInUse;
			dstErosion.ColumnsInUse = src.ColumnsInUse;
			dstErosion.RowsInUse = src.RowsInUse;
		}

		/// <summary>
		/// Passes src's address and stride together with the region roiX, roiY, roiW, roiH and
		/// dst's address. dst gets no stride of its own, and its ColumnsInUse and RowsInUse are not
		/// changed.
		/// </summary>
		public static unsafe void convert_to_signed_unsigned_byte(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer dst, int roiX, int roiY, int roiW, int roiH)
		{
			System.IntPtr srcPtr = src.MemoryPtr;
			System.IntPtr dstPtr = dst.MemoryPtr;
			NativeKernels.ConvertToSignedUnsignedByte(srcPtr.ToPointer(), src.Stride, roiX, roiY, roiW, roiH, dstPtr.ToPointer());
		}

		/// <summary>
		/// The outer switch validates connectivity4or8or24, and the inner one dispatches on it
		/// again, so the inner switch never sees an unsupported value. src and dst are both walked
		/// with src's stride.
		/// </summary>
		public static unsafe void fastDilationSignedByte(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer dst, int connectivity4or8or24)
		{
			switch (connectivity4or8or24)
			{
			case 4:
			case 8:
			case 24:
			{
				System.IntPtr srcMemory = src.MemoryPtr;
				byte* srcPtr = (byte*)srcMemory.ToPointer();
				System.IntPtr dstMemory = dst.MemoryPtr;
				byte* dstPtr = (byte*)dstMemory.ToPointer();
				int columnsInUse = src.ColumnsInUse;
				int rowsInUse = src.RowsInUse;
				int stride = src.Stride;
				// Each connectivity maps to its own kernel entry: 24, 8 and 4 reach
				// FastDilationSignedByte24, 8 and 4.
				switch (connectivity4or8or24)
				{
				case 24:
					NativeKernels.FastDilationSignedByte24(columnsInUse, rowsInUse, stride, srcPtr, dstPtr);
					break;
				case 8:
					NativeKernels.FastDilationSignedByte8(columnsInUse, rowsInUse, stride, srcPtr, dstPtr);
					break;
				case 4:
					NativeKernels.FastDilationSignedByte4(columnsInUse, rowsInUse, stride, srcPtr, dstPtr);
					break;
				}
				// dst takes src's size only on the accepted path, after the kernel has run.
				dst.ColumnsInUse = src.ColumnsInUse;
				dst.RowsInUse = src.RowsInUse;
				break;
			}
			default:
				// The exception names the parameter "connectivity", not connectivity4or8or24.
				throw new System.ArgumentException("Unsupported connectivity. Value must be 4 or 8 or 24.", "connectivity");
			}
		}

		/// <summary>
		/// Erosion counterpart of fastDilationSignedByte, with the same validation, the same
		/// single-stride call and the same size update.
		/// </summary>
		public static unsafe void fastErosionSignedByte(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer dst, int connectivity4or8or24)
		{
			switch (connectivity4or8or24)
			{
			case 4:
			case 8:
			case 24:
			{
				System.IntPtr srcMemory = src.MemoryPtr;
				byte* srcPtr = (byte*)srcMemory.ToPointer();
				System.IntPtr dstMemory = dst.MemoryPtr;
				byte* dstPtr = (byte*)dstMemory.ToPointer();
				int columnsInUse = src.ColumnsInUse;
				int rowsInUse = src.RowsInUse;
				int stride = src.Stride;
				switch (connectivity4or8or24)
				{
				case 24:
					NativeKernels.FastErosionSignedByte24(columnsInUse, rowsInUse, stride, srcPtr, dstPtr);
					break;
				case 8:
					NativeKernels.FastErosionSignedByte8(columnsInUse, rowsInUse, stride, srcPtr, dstPtr);
					break;
				case 4:
					NativeKernels.FastErosionSignedByte4(columnsInUse, rowsInUse, stride, srcPtr, dstPtr);
					break;
				}
				dst.ColumnsInUse = src.ColumnsInUse;
				dst.RowsInUse = src.RowsInUse;
				break;
			}
			default:
				throw new System.ArgumentException("Unsupported connectivity. Value must be 4 or 8 or 24.", "connectivity");
			}
		}

		/// <summary>
		/// Produces both dstMin and dstMax. For 24, a single combined kernel fills both. For 8 and
		/// 4, the erosion kernel and then the dilation kernel run, each reading src. Because the
		/// dilation reads src after the erosion has written minPtr, dstMin must be a separate
		/// buffer from src in the 4 and 8 cases.
		/// </summary>
		public static unsafe void fastErosionDilationSignedByte(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer dstMin, Native.ExclusiveNativeBuffer dstMax, int connectivity4or8or24)
		{
			switch (connectivity4or8or24)
			{
			case 4:
			case 8:
			case 24:
			{
				System.IntPtr srcMemory = src.MemoryPtr;
				byte* srcPtr = (byte*)srcMemory.ToPointer();
				System.IntPtr minMemory = dstMin.MemoryPtr;
				byte* minPtr = (byte*)minMemory.ToPointer();
				System.IntPtr maxMemory = dstMax.MemoryPtr;
				byte* maxPtr = (byte*)maxMemory.ToPointer();
				int columnsInUse = src.ColumnsInUse;
				int rowsInUse = src.RowsInUse;
				int stride = src.Stride;
				switch (connectivity4or8or24)
				{
				// The combined entry takes src, min and max in one call, with one stride for all
				// three.
				case 24:
					NativeKernels.FastErosionDilationSignedByte24(columnsInUse, rowsInUse, stride, srcPtr, minPtr, maxPtr);
					break;
				// Two separate passes over src with the same stride: erosion into dstMin, then
				// dilation into dstMax.
				case 8:
					NativeKernels.FastErosionSignedByte8(columnsInUse, rowsInUse, stride, srcPtr, minPtr);
					NativeKernels.FastDilationSignedByte8(columnsInUse, rowsInUse, stride, srcPtr, maxPtr);
					break;
				case 4:
					NativeKernels.FastErosionSignedByte4(columnsInUse, rowsInUse, stride, srcPtr, minPtr);
					NativeKernels.FastDilationSignedByte4(columnsInUse, rowsInUse, stride, srcPtr, maxPtr);
					break;
				}
				dstMin.ColumnsInUse = src.ColumnsInUse;
				dstMin.RowsInUse = src.RowsInUse;
				dstMax.ColumnsInUse = src.ColumnsInUse;
				dstMax.RowsInUse = src.RowsInUse;
				break;
			}
			default:
				throw new System.ArgumentException("Unsupported connectivity. Value must be 4 or 8 or 24.", "connectivity");
			}
		}

		/// <summary>
		/// Repeats FastShrinkNof8 loops times, alternating between dst and tmp so that the last
		/// pass always writes dst. n must be 0 to 8, loops must be at least 1, and tmp may be null
		/// only when loops is 1. Each call gives the kernel one stride for both input and output,
		/// so src, dst and tmp have to share a stride.
		/// </summary>
		public static unsafe void fastShrinkNof8(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer dst, Native.ExclusiveNativeBuffer tmp, int n, int loops)
		{
			// The uint cast folds the negative case into the upper bound. n = -1 becomes
			// 4294967295 and fails, so one comparison covers the range 0 to 8.
			if ((uint)n <= 8u)
			{
				// The loop count is checked before tmp, so loops = 0 with a null tmp reports
				// loops.
				if (loops < 1)
				{
					throw new System.ArgumentOutOfRangeException("loops", "Parameter Loops must have a value of 1 or bigger");
				}
				// With loops = 1 there is no ping-pong and tmp is never touched, so null is
				// accepted there.
				if ((object)tmp == null)
				{
					if (loops > 1)
					{
						throw new System.ArgumentOutOfRangeException("tmp", "Parameter tmp must have a non null reference to object a value of loops is greater or euqal of 1.");
					}
				}
				else if (loops > 1)
				{
					// tmp needs the source size before the passes, because a pass that reads from
					// tmp takes its width, height and stride from tmp itself.
					tmp.ColumnsInUse = src.ColumnsInUse;
					tmp.RowsInUse = src.RowsInUse;
				}
				// dst is sized before any kernel call for the same reason: a pass that reads from
				// dst uses dst.ColumnsInUse and dst.RowsInUse.
				dst.ColumnsInUse = src.ColumnsInUse;
				dst.RowsInUse = src.RowsInUse;
				// A single pass goes straight from src to dst and returns without reaching the
				// parity logic.
				if (loops == 1)
				{
					System.IntPtr srcPtr = src.MemoryPtr;
					System.IntPtr dstPtr = dst.MemoryPtr;
					NativeKernels.FastShrinkNof8(src.ColumnsInUse, src.RowsInUse, src.Stride, (byte*)srcPtr.ToPointer(), (byte*)dstPtr.ToPointer(), n);
					return;
				}
				bool resultInDst;
				// The first destination is chosen by parity so that the final pass lands in dst.
				// loops = 2: src→tmp, tmp→dst. loops = 3: src→dst, dst→tmp, tmp→dst. loops = 4:
				// src→tmp, tmp→dst, dst→tmp, tmp→dst.
				if (loops % 2 == 0)
				{
					System.IntPtr srcPtr = src.MemoryPtr;
					System.IntPtr tmpPtr = tmp.MemoryPtr;
					NativeKernels.FastShrinkNof8(src.ColumnsInUse, src.RowsInUse, src.Stride, (byte*)srcPtr.ToPointer(), (byte*)tmpPtr.ToPointer(), n);
					resultInDst = false;
				}
				else
				{
					System.IntPtr srcPtr = src.MemoryPtr;
					System.IntPtr dstPtr = dst.MemoryPtr;
					NativeKernels.FastShrinkNof8(src.ColumnsInUse, src.RowsInUse, src.Stride, (byte*)srcPtr.ToPointer(), (byte*)dstPtr.ToPointer(), n);
					resultInDst = true;
				}
				// Runs loops − 1 further passes. Each pass reads the buffer the previous pass
				// wrote and flips resultInDst, so the total is exactly loops passes.
				for (int remaining = loops - 1; remaining > 0; remaining--)
				{
					if (!resultInDst)
					{
						System.IntPtr tmpPtr = tmp.MemoryPtr;
						System.IntPtr dstPtr = dst.MemoryPtr;
						// Reads tmp with tmp's own size and stride, and the kernel uses that
						// stride when writing dst as well.
						NativeKernels.FastShrinkNof8(tmp.ColumnsInUse, tmp.RowsInUse, tmp.Stride, (byte*)tmpPtr.ToPointer(), (byte*)dstPtr.ToPointer(), n);
						resultInDst = true;
					}
					else
					{
						System.IntPtr tmpPtr = tmp.MemoryPtr;
						System.IntPtr dstPtr = dst.MemoryPtr;
						// Reads dst and writes tmp. Neither buffer is ever both input and output
						// of the same call.
						NativeKernels.FastShrinkNof8(dst.ColumnsInUse, dst.RowsInUse, dst.Stride, (byte*)dstPtr.ToPointer(), (byte*)tmpPtr.ToPointer(), n);
						resultInDst = false;
					}
				}
				return;
			}
			// The message names aN, while the parameter is n.
			throw new System.ArgumentException("Unsupported search parameter aN. Value must be in range 0..8.", "aN");
		}

		/// <summary>
		/// Mirror of fastShrinkNof8 that calls FastExpandNof8. It has the same n and loops checks,
		/// the same rule for a null tmp, sizes set before the passes, and the same parity choice so
		/// that the last pass writes dst.
		/// </summary>
		public static unsafe void fastExpandNof8(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer dst, Native.ExclusiveNativeBuffer tmp, int n, int loops)
		{
			if ((uint)n <= 8u)
			{
				if (loops < 1)
				{
					throw new System.ArgumentOutOfRangeException("loops", "Parameter Loops must have a value of 1 or bigger");
				}
				if ((object)tmp == null)
				{
					if (loops > 1)
					{
						throw new System.ArgumentOutOfRangeException("tmp", "Parameter tmp must have a non null reference to object a value of loops is greater or equal of 1.");
					}
				}
				else if (loops > 1)
				{
					tmp.ColumnsInUse = src.ColumnsInUse;
					tmp.RowsInUse = src.RowsInUse;
				}
				dst.ColumnsInUse = src.ColumnsInUse;
				dst.RowsInUse = src.RowsInUse;
				if (loops == 1)
				{
					System.IntPtr srcPtr = src.MemoryPtr;
					System.IntPtr dstPtr = dst.MemoryPtr;
					NativeKernels.FastExpandNof8(src.ColumnsInUse, src.RowsInUse, src.Stride, (byte*)srcPtr.ToPointer(), (byte*)dstPtr.ToPointer(), n);
					return;
				}
				bool resultInDst;
				// Example: loops = 3 runs src→dst, dst→tmp, tmp→dst, and loops = 2 runs src→tmp,
				// tmp→dst.
				if (loops % 2 == 0)
				{
					System.IntPtr srcPtr = src.MemoryPtr;
					System.IntPtr tmpPtr = tmp.MemoryPtr;
					NativeKernels.FastExpandNof8(src.ColumnsInUse, src.RowsInUse, src.Stride, (byte*)srcPtr.ToPointer(), (byte*)tmpPtr.ToPointer(), n);
					resultInDst = false;
				}
				else
				{
					System.IntPtr srcPtr = src.MemoryPtr;
					System.IntPtr dstPtr = dst.MemoryPtr;
					NativeKernels.FastExpandNof8(src.ColumnsInUse, src.RowsInUse, src.Stride, (byte*)srcPtr.ToPointer(), (byte*)dstPtr.ToPointer(), n);
					resultInDst = true;
				}
				for (int remaining = loops - 1; remaining > 0; remaining--)
				{
					if (!resultInDst)
					{
						System.IntPtr tmpPtr = tmp.MemoryPtr;
						System.IntPtr dstPtr = dst.MemoryPtr;
						NativeKernels.FastExpandNof8(tmp.ColumnsInUse, tmp.RowsInUse, tmp.Stride, (byte*)tmpPtr.ToPointer(), (byte*)dstPtr.ToPointer(), n);
						resultInDst = true;
					}
					else
					{
						System.IntPtr tmpPtr = tmp.MemoryPtr;
						System.IntPtr dstPtr = dst.MemoryPtr;
						NativeKernels.FastExpandNof8(dst.ColumnsInUse, dst.RowsInUse, dst.Stride, (byte*)dstPtr.ToPointer(), (byte*)tmpPtr.ToPointer(), n);
						resultInDst = false;
					}
				}
				return;
			}
			throw new System.ArgumentException("Unsupported search parameter aN. Value must be in range 0..8.", "aN");
		}

		/// <summary>
		/// Expands src with n into tmp1, using tmp2 as scratch, then shrinks tmp1 into dst with the
		/// complementary count 8 − n, again using tmp2 as scratch. Example: n = 3 expands with 3
		/// and shrinks with 5. tmp1 is the ping-pong partner of tmp2 during the expand, so the two
		/// must be different buffers when loops is above 1.
		/// </summary>
		public static void fastOpenByESNof8(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer dst, Native.ExclusiveNativeBuffer tmp1, Native.ExclusiveNativeBuffer tmp2, int n, int loops)
		{
			// An n outside 0 to 8 is rejected here before anything is written. If this call
			// passes, 8 − n below is also within 0 to 8.
			fastExpandNof8(src, tmp1, tmp2, n, loops);
			// Any contents tmp2 holds from the expand may be overwritten here. dst ends up with
			// tmp1's used size, which equals src's.
			fastShrinkNof8(tmp1, dst, tmp2, 8 - n, loops);
		}

		/// <summary>
		/// The shrink runs first here, so an out-of-range n is caught through 8 − n. n = 9 gives -1
		/// and n = -1 gives 9, and fastShrinkNof8 rejects both before any buffer changes.
		/// </summary>
		public static void fastCloseByESNof8(Native.ExclusiveNativeBuffer src, Native.ExclusiveNativeBuffer dst, Native.ExclusiveNativeBuffer tmp1, Native.ExclusiveNativeBuffer tmp2, int n, int loops)
		{
			// The shrink with 8 - n goes first, into tmp1. The expand follows with a count
			// of n. Both runs use loops passes and share tmp2 as scratch.
			fastShrinkNof8(src, tmp1, tmp2, 8 - n, loops);
			fastExpandNof8(tmp1, dst, tmp2, n, loops);
		}
	}
}
