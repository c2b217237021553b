/*
 * Holds three native channel buffers R, G and B of equal size, with 4 bytes per element, and
 * converts them into 32bpp GDI+ bitmaps or into a gray native buffer. The byte-based routines read
 * one 32-bit word per channel and split it into four bytes, each byte being one pixel of that
 * channel, so each source word yields four adjacent destination pixels.
 * CreateBitmapFromChannelsInt32 instead takes one word per pixel. The signed-byte variants add 128
 * to each byte modulo 256 before use. The grayscale routine writes the per-pixel average of the
 * three channels as one word per pixel into a target buffer and then copies the red buffer's
 * bounds onto it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using TubeContracts.Imaging;
using AuxiliaryFunctions;

namespace Native
{
    public class ExclusiveNativeBufferRGBTuple : IDisposable, IExclusiveNativeBufferTuple
    {
        public ExclusiveNativeBuffer R;
        public ExclusiveNativeBuffer G;
        public ExclusiveNativeBuffer B;

        /// <summary>
        /// Reads R only. The setter writes all three channels, so they stay equal as long as they
        /// are changed through this property.
        /// </summary>
        public virtual int ColumnsInUse
        {
            get { return R.ColumnsInUse; }
            set
            {
                G.ColumnsInUse = B.ColumnsInUse = R.ColumnsInUse = value;
            }
        }

        public virtual int RowsInUse
        {
            get { return R.RowsInUse; }
            set
            {
                G.RowsInUse = B.RowsInUse = R.RowsInUse = value;
            }
        }

        public ExclusiveNativeBufferRGBTuple(string aName, int aWidth, int aHeight)
        {
            // Every channel has 4 bytes per element, which is the 32-bit word that the conversion
            // routines split into four 8-bit pixels.
            R = new ExclusiveNativeBuffer(aName + "_R", aWidth, aHeight, 4, false, false, true);
            G = new ExclusiveNativeBuffer(aName + "_G", aWidth, aHeight, 4, false, false, true);
            B = new ExclusiveNativeBuffer(aName + "_B", aWidth, aHeight, 4, false, false, true);
        }

        public void Dispose()
        {
            // This is the usual dispose pattern: release the channels, then stop the finalizer
            // from running again.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The channels are released only when disposing is true; the finalizer path leaves
            // them alone.
            if (disposing)
            { 
                Termination.SafeDispose(ref R);
                Termination.SafeDispose(ref G);
                Termination.SafeDispose(ref B);
            }
        }

        ~ExclusiveNativeBufferRGBTuple()
        {
            Dispose(false);
        }

/// <summary>
/// Renders the whole in-use area with no left offset and a scale of 1.
/// </summary>
public Bitmap AsGrayscaleToBitmap(bool aUseSignedBytes = false)
{
    return AsGrayscaleToBitmap(ColumnsInUse, RowsInUse, 0, 1, aUseSignedBytes);
}

public Bitmap AsGrayscaleToBitmap(int aDestWidth, int aDestHeight, int aSrcLeftBound, int aScaleFactor, bool aUseSignedBytes = false)
{
    // aUseSignedBytes chooses how channel bytes are decoded. Unsigned bytes are used as they are;
    // signed bytes are shifted by 128. Both paths build a bitmap of the tuple's in-use size from
    // R, G and B.
    if (!aUseSignedBytes)
        return CreateBitmapFromChannelsUnsignedByte(ColumnsInUse, RowsInUse, 0, R, G, B, 1);
    return CreateBitmapFromChannelsSignedByte(ColumnsInUse, RowsInUse, 0, R, G, B, 1);
}

        public static Bitmap CreateBitmapFromChannelsByte(ExclusiveNativeBufferRGBTuple aSrc, int aScaleFactor)
        {
            // Takes its size from the tuple's in-use bounds and starts at source word 0.
            return CreateBitmapFromChannelsUnsignedByte(aSrc.ColumnsInUse, aSrc.RowsInUse, 0,
                aSrc.R, aSrc.G, aSrc.B, aScaleFactor);
        }

        public static Bitmap CreateBitmapFromChannelsByte(int aDestWidth, int aDestHeight, int aSrcLeftBound, ExclusiveNativeBufferRGBTuple aSrc, int aScaleFactor)
        {
            // Passes the caller's destination size, left bound and scale through to the
            // unsigned-byte conversion.
            return CreateBitmapFromChannelsUnsignedByte(aDestWidth, aDestHeight, aSrcLeftBound, aSrc.R, aSrc.G, aSrc.B, aScaleFactor);
        }
        
        public static unsafe Bitmap CreateBitmapFromChannelsUnsignedByte(int aDestWidth, int aDestHeight, int aSrcLeftBound, 
            ExclusiveNativeBuffer aSrcRedBuffer, ExclusiveNativeBuffer aSrcGreenBuffer, ExclusiveNativeBuffer aSrcBlueBuffer, int aScaleFactor)
        {
            // Format32bppRgb ignores the top byte, so the packed pixels below leave it zero.
            Bitmap wBitmap = new Bitmap(aDestWidth, aDestHeight, PixelFormat.Format32bppRgb);
            Rectangle rectangle = new Rectangle(0, 0, aDestWidth, aDestHeight);
            BitmapData wBitmapData = wBitmap.LockBits(rectangle, ImageLockMode.ReadWrite, wBitmap.PixelFormat);
            IntPtr ptrRed = aSrcRedBuffer.MemoryPtr;
            IntPtr ptrGreen = aSrcGreenBuffer.MemoryPtr;
            IntPtr ptrBlue = aSrcBlueBuffer.MemoryPtr;
            IntPtr ptrBitmap = wBitmapData.Scan0;
            // Both widths are counted in 32-bit words per row and derived from the stride, so row
            // padding is respected. The source stride comes from the red buffer, and green and
            // blue are read with the same offsets.
            int bitmapWidth = wBitmapData.Stride / 4;
            int bufferWidth = aSrcRedBuffer.Stride / 4;
            UInt32* ptrDestination = (UInt32*)ptrBitmap.ToPointer();
            UInt32* ptrRedSource = (UInt32*)ptrRed.ToPointer();
            UInt32* ptrGreenSource = (UInt32*)ptrGreen.ToPointer();
            UInt32* ptrBlueSource = (UInt32*)ptrBlue.ToPointer();

            // the number of columns in use must be a multiple of 4, since each 32-bit word holds 4 pixels

            for (int Y = 0; Y < aSrcRedBuffer.RowsInUse && Y < aDestHeight; Y++)
            {
                // TwoBaseOffset counts source words, and each word holds four pixels.
                // aSrcLeftBound is therefore a word index: a value of 2 skips 8 pixels.
                // oneBaseOffset counts destination pixels.
                int TwoBaseOffset = bufferWidth * Y + aSrcLeftBound;
                int oneBaseOffset = bitmapWidth * Y;
                // Advances four pixels per word. The loop stops at the source's ColumnsInUse, when
                // fewer than four destination pixels remain, or when the source word would pass
                // the row. For example, aDestWidth=10 processes xIndex 0 and 4, which is 8 pixels,
                // and leaves the last 2 columns untouched.
                for (int xIndex = 0; xIndex < aSrcRedBuffer.ColumnsInUse && xIndex + 4 <= aDestWidth && aSrcLeftBound + xIndex / 4 < bufferWidth; xIndex += 4)
                {
                    UInt32 x32Red = (*(ptrRedSource + TwoBaseOffset));
                    // Red and green bytes are only masked here and stay in place, whereas blue is
                    // shifted down to bits 0..7. The packing lines below apply a different shift
                    // to each to bring it to its color position.
                    UInt32 rDouble24 = x32Red & 0xFF000000; // highest byte
                    UInt32 rDouble16 = x32Red & 0x00FF0000;
                    UInt32 rDouble8 = x32Red & 0x0000FF00;
                    UInt32 rDouble0 = x32Red & 0x000000FF; // lowest byte

                    UInt32 x32Green = (*(ptrGreenSource + TwoBaseOffset));
                    UInt32 gDouble24 = x32Green & 0xFF000000;
                    UInt32 gDouble16 = x32Green & 0x00FF0000;
                    UInt32 gDouble8 = x32Green & 0x0000FF00;
                    UInt32 gDouble0 = x32Green & 0x000000FF;

                    UInt32 x32Blue = (*(ptrBlueSource + TwoBaseOffset));
                    UInt32 bDouble24 = (x32Blue & 0xFF000000) >> 24;
                    UInt32 bDouble16 = (x32Blue & 0x00FF0000) >> 16;
                    UInt32 bDouble8 = (x32Blue & 0x0000FF00) >> 8;
                    UInt32 bDouble0 = x32Blue & 0x000000FF;

                    // Byte k of each channel word becomes pixel k, packed as R<<16 + G<<8 + B. For
                    // pixel 1, red bits 8..15 move up by 8, green stays at 8..15, and blue is
                    // already at 0..7. For example, a red word of 0x40302010 gives red 0x10, 0x20,
                    // 0x30 and 0x40 to pixels 0 to 3.
                    ptrDestination[oneBaseOffset++] = (rDouble0 << 16) + (gDouble0 << 8) + (bDouble0 << 0);
                    ptrDestination[oneBaseOffset++] = (rDouble8 << 8) + gDouble8 + bDouble8;
                    ptrDestination[oneBaseOffset++] = rDouble16 + (gDouble16 >> 8) + bDouble16;
                    ptrDestination[oneBaseOffset++] = (rDouble24 >> 8) + (gDouble24 >> 16) + bDouble24;
                    TwoBaseOffset++;
                }
            }
            wBitmap.UnlockBits(wBitmapData);
            return wBitmap;
        }

        /// <summary>
        /// Uses one source word per pixel and copies the word's value into all three color bytes,
        /// so 100 becomes 0x646464. Only values from 0 to 255 give a plain gray, because larger
        /// values add into the neighboring bytes.
        /// </summary>
        public static unsafe Bitmap CreateBitmapFromChannelsInt32(int aDestWidth, int aDestHeight, int aSrcLeftBound, ExclusiveNativeBuffer aSrcBuffer, int aScaleFactor)
        {
            Bitmap wBitmap = new Bitmap(aDestWidth, aDestHeight, PixelFormat.Format32bppRgb);
            Rectangle rectangle = new Rectangle(0, 0, aDestWidth, aDestHeight);
            BitmapData wBitmapData = wBitmap.LockBits(rectangle, ImageLockMode.ReadWrite, wBitmap.PixelFormat);
            IntPtr ptrSource = aSrcBuffer.MemoryPtr;
            IntPtr ptrBitmap = wBitmapData.Scan0;
            int bitmapWidth = wBitmapData.Stride / 4;
            int bufferWidth = aSrcBuffer.Stride / 4;
            UInt32* ptrDestination = (UInt32*)ptrBitmap.ToPointer();
            UInt32* ptrSourceSource = (UInt32*)ptrSource.ToPointer();

            for (int Y = 0; Y < aSrcBuffer.RowsInUse && Y < aDestHeight; Y++)
            {
                // Here aSrcLeftBound counts pixels, since each word is one pixel.
                int TwoBaseOffset = bufferWidth * Y + aSrcLeftBound;
                int oneBaseOffset = bitmapWidth * Y;
                // Stops at whichever is smaller, the source's ColumnsInUse or the destination
                // width.
                for (int xIndex = 0; xIndex < aSrcBuffer.ColumnsInUse && xIndex < aDestWidth; xIndex++)
                {
                    UInt32 sourceDouble = (*(ptrSourceSource + TwoBaseOffset));
                    ptrDestination[oneBaseOffset++] = (sourceDouble << 16) + (sourceDouble << 8) + (sourceDouble << 0);
                    TwoBaseOffset++;
                }
            }
            wBitmap.UnlockBits(wBitmapData);
            return wBitmap;
        }

        public static unsafe Bitmap CreateBitmapFromChannelsSignedByte(int aDestWidth, int aDestHeight, int aSrcLeftBound,
            ExclusiveNativeBuffer aSrcRedBuffer, ExclusiveNativeBuffer aSrcGreenBuffer, ExclusiveNativeBuffer aSrcBlueBuffer, int aScaleFactor)
        {
            Bitmap wBitmap = new Bitmap(aDestWidth, aDestHeight, PixelFormat.Format32bppRgb);
            Rectangle rectangle = new Rectangle(0, 0, aDestWidth, aDestHeight);
            BitmapData wBitmapData = wBitmap.LockBits(rectangle, ImageLockMode.ReadWrite, wBitmap.PixelFormat);
            IntPtr ptrRed = aSrcRedBuffer.MemoryPtr;
            IntPtr ptrGreen = aSrcGreenBuffer.MemoryPtr;
            IntPtr ptrBlue = aSrcBlueBuffer.MemoryPtr;
            IntPtr ptrBitmap = wBitmapData.Scan0;
            int bitmapWidth = wBitmapData.Stride / 4;
            int bufferWidth = aSrcRedBuffer.Stride / 4;
            UInt32* ptrDestination = (UInt32*)ptrBitmap.ToPointer();
            UInt32* ptrRedSource = (UInt32*)ptrRed.ToPointer();
            UInt32* ptrGreenSource = (UInt32*)ptrGreen.ToPointer();
            UInt32* ptrBlueSource = (UInt32*)ptrBlue.ToPointer();

            // the number of columns in use must be a multiple of 4, since each 32-bit word holds 4 pixels
            
            for (int Y = 0; Y < aSrcRedBuffer.RowsInUse && Y < aDestHeight; Y++)
            {
                // Uses the same word and pixel offsets as the unsigned version: one source word
                // per four destination pixels.
                int TwoBaseOffset = bufferWidth * Y + aSrcLeftBound;
                int oneBaseOffset = bitmapWidth * Y;
                // Steps four pixels per word and stops when fewer than four destination pixels
                // remain.
                for (int xIndex = 0; xIndex < aSrcRedBuffer.ColumnsInUse && xIndex + 4 <= aDestWidth; xIndex += 4)
                {

                    UInt32 x32Red = (*(ptrRedSource + TwoBaseOffset));
                    // Every byte is shifted down to bits 0..7 here, so the +128 step and the
                    // packing below treat all twelve bytes alike.
                    UInt32 rDouble24 = (x32Red & 0xFF000000) >> 24;
                    UInt32 rDouble16 = (x32Red & 0x00FF0000) >> 16;
                    UInt32 rDouble8 = (x32Red & 0x0000FF00) >> 8;
                    UInt32 rDouble0 = x32Red & 0x000000FF;

                    UInt32 x32Green = (*(ptrGreenSource + TwoBaseOffset));
                    UInt32 gDouble24 = (x32Green & 0xFF000000) >> 24;
                    UInt32 gDouble16 = (x32Green & 0x00FF0000) >> 16;
                    UInt32 gDouble8 = (x32Green & 0x0000FF00) >> 8;
                    UInt32 gDouble0 = x32Green & 0x000000FF;

                    UInt32 x32Blue = (*(ptrBlueSource + TwoBaseOffset));
                    UInt32 bDouble24 = (x32Blue & 0xFF000000) >> 24;
                    UInt32 bDouble16 = (x32Blue & 0x00FF0000) >> 16;
                    UInt32 bDouble8 = (x32Blue & 0x0000FF00) >> 8;
                    UInt32 bDouble0 = x32Blue & 0x000000FF;

                    // shift signed bytes into the unsigned range 0..255
                    rDouble24 = (rDouble24 + 128) & 0x000000FF;
                    // Adding 128 modulo 256 maps two's-complement bytes onto 0..255: 0x80 (-128)
                    // becomes 0, 0x00 becomes 128, and 0x7F (127) becomes 255.
                    rDouble16 = (rDouble16 + 128) & 0x000000FF;
                    rDouble8 = (rDouble8 + 128) & 0x000000FF;
                    rDouble0 = (rDouble0 + 128) & 0x000000FF;

                    gDouble24 = (gDouble24 + 128) & 0x000000FF;
                    gDouble16 = (gDouble16 + 128) & 0x000000FF;
                    gDouble8 = (gDouble8 + 128) & 0x000000FF;
                    gDouble0 = (gDouble0 + 128) & 0x000000FF;

                    bDouble24 = (bDouble24 + 128) & 0x000000FF;
                    bDouble16 = (bDouble16 + 128) & 0x000000FF;
                    bDouble8 = (bDouble8 + 128) & 0x000000FF;
                    bDouble0 = (bDouble0 + 128) & 0x000000FF;

                    // All components are now in 0..255, so each pixel packs with the plain shifts
                    // 16, 8 and 0. Byte k again becomes pixel k.
                    ptrDestination[oneBaseOffset++] = (rDouble0 << 16) + (gDouble0 << 8) + (bDouble0 << 0);
                    ptrDestination[oneBaseOffset++] = (rDouble8 << 16) + (gDouble8 << 8) + (bDouble8 << 0);
                    ptrDestination[oneBaseOffset++] = (rDouble16 << 16) + (gDouble16 << 8) + (bDouble16 << 0);
                    ptrDestination[oneBaseOffset++] = (rDouble24 << 16) + (gDouble24 << 8) + (bDouble24 << 0);
                    TwoBaseOffset++;
                }
            }
            wBitmap.UnlockBits(wBitmapData);
            return wBitmap;
        }
		
		/* This helper function creates an Int32 grayscale image 
		    from the signed byte channels, each value shifted by 128,
            the resulting UInts 
               aDstBuffer[0] = (aSrcRedBuffer.0     + aSrcGreenBuffer.0     + aSrcBlueBuffer.0) / 3
               aDstBuffer[1] = (aSrcRedBuffer.1     + aSrcGreenBuffer.1     + aSrcBlueBuffer.1) / 3
               aDstBuffer[2] = (aSrcRedBuffer.2     + aSrcGreenBuffer.2     + aSrcBlueBuffer.2) / 3
               aDstBuffer[3] = (aSrcRedBuffer.3     + aSrcGreenBuffer.3     + aSrcBlueBuffer.3) / 3 
            as a grayscale image */
        public static unsafe void CreateInt32GrayscaleFromChannelsSignedByte(ExclusiveNativeBuffer aDstBuffer, int aDestWidth, int aDestHeight, int aSrcLeftBound,
            ExclusiveNativeBuffer aSrcRedBuffer, ExclusiveNativeBuffer aSrcGreenBuffer, ExclusiveNativeBuffer aSrcBlueBuffer, int aScaleFactor)
        {
            // The target buffer gets one word per pixel, so its row width in words is its
            // stride/4. The source advances one word per four pixels. The target must hold at
            // least the red buffer's RowsInUse rows and ColumnsInUse columns.
            IntPtr ptrRed = aSrcRedBuffer.MemoryPtr;
            IntPtr ptrGreen = aSrcGreenBuffer.MemoryPtr;
            IntPtr ptrBlue = aSrcBlueBuffer.MemoryPtr;
            IntPtr ptrSrc = aDstBuffer.MemoryPtr;
            int dstBitmapWidth = aDstBuffer.Stride / 4;
            int srcBufferWidth = aSrcRedBuffer.Stride / 4;
            UInt32* ptrDestination = (UInt32*)ptrSrc.ToPointer();
            UInt32* ptrRedSource = (UInt32*)ptrRed.ToPointer();
            UInt32* ptrGreenSource = (UInt32*)ptrGreen.ToPointer();
            UInt32* ptrBlueSource = (UInt32*)ptrBlue.ToPointer();

            // the number of columns in use must be a multiple of 4, since each 32-bit word holds 4 pixels

            for (int Y = 0; Y < aSrcRedBuffer.RowsInUse; Y++)
            {
                int oneBaseOffset = srcBufferWidth * Y + aSrcLeftBound;
                int dstBaseOffset = dstBitmapWidth * Y;
                for (int xIndex = 0; xIndex < aSrcRedBuffer.ColumnsInUse; xIndex += 4)
                {

                    UInt32 x32Red = (*(ptrRedSource + oneBaseOffset));
                    UInt32 rDouble24 = (x32Red & 0xFF000000) >> 24;
                    UInt32 rDouble16 = (x32Red & 0x00FF0000) >> 16;
                    UInt32 rDouble8 = (x32Red & 0x0000FF00) >> 8;
                    UInt32 rDouble0 = x32Red & 0x000000FF;

                    UInt32 x32Green = (*(ptrGreenSource + oneBaseOffset));
                    UInt32 gDouble24 = (x32Green & 0xFF000000) >> 24;
                    UInt32 gDouble16 = (x32Green & 0x00FF0000) >> 16;
                    UInt32 gDouble8 = (x32Green & 0x0000FF00) >> 8;
                    UInt32 gDouble0 = x32Green & 0x000000FF;

                    UInt32 x32Blue = (*(ptrBlueSource + oneBaseOffset));
                    UInt32 bDouble24 = (x32Blue & 0xFF000000) >> 24;
                    UInt32 bDouble16 = (x32Blue & 0x00FF0000) >> 16;
                    UInt32 bDouble8 = (x32Blue & 0x0000FF00) >> 8;
                    UInt32 bDouble0 = x32Blue & 0x000000FF;

                    // shift signed bytes into the unsigned range 0..255
                    rDouble24 = (rDouble24 + 128) & 0x000000FF;
                    rDouble16 = (rDouble16 + 128) & 0x000000FF;
                    rDouble8 = (rDouble8 + 128) & 0x000000FF;
                    rDouble0 = (rDouble0 + 128) & 0x000000FF;

                    gDouble24 = (gDouble24 + 128) & 0x000000FF;
                    gDouble16 = (gDouble16 + 128) & 0x000000FF;
                    gDouble8 = (gDouble8 + 128) & 0x000000FF;
                    gDouble0 = (gDouble0 + 128) & 0x000000FF;

                    bDouble24 = (bDouble24 + 128) & 0x000000FF;
                    bDouble16 = (bDouble16 + 128) & 0x000000FF;
                    bDouble8 = (bDouble8 + 128) & 0x000000FF;
                    bDouble0 = (bDouble0 + 128) & 0x000000FF;

                    // Integer division truncates the average. For example, 128, 128 and 127 sum to
                    // 383, and 383/3 = 127. The largest possible sum is 765, which gives 255, so
                    // the result always fits in 0..255.
                    ptrDestination[dstBaseOffset++] = (rDouble0 + gDouble0 + bDouble0)/3;
                    ptrDestination[dstBaseOffset++] = (rDouble8 + gDouble8 + bDouble8)/3;
                    ptrDestination[dstBaseOffset++] = (rDouble16 + gDouble16 + bDouble16)/3;
                    ptrDestination[dstBaseOffset++] = (rDouble24 + gDouble24 + bDouble24)/3;
                    oneBaseOffset++;
                }
            }

            // After the fill, the target takes the red buffer's bounds, so later renders of the
            // target cover the same area.
            aDstBuffer.ColumnsInUse = aSrcRedBuffer.ColumnsInUse;
            aDstBuffer.RowsInUse = aSrcRedBuffer.RowsInUse; 

        }

    }

}
