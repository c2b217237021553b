/*
 * Each constant is the MIL code type value cast to int. Because a const must be known at compile
 * time, these work as case labels where the MIL values themselves cannot be switched on as int.
 * The values are fixed when this assembly is built, so a different MIL library only takes effect
 * after a rebuild.
 */
using Matrox.MatroxImagingLibrary;

namespace JalbeNix.MxLib
{
    /// <summary>
    /// MIL code types as int constants, so OBR can switch on the type ids it passes to McodeModel.
    /// </summary>
    internal static class BarcodeTypeValues
    {
        /// <summary>
        /// The int cast keeps each MIL value unchanged; no two entries are checked for equal
        /// values, so two MIL types sharing one value would clash as case labels.
        /// </summary>
        public const int M_4_STATE = (int)MIL.M_4_STATE;
        public const int M_AZTEC = (int)MIL.M_AZTEC;
        public const int M_CODABAR = (int)MIL.M_CODABAR;
        public const int M_CODE128 = (int)MIL.M_CODE128;
        public const int M_CODE39 = (int)MIL.M_CODE39;
        public const int M_CODE93 = (int)MIL.M_CODE93;
        public const int M_COMPOSITECODE = (int)MIL.M_COMPOSITECODE;
        public const int M_DATAMATRIX = (int)MIL.M_DATAMATRIX;
        public const int M_EAN_13 = (int)MIL.M_EAN_13;
        public const int M_EAN_14 = (int)MIL.M_EAN_14;
        public const int M_EAN_8 = (int)MIL.M_EAN_8;
        public const int M_GS1_128 = (int)MIL.M_GS1_128;
        public const int M_GS1_DATABAR = (int)MIL.M_GS1_DATABAR;
        public const int M_INDUSTRIAL25 = (int)MIL.M_INDUSTRIAL25;
        public const int M_INTERLEAVED25 = (int)MIL.M_INTERLEAVED25;
        public const int M_MAXICODE = (int)MIL.M_MAXICODE;
        public const int M_MICRO_PDF417 = (int)MIL.M_MICRO_PDF417;
        public const int M_MICRO_QRCODE = (int)MIL.M_MICRO_QRCODE;
        public const int M_PDF417 = (int)MIL.M_PDF417;
        public const int M_PHARMACODE = (int)MIL.M_PHARMACODE;
        public const int M_PLANET = (int)MIL.M_PLANET;
        public const int M_POSTNET = (int)MIL.M_POSTNET;
        public const int M_QRCODE = (int)MIL.M_QRCODE;
        public const int M_TRUNCATED_PDF417 = (int)MIL.M_TRUNCATED_PDF417;
        public const int M_UPC_A = (int)MIL.M_UPC_A;
        public const int M_UPC_E = (int)MIL.M_UPC_E;
    }
}
