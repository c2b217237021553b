// Stand-in for Matrox MIL .NET (Matrox.MatroxImagingLibrary), the wrapper of Matrox's native
// mil.dll. Matrox's runtime and licence are not available here, so every call reports it the way
// the wrapper does when mil.dll cannot be loaded: a DllNotFoundException. Only the members
// JalbeNix.MxLib calls are declared; the constant values are distinct placeholders, not Matrox's.
using System;
using System.Drawing;
using System.Text;

namespace Matrox.MatroxImagingLibrary
{
    public static class MIL
    {
        public const long M_NULL = 0;
        public const long M_DEFAULT = 1;
        public const long M_ALL = 2;
        public const long M_ANY = 3;
        public const long M_ADD = 4;
        public const long M_DELETE = 5;
        public const long M_ENABLE = 6;
        public const long M_DISABLE = 7;
        public const long M_YES = 8;
        public const long M_NO = 9;
        public const long M_ALLOW = 10;
        public const long M_INHIBIT = 11;
        public const long M_LOW = 12;
        public const long M_MEDIUM = 13;
        public const long M_HIGH = 14;
        public const long M_ERROR = 15;
        public const long M_PRINT_ENABLE = 16;
        public const long M_PRINT_DISABLE = 17;
        public const long M_GENERAL = 18;
        public const long M_TYPE_MIL_INT = 19;
        public const long M_UNSIGNED = 20;
        public const long M_IMAGE = 21;
        public const long M_PROC = 22;
        public const long M_TIMEOUT = 23;
        public const long M_SPEED = 24;
        public const long M_STATUS = 25;
        public const long M_STRING = 26;
        public const long M_STRING_SIZE_MAX = 27;
        public const long M_CODE_LINE_MAX = 28;
        public const long M_ORIENTATION = 29;
        public const long M_SEARCH_ANGLE = 30;
        public const long M_SEARCH_ANGLE_DELTA_NEG = 31;
        public const long M_SEARCH_ANGLE_DELTA_POS = 32;
        public const long M_SEARCH_CODE_FLIP = 33;
        public const long M_FOREGROUND_SOLIDITY = 34;
        public const long M_FOREGROUND_VALUE = 35;
        public const long M_FOREGROUND_BLACK = 36;
        public const long M_FOREGROUND_WHITE = 37;
        public const long M_IMPROVED_RECOGNITION = 38;
        public const long M_QROD_DEFORMED_CODE = 39;
        public const long M_LOCATE_QUALITY = 40;
        public const long M_QUIET_ZONE_MIN = 41;
        public const long M_NO_QUIET_ZONE = 42;
        public const long M_QUIET_ZONE_STATUS = 43;
        public const long M_SCAN_NUMBER = 44;
        public const long M_SCAN_DECODE_GRADE = 45;
        public const long M_SCAN_SYMBOL_CONTRAST_GRADE = 46;
        public const long M_SCAN_REFLECTANCE_MIN_GRADE = 47;
        public const long M_SCAN_EDGE_CONTRAST_MIN_GRADE = 48;
        public const long M_SCAN_MODULATION_GRADE = 49;
        public const long M_SCAN_DEFECTS_GRADE = 50;
        public const long M_SCAN_DECODABILITY_GRADE = 51;
        public const long M_SCAN_EDGE_DETERMINATION_GRADE = 52;
        public const long M_AXIAL_NONUNIFORMITY_GRADE = 53;
        public const long M_DECODE_GRADE = 54;
        public const long M_SYMBOL_CONTRAST_GRADE = 55;
        public const long M_UNUSED_ERROR_CORRECTION_GRADE = 56;
        public const long M_GRID_NONUNIFORMITY_GRADE = 57;
        public const long M_FIXED_PATTERN_DAMAGE_GRADE = 58;
        public const long M_FORMAT_INFORMATION_GRADE = 59;
        public const long M_MODULATION_GRADE = 60;
        public const long M_REFLECTANCE_MARGIN_GRADE = 61;
        public const long M_CELL_SIZE = 62;
        public const long M_BARCODE_WIDTH = 63;
        public const long M_BARCODE_HEIGHT = 64;
        public const long M_APERTURE_SIZE = 65;
        public const long M_MODULE_SIZE_X = 66;
        public const long M_MODULE_SIZE_Y = 67;
        public const long M_TOP_LEFT_X = 68;
        public const long M_TOP_LEFT_Y = 69;
        public const long M_TOP_RIGHT_X = 70;
        public const long M_TOP_RIGHT_Y = 71;
        public const long M_BOTTOM_LEFT_X = 72;
        public const long M_BOTTOM_LEFT_Y = 73;
        public const long M_BOTTOM_RIGHT_X = 74;
        public const long M_BOTTOM_RIGHT_Y = 75;
        public const long M_4_STATE = 76;
        public const long M_AZTEC = 77;
        public const long M_CODABAR = 78;
        public const long M_CODE128 = 79;
        public const long M_CODE39 = 80;
        public const long M_CODE93 = 81;
        public const long M_COMPOSITECODE = 82;
        public const long M_DATAMATRIX = 83;
        public const long M_EAN_13 = 84;
        public const long M_EAN_14 = 85;
        public const long M_EAN_8 = 86;
        public const long M_GS1_128 = 87;
        public const long M_GS1_DATABAR = 88;
        public const long M_INDUSTRIAL25 = 89;
        public const long M_INTERLEAVED25 = 90;
        public const long M_MAXICODE = 91;
        public const long M_MICRO_PDF417 = 92;
        public const long M_MICRO_QRCODE = 93;
        public const long M_PDF417 = 94;
        public const long M_PHARMACODE = 95;
        public const long M_PLANET = 96;
        public const long M_POSTNET = 97;
        public const long M_QRCODE = 98;
        public const long M_TRUNCATED_PDF417 = 99;
        public const long M_UPC_A = 100;
        public const long M_UPC_E = 101;
        public const long M_GENERIC = 102;

        private static Exception NotAvailable()
        {
            return new DllNotFoundException("mil.dll: the Matrox MIL runtime is not available (Matrox.MatroxImagingLibrary stand-in).");
        }

        public static MIL_INT M_FONT_INDEX(MIL_INT index) => throw NotAvailable();
        public static MIL_INT M_STRING_INDEX(MIL_INT index) => throw NotAvailable();
        public static MIL_INT M_SCAN_RESULT_INDEX(MIL_INT index) => throw NotAvailable();
        /// <summary>
        /// Here M_RGB888 throws like every other member, whereas in MIL it only packs the red,
        /// green and blue channels into one value in managed code and works without mil.dll, so any
        /// caller that builds a colour fails at this call rather than at its first real MIL call.
        /// </summary>
        public static MIL_INT M_RGB888(Color color) => throw NotAvailable();
        public static MIL_INT M_RGB888(int red, int green, int blue) => throw NotAvailable();

        public static MIL_ID MappAllocDefault(long initFlag, ref MIL_ID application, ref MIL_ID system, IntPtr display, IntPtr digitizer, IntPtr image) => throw NotAvailable();
        public static void MappFreeDefault(MIL_ID application, MIL_ID system, MIL_ID display, MIL_ID digitizer, MIL_ID image) => throw NotAvailable();
        public static void MappControl(MIL_ID context, long controlType, long controlValue) => throw NotAvailable();

        public static MIL_ID MbufCreateColor(MIL_ID system, MIL_INT sizeBand, MIL_INT sizeX, MIL_INT sizeY, MIL_INT type, long attribute, long controlFlag, MIL_INT pitch, ref IntPtr data, ref MIL_ID buffer) => throw NotAvailable();
        public static void MbufFree(MIL_ID buffer) => throw NotAvailable();
        public static void MbufSetRegion(MIL_ID buffer, MIL_ID graphicList, long label, long operation, double param) => throw NotAvailable();

        public static MIL_ID McodeAlloc(MIL_ID system, long contextType, long controlFlag, long codeContext) => throw NotAvailable();
        public static MIL_ID McodeAllocResult(MIL_ID system, long controlFlag, ref MIL_ID result) => throw NotAvailable();
        public static void McodeModel(MIL_ID context, long operation, MIL_INT codeType, long param1, long controlFlag, ref MIL_ID model) => throw NotAvailable();
        public static void McodeControl(MIL_ID id, long controlType, double controlValue) => throw NotAvailable();
        public static MIL_INT McodeInquire(MIL_ID id, long inquireType, long userVar) => throw NotAvailable();
        public static MIL_INT McodeInquire(MIL_ID id, long inquireType, ref double userVar) => throw NotAvailable();
        public static void McodeRead(MIL_ID context, MIL_ID image, MIL_ID result) => throw NotAvailable();
        public static void McodeGrade(MIL_ID context, MIL_ID image, MIL_ID model, long controlFlag, MIL_ID result, long gradeFlag) => throw NotAvailable();
        public static void McodeGetResult(MIL_ID result, long resultType, ref MIL_INT value) => throw NotAvailable();
        public static void McodeGetResult(MIL_ID result, long resultType, ref double value) => throw NotAvailable();
        public static void McodeGetResult(MIL_ID result, long resultType, StringBuilder value) => throw NotAvailable();
        public static void McodeGetResultSingle(MIL_ID result, MIL_INT index, long resultType, ref int value) => throw NotAvailable();
        public static void McodeGetResultSingle(MIL_ID result, MIL_INT index, long resultType, ref MIL_INT value) => throw NotAvailable();
        public static MIL_ID McodeRestore(string fileName, MIL_ID system, long controlFlag, ref MIL_ID context) => throw NotAvailable();
        public static void McodeFree(MIL_ID id) => throw NotAvailable();

        public static MIL_ID MstrAlloc(MIL_ID system, long contextType, long controlFlag, IntPtr context) => throw NotAvailable();
        public static MIL_ID MstrAllocResult(MIL_ID system, long controlFlag, ref MIL_ID result) => throw NotAvailable();
        public static void MstrControl(MIL_ID context, MIL_INT index, long controlType, MIL_INT controlValue) => throw NotAvailable();
        public static void MstrControl(MIL_ID context, MIL_INT index, long controlType, double controlValue) => throw NotAvailable();
        public static MIL_INT MstrInquire(MIL_ID context, MIL_INT index, long inquireType, IntPtr userVar) => throw NotAvailable();
        public static MIL_INT MstrInquire(MIL_ID context, MIL_INT index, long inquireType, double[] userVar) => throw NotAvailable();
        public static MIL_INT MstrInquire(MIL_ID context, MIL_INT index, long inquireType, StringBuilder userVar) => throw NotAvailable();
        public static void MstrEditFont(MIL_ID context, MIL_INT fontIndex, long operation, long operationMode, MIL_INT sizeOrValue) => throw NotAvailable();
        public static void MstrEditFont(MIL_ID context, MIL_INT fontIndex, long operation, long operationMode, MIL_INT size, string chars, string fontName) => throw NotAvailable();
        public static void MstrPreprocess(MIL_ID context, long controlFlag) => throw NotAvailable();
        public static void MstrRead(MIL_ID context, MIL_ID image, MIL_ID result) => throw NotAvailable();
        public static void MstrExpert(MIL_ID context, ref MIL_ID image, char[] targetString, long operation, MIL_ID result, long controlFlag) => throw NotAvailable();
        public static void MstrGetResult(MIL_ID result, MIL_INT index, long resultType, ref double value) => throw NotAvailable();
        public static void MstrGetResult(MIL_ID result, MIL_INT index, long resultType, ref MIL_INT value) => throw NotAvailable();
        public static void MstrGetResult(MIL_ID result, MIL_INT index, long resultType, ref int value) => throw NotAvailable();
        public static void MstrGetResult(MIL_ID result, MIL_INT index, long resultType, double[] values) => throw NotAvailable();
        public static void MstrGetResult(MIL_ID result, MIL_INT index, long resultType, MIL_INT[] values) => throw NotAvailable();
        public static void MstrGetResult(MIL_ID result, MIL_INT index, long resultType, StringBuilder value) => throw NotAvailable();
        public static void MstrDraw(MIL_ID graContext, MIL_ID result, MIL_ID destImage, long operation, long index, IntPtr stringName, long controlFlag) => throw NotAvailable();
        public static MIL_ID MstrRestore(string fileName, MIL_ID system, long controlFlag, ref MIL_ID context) => throw NotAvailable();
        public static void MstrFree(MIL_ID id) => throw NotAvailable();

        public static MIL_ID MdmrAlloc(MIL_ID system, long contextType, long controlFlag, ref MIL_ID context) => throw NotAvailable();
        public static MIL_ID MdmrAllocResult(MIL_ID system, long resultType, long controlFlag, ref MIL_ID result) => throw NotAvailable();
        public static void MdmrControl(MIL_ID context, long controlType, double controlValue) => throw NotAvailable();
        public static void MdmrControlStringModel(MIL_ID context, MIL_INT stringIndex, long rankIndex, long controlType, double controlValue, double controlValue2, long controlValue3) => throw NotAvailable();
        public static MIL_INT MdmrInquire(MIL_ID context, long inquireType, long userVar) => throw NotAvailable();
        public static void MdmrImportFont(string fileName, long fileFormat, MIL_ID context, long fontIndex, string chars, long controlFlag) => throw NotAvailable();
        public static void MdmrPreprocess(MIL_ID context, long controlFlag) => throw NotAvailable();
        public static void MdmrRead(MIL_ID context, MIL_ID image, MIL_ID result, long controlFlag) => throw NotAvailable();
        public static void MdmrGetResult(MIL_ID result, MIL_INT stringIndex, MIL_INT charIndex, long resultType, ref double value) => throw NotAvailable();
        public static void MdmrGetResult(MIL_ID result, MIL_INT stringIndex, MIL_INT charIndex, long resultType, ref MIL_INT value) => throw NotAvailable();
        public static void MdmrGetResult(MIL_ID result, MIL_INT stringIndex, MIL_INT charIndex, long resultType, double[] values) => throw NotAvailable();
        public static void MdmrGetResult(MIL_ID result, MIL_INT stringIndex, MIL_INT charIndex, long resultType, StringBuilder value) => throw NotAvailable();
        public static void MdmrDraw(MIL_ID graContext, MIL_ID result, MIL_ID destImage, long operation, long index, long charIndex, long controlFlag) => throw NotAvailable();
        public static MIL_ID MdmrRestore(string fileName, MIL_ID system, long controlFlag, ref MIL_ID context) => throw NotAvailable();
        public static void MdmrFree(MIL_ID id) => throw NotAvailable();

        public static MIL_ID MocrAllocFont(MIL_ID system, long fontType, MIL_INT nbChar, MIL_INT charBoxSizeX, MIL_INT charBoxSizeY, MIL_INT charOffsetX, MIL_INT charOffsetY, MIL_INT charSizeX, MIL_INT charSizeY, MIL_INT charThickness, MIL_INT stringLength, long initFlag, ref MIL_ID font) => throw NotAvailable();
        public static MIL_ID MocrAllocResult(MIL_ID system, long controlFlag, ref MIL_ID result) => throw NotAvailable();
        public static MIL_ID MocrRestoreFont(string fileName, long operation, MIL_ID system, ref MIL_ID font) => throw NotAvailable();
        public static void MocrControl(MIL_ID context, long controlType, long controlValue) => throw NotAvailable();
        public static MIL_INT MocrInquire(MIL_ID context, long inquireType, long userVar) => throw NotAvailable();
        public static void MocrModifyFont(MIL_ID context, long operation, long controlFlag) => throw NotAvailable();
        public static void MocrPreprocess(MIL_ID context, long controlFlag) => throw NotAvailable();
        public static void MocrReadString(MIL_ID image, MIL_ID font, MIL_ID result) => throw NotAvailable();
        public static void MocrGetResult(MIL_ID result, long resultType, ref MIL_INT value) => throw NotAvailable();
        public static void MocrGetResult(MIL_ID result, long resultType, ref double value) => throw NotAvailable();
        public static void MocrGetResult(MIL_ID result, long resultType, StringBuilder value) => throw NotAvailable();
        public static void MocrFree(MIL_ID id) => throw NotAvailable();

        public static MIL_ID MgraAllocList(MIL_ID system, long controlFlag, IntPtr graphicList) => throw NotAvailable();
        public static MIL_ID MgraAllocList(MIL_ID system, long controlFlag, long graphicList) => throw NotAvailable();
        public static void MgraClear(MIL_ID graContext, MIL_ID graphicList) => throw NotAvailable();
        public static void MgraColor(MIL_ID graContext, double color) => throw NotAvailable();
        public static void MgraRectAngle(MIL_ID graContext, MIL_ID dest, MIL_INT x, MIL_INT y, MIL_INT width, MIL_INT height, double angle, long mode) => throw NotAvailable();
        public static void MgraFree(MIL_ID graphicList) => throw NotAvailable();
    }
}
