namespace TubeSystem
{
    public static class nqSystemConst
    {
        // Related SSE/AVX2 memory variables
        public const int MemoryAlignmentForSSEExponent = 4;                                 // alignment exponent 
        /// <summary>
        /// 1 &lt;&lt; 4 = 16 bytes.
        /// </summary>
        public const int MemoryAlignmentForSSE = 1 << MemoryAlignmentForSSEExponent;       // 16 to align with SSE variables
        public const int MemoryAlignmentForAVX2Exponent = 5;                                // alignment exponent 
        /// <summary>
        /// 1 &lt;&lt; 5 = 32 bytes.
        /// </summary>
        public const int MemoryAlignmentForAVX2 = 1 << MemoryAlignmentForAVX2Exponent;     // 32 to align with AVX2 variables

        // Camera system parameters
        public const double StripeCamera_MinCameraResolution_lines_per_mm = 0.05;       // actually, it is Pixel_per_mm. It had been calculated as for prototype, it gives "pixels" crossings to check camera resolution
        public const double StripeCamera_MaxCameraResolution_lines_per_mm = 10;         // actually, it is Pixel_per_mm
        /// <summary>
        /// Height compensation is kept within ±10 %.
        /// </summary>
        public const double MinHeightCompensationFactor = 0.9;
        public const double MaxHeightCompensationFactor = 1.1;

        // Web viewing  parameters
        public const string WebViewingDirectionNormal = "NORMAL";
        public const string WebViewingDirectionAlt1 = "ALT1";

        //Default Values for the Image ring buffer size
        public const long StripedBitmapRingBufferLines = 131_072L;
    }
}
