/*
 * Wraps a MIL dot-matrix string reader (Mdmr) behind INumberRecognition. The constructor either
 * builds a dot-printed reader context from a font file and its arguments, or restores one from
 * ConfigFile. It also allocates the result and region list, which live for the whole life of the
 * object. SetDecodingImageInfo must run before Process: it wraps the caller's 8-bit, single-band
 * buffer as MilImage and limits reading to a rectangle chosen by RotationDegrees. Process reads
 * that image into the shared result, which Score, GetStringResultCharBox and the DrawString
 * overlays then read. Release frees the image wrapper, region list, result and context.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using TubeContracts.Enums;
using TubeContracts.Inspection.Features.OCR;
using Matrox.MatroxImagingLibrary;
using NLog;

namespace JalbeNix.MxLib
{
    public class SureDotOCR : INumberRecognition
    {
        private static readonly Logger logger = NLog.LogManager.GetCurrentClassLogger();
        public const int STRING_MIN_SIZE = 1;
        public const int STRING_MAX_SIZE = 100;

        /// <summary>
        /// Numeric MIL control, value and result codes, passed directly as arguments to the Mdmr,
        /// Mbuf and Mgra calls below.
        /// </summary>
        private const long DotPrintedType = 2194;
        private const long DotSizeControl = 2229;
        private const long ThreadNumberControl = 700;
        private const long CaseSensitiveControl = 2334;
        private const long JustificationControl = 2238;
        private const long JustificationValue = 2048;
        private const long ThresholdFilterControl = 87;
        private const long StringBoxWidthControl = 2235;
        private const long StringBoxHeightControl = 2237;
        private const long FontDeleteControl = 703;
        private const long FontFileFormat = 2199;
        private const long FontImportFlag = 1861;
        private const long StringSizeMinMaxControl = 2388;
        private const long StringAcceptanceControl = 24;
        private const long TimeoutControl = 2077;
        private const long ForegroundValueControl = 4;
        private const long ForegroundBlack = 256;
        private const long ForegroundWhite = 128;
        private const long ItalicControl = 2239;
        private const long ItalicValueControl = 2240;
        private const long ItalicAuto = 444;
        private const long ItalicDisabled = 2048;
        /// <summary>
        /// Added to a control or result code when inquiring, as in ReadTimeout_ms and Process; MIL
        /// receives the sum.
        /// </summary>
        private const long InquireAsMilInt = 0x8000000000L;
        private const long GeneralResult = 0x20000000L;
        private const long StatusResult = 32770;
        private const long StringNumberResult = 74;
        private const long StringResultType = 3;
        private const long StringScoreResult = 5120;
        private const long CharBoxMinX = 922;
        private const long CharBoxMinY = 923;
        private const long CharBoxMaxX = 926;
        private const long CharBoxMaxY = 927;
        private const long ProcImageAttribute = 20;
        private const long ColorOverlayAttribute = 135444;
        private const long HostAddressPitch = 65536;
        private const long RegionRectFlag = 128;
        private const long DrawStringOperation = 32;
        private const long DrawCharSegmentOperation = 4;
        private const long DrawCharBoxOperation = 8;
        private const long DrawCharCenterOperation = 16;

        /// <summary>
        /// Host-buffer wrapper for the image to read. Each SetDecodingImageInfo call frees and
        /// recreates it, and Process reads it. It stays M_NULL until the first such call.
        /// </summary>
        MIL_ID MilImage = MIL.M_NULL;
        /// <summary>
        /// Reader context, built or restored once in the constructor. After that, the property
        /// setters change it, and each setter re-runs MdmrPreprocess.
        /// </summary>
        MIL_ID MilDmrContext = MIL.M_NULL;
        /// <summary>
        /// Holds the last read; Process, GetStringResultCharBox and the instance DrawString methods
        /// all read from it.
        /// </summary>
        MIL_ID MilDmrResult = MIL.M_NULL;
        /// <summary>
        /// Graphics list holding the single reading rectangle that SetDecodingImageInfo attaches to
        /// MilImage as its region.
        /// </summary>
        MIL_ID MilRegionList = MIL.M_NULL;

        /// <summary>
        /// Receives the read string in Process. Its capacity of 101 is STRING_MAX_SIZE plus one.
        /// </summary>
        public StringBuilder StringResult = new StringBuilder(101);

        string m_fontName;
        string m_fontChars;
        int m_dotSize;
        double m_score;

        /// <summary>
        /// The MIL system shared through LibraryLoader.Instance; every buffer, context and list in
        /// this class is allocated on it.
        /// </summary>
        MIL_ID m_MilSystem = LibraryLoader.Instance.MilSystem;

        public int StringSizeMin { get; set; } = -1;
        public int StringSizeMax { get; set; } = -1;

        public SureDotOCR(int readTimeout = 50, bool foregroundColorBlack = true, string fontName = "///INSTALLDIR///contexts\\NyAlphanumericFont5x7.mdmrf", int dotSize = 4, string fontChars = "0123456789", double rotation = 0.0, bool isItalic = true, int stringSzMin = -1, int stringSzMax = -1, string configFile = null)
        {
            StringSizeMin = stringSzMin;
            StringSizeMax = stringSzMax;
            MinStringFontSize = 1;
            MaxStringFontSize = 256;
            ConfigFile = configFile;
            // The result and region list are allocated on both constructor paths, before the
            // context exists.
            MIL.MdmrAllocResult(m_MilSystem, DotPrintedType, MIL.M_DEFAULT, ref MilDmrResult);
            MilRegionList = MIL.MgraAllocList(m_MilSystem, MIL.M_DEFAULT, MIL.M_NULL);

            // With no config file, the context is configured from the arguments. Otherwise it is
            // restored from the file, and only italic, timeout, foreground and rotation are
            // applied over it.
            if (ConfigFile == null || ConfigFile == "")
            {
                MIL.MdmrAlloc(m_MilSystem, DotPrintedType, MIL.M_DEFAULT, ref MilDmrContext);
                MIL.MdmrControl(MilDmrContext, DotSizeControl, dotSize);
                MIL.MdmrControl(MilDmrContext, ThreadNumberControl, MIL.M_DEFAULT);
                MIL.MdmrControlStringModel(MilDmrContext, MIL.M_STRING_INDEX(0), MIL.M_DEFAULT, CaseSensitiveControl, 0, MIL.M_DEFAULT, MIL.M_NULL);
                MIL.MdmrControl(MilDmrContext, JustificationControl, JustificationValue);
                MIL.MdmrControl(MilDmrContext, ThresholdFilterControl, MIL.M_ALL);
                // A 10 by 10 string box is only a starting value; SetDecodingImageInfo overwrites
                // both controls with the image size for each rotation it handles.
                MIL.MdmrControl(MilDmrContext, StringBoxWidthControl, 10);
                MIL.MdmrControl(MilDmrContext, StringBoxHeightControl, 10);
                // A size of -1 selects the class defaults, which are 1 for min and 100 for max. A
                // dotSize below MinStringFontSize is raised to it, so 0 becomes 1.
                this.SetStringFontInfo(fontName, (dotSize >= MinStringFontSize ? dotSize : MinStringFontSize), fontChars, StringSizeMin == -1 ? STRING_MIN_SIZE : StringSizeMin, StringSizeMax == -1 ? STRING_MAX_SIZE : StringSizeMax, 50.0);
                // These setters run after the font is imported, and each one re-preprocesses the
                // context.
                IsItalic = isItalic;
                ReadTimeout_ms = readTimeout;
                IsForegroundDarkOnBright = foregroundColorBlack;
                RotationDegrees = rotation;
                
                MIL.MdmrPreprocess(MilDmrContext, MIL.M_DEFAULT);
            }
            else
            {
                // On this path fontName, dotSize, fontChars and the string size limits are
                // ignored, so Font, DotSize and FontCharacters stay null, zero and null.
                MIL.MdmrRestore(ConfigFile, m_MilSystem, MIL.M_DEFAULT, ref MilDmrContext);
                IsItalic = isItalic;
                ReadTimeout_ms = readTimeout;
                IsForegroundDarkOnBright = foregroundColorBlack;
                RotationDegrees = rotation;
                MIL.MdmrPreprocess(MilDmrContext, MIL.M_DEFAULT);
            }
        }

        /// <summary>
        /// Wraps imgPtr as a 1-band, 8-bit image with the given row stride, then prepares the
        /// reading region and string box for the chosen rotation.
        /// </summary>
        public void SetDecodingImageInfo(int width, int height, int stride, IntPtr imgPtr, bool doApplyRotation180)
        {
            // A previous wrapper is freed first, so repeated calls do not leave MIL buffers
            // allocated.
            if (MilImage != MIL.M_NULL)
            {
                MIL.MbufFree(MilImage);
                MilImage = MIL.M_NULL;
            }
            MIL.MbufCreateColor(m_MilSystem, 1, width, height, 8, ProcImageAttribute, HostAddressPitch, stride, ref imgPtr, ref MilImage);

            // RotationDegrees is read only here, so a change takes effect at the next call. With
            // the flip, 270 becomes (270 + 180) % 360 = 90, and -90 also becomes 90.
            double rotation = RotationDegrees;
            if (doApplyRotation180)
                rotation = (rotation + 180) % 360;

            // The list is cleared first so that it holds only this call's rectangle.
            MIL.MgraClear(MIL.M_DEFAULT, MilRegionList);
            // The switch compares the double exactly, so only 0, 90, 180 and 270 match. Any other
            // angle, such as 45, leaves the list empty and the string box controls at their
            // previous values.
            switch (rotation)
            {
                case 0.0:
                    MIL.MgraRectAngle(MIL.M_DEFAULT, MilRegionList, 0, 0, width, height, rotation, RegionRectFlag);
                    MIL.MdmrControl(MilDmrContext, StringBoxWidthControl, width);
                    MIL.MdmrControl(MilDmrContext, StringBoxHeightControl, height);
                    break;
                case 90.0:
                    // For 90 degrees the rectangle is anchored at the bottom-left pixel and its
                    // sizes are swapped. A 640 by 480 image gives a 480 by 640 box starting at (0,
                    // 479), and the string box controls swap the same way.
                    MIL.MgraRectAngle(MIL.M_DEFAULT, MilRegionList, 0, height - 1, height, width, rotation, RegionRectFlag);
                    MIL.MdmrControl(MilDmrContext, StringBoxWidthControl, height);
                    MIL.MdmrControl(MilDmrContext, StringBoxHeightControl, width);
                    break;
                case 180.0:
                    // For 180 degrees the anchor is the bottom-right pixel, (639, 479) for a 640
                    // by 480 image, and the sizes keep their order.
                    MIL.MgraRectAngle(MIL.M_DEFAULT, MilRegionList, width - 1, height - 1, width, height, rotation, RegionRectFlag);
                    MIL.MdmrControl(MilDmrContext, StringBoxWidthControl, width);
                    MIL.MdmrControl(MilDmrContext, StringBoxHeightControl, height);
                    break;
                case 270.0:
                    // For 270 degrees the anchor is the top-right pixel, (639, 0) for a 640 by 480
                    // image, and the sizes are swapped as for 90.
                    MIL.MgraRectAngle(MIL.M_DEFAULT, MilRegionList, width - 1, 0, height, width, rotation, RegionRectFlag);
                    MIL.MdmrControl(MilDmrContext, StringBoxWidthControl, height);
                    MIL.MdmrControl(MilDmrContext, StringBoxHeightControl, width);
                    break;
            }
            // The region is set on the new buffer, and the context is re-preprocessed because the
            // string box controls changed.
            MIL.MbufSetRegion(MilImage, MilRegionList, MIL.M_DEFAULT, MIL.M_DEFAULT, MIL.M_DEFAULT);
            MIL.MdmrPreprocess(MilDmrContext, MIL.M_DEFAULT);
        }

        /// <summary>
        /// Clears the context's fonts, imports fontName, and sets the string size range and
        /// acceptance score. It is private and called only from the constructor, so later changes
        /// to Font, DotSize or FontCharacters do not reach the context.
        /// </summary>
        private void SetStringFontInfo(string fontName = "", int dotSize = 12, string fontChars = "0123456789", int stringSizeMin = STRING_MIN_SIZE, int stringSizeMax = STRING_MAX_SIZE, double minAcceptScore = 50.0)
        {
            // Deleting all fonts first keeps this import from adding to fonts already in the
            // context.
            MIL.MdmrControl(MilDmrContext, FontDeleteControl, MIL.M_ALL);
            m_fontName = fontName;
            m_dotSize = dotSize;
            m_fontChars = fontChars;
            // A null or empty character set is passed to the import as null, never as an empty
            // string.
            MIL.MdmrImportFont(fontName, FontFileFormat, MilDmrContext, MIL.M_DEFAULT, string.IsNullOrEmpty(fontChars) ? null : fontChars, FontImportFlag);
            // The size range applies to string index 0 only, while the acceptance score below goes
            // to every string model.
            MIL.MdmrControlStringModel(MilDmrContext, MIL.M_STRING_INDEX(0), MIL.M_DEFAULT, StringSizeMinMaxControl, stringSizeMin, stringSizeMax, MIL.M_NULL);
            MIL.MdmrControlStringModel(MilDmrContext, MIL.M_STRING_INDEX((int)MIL.M_ALL), MIL.M_DEFAULT, StringAcceptanceControl, minAcceptScore, MIL.M_DEFAULT, MIL.M_NULL);
            MIL.MdmrPreprocess(MilDmrContext, MIL.M_DEFAULT);
        }

        public int ReadTimeout_ms
        {
            get
            {
                // The getter inquires the context rather than a field, so it reports whatever the
                // context currently holds; the setter re-preprocesses after the change.
                return (int)MIL.MdmrInquire(MilDmrContext, TimeoutControl + InquireAsMilInt, MIL.M_NULL);
            }
            set
            {
                MIL.MdmrControl(MilDmrContext, TimeoutControl, value);
                MIL.MdmrPreprocess(MilDmrContext, MIL.M_DEFAULT);
            }
        }

        /// <summary>
        /// Only stored here. SetDecodingImageInfo reads it when building the reading region, so
        /// setting it does not touch the context.
        /// </summary>
        public double RotationDegrees { get; set; }


        public bool IsForegroundDarkOnBright
        {
            get
            {
                // True only when the context holds ForegroundBlack; any other value reads as
                // false.
                return MIL.MdmrInquire(MilDmrContext, ForegroundValueControl + InquireAsMilInt, MIL.M_NULL) == ForegroundBlack;
            }
            set
            {
                // True selects ForegroundBlack and false selects ForegroundWhite.
                MIL.MdmrControl(MilDmrContext, ForegroundValueControl, value ? ForegroundBlack : ForegroundWhite);
                MIL.MdmrPreprocess(MilDmrContext, MIL.M_DEFAULT);
            }
        }

        public bool IsItalic
        {
            get
            {
                // True only for ItalicAuto, so any other italic mode reads as false.
                return MIL.MdmrInquire(MilDmrContext, ItalicControl + InquireAsMilInt, MIL.M_NULL) == ItalicAuto;
            }
            set
            {
                MIL.MdmrControl(MilDmrContext, ItalicControl, value ? ItalicAuto : ItalicDisabled);
                // The italic value is reset to 0.0 for both choices.
                MIL.MdmrControl(MilDmrContext, ItalicValueControl, 0.0);
                MIL.MdmrPreprocess(MilDmrContext, MIL.M_DEFAULT);
            }
        }

        /// <summary>
        /// Font, DotSize and FontCharacters only change fields; the context keeps what the
        /// constructor set.
        /// </summary>
        public string Font { get { return m_fontName; } set { m_fontName = value; } }

        public double StringAspectRatioMinFactor { get; set; }

        public double StringAspectRatioMaxFactor { get; set; }

        /// <summary>
        /// Score of the last successful read. Process resets it to 0.0 on each call, so it stays
        /// 0.0 after a failed read.
        /// </summary>
        public double Score { get { return m_score; } }

        public int DotSize { get { return m_dotSize; } set { m_dotSize = value; } }

        // The dot size is this reader's font size.
        public int FontSize { get { return DotSize; } set { DotSize = value; } }
        /// <summary>
        /// These members throw NotSupportedException on every get and set.
        /// </summary>
        public NumberRecognitionSpeed RecognitionSpeed { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public double StringScale { get { throw new NotSupportedException(); } }
        public double StringAspectRatio { get { throw new NotSupportedException(); } }

        public string FontCharacters { get { return m_fontChars; } set { m_fontChars = value; } }

        /// <summary>
        /// The constructor sets MinStringFontSize to 1 before the font setup, which reads it to
        /// raise a too-small dotSize.
        /// </summary>
        public int MinStringFontSize { get; set; }
        public int MaxStringFontSize { get; set; }

        /// <summary>
        /// Reads the character boxes of string 0 from the last result written by Process, filling
        /// one caller-supplied array per corner coordinate.
        /// </summary>
        public void GetStringResultCharBox(ref double[] topLeftX, ref double[] topLeftY, ref double[] BottomRightX, ref double[] BottomRightY)
        {
            MIL.MdmrGetResult(MilDmrResult, (uint)0, GeneralResult, CharBoxMinX, topLeftX);
            MIL.MdmrGetResult(MilDmrResult, (uint)0, GeneralResult, CharBoxMinY, topLeftY);
            MIL.MdmrGetResult(MilDmrResult, (uint)0, GeneralResult, CharBoxMaxX, BottomRightX);
            MIL.MdmrGetResult(MilDmrResult, (uint)0, GeneralResult, CharBoxMaxY, BottomRightY);
        }

        public string ConfigFile { get; set; }

        /// <summary>
        /// Frees the image wrapper (if one exists), then the region list, result and context, in
        /// that order. MIL error printing is turned off around the frees and always turned back on
        /// in finally. A thrown exception is logged and not rethrown.
        /// </summary>
        public void Release()
        {
            try
            {
                MIL.MappControl(MIL.M_DEFAULT, MIL.M_ERROR, MIL.M_PRINT_DISABLE);
                if (MilImage != MIL.M_NULL)
                {
                    MIL.MbufFree(MilImage);
                    MilImage = MIL.M_NULL;
                }
                MIL.MgraFree(MilRegionList);
                MIL.MdmrFree(MilDmrResult);
                MIL.MdmrFree(MilDmrContext);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failure during release of SureDotOCR object!");
            }
            finally
            {
                MIL.MappControl(MIL.M_DEFAULT, MIL.M_ERROR, MIL.M_PRINT_ENABLE);
            }
        }

        /// <summary>
        /// Both instance draw methods pass this object's last result and MIL system to the static
        /// overload.
        /// </summary>
        public void DrawString(IntPtr imgPtr, int width, int height, Color color)
        {
            DrawString(width, height, imgPtr, NumberRecognitionOverlayDraw.String, color, MilDmrResult, m_MilSystem);
        }

        public void DrawStringCharBox(IntPtr imgPtr, int width, int height, Color color)
        {
            DrawString(width, height, imgPtr, NumberRecognitionOverlayDraw.StringCharBox, color, MilDmrResult, m_MilSystem);
        }

        /// <summary>
        /// This is static so it can draw any result on any system. It wraps the caller's 3-band
        /// host image for the length of the call and always frees the wrapper before returning.
        /// StringBox draws nothing.
        /// </summary>
        public static void DrawString(int width, int height, IntPtr imgPtr, NumberRecognitionOverlayDraw operation, Color color, MIL_ID strResult, MIL_ID milSystem)
        {
           MIL_ID MilImageOCR = MIL.M_NULL;
            
            // This wrapper has 3 bands of 8 bits with the default pitch, unlike the 1-band,
            // explicit-stride image that Process reads.
            MIL.MbufCreateColor(milSystem, 3, width, height, 8, ColorOverlayAttribute, HostAddressPitch, MIL.M_DEFAULT, ref imgPtr, ref MilImageOCR);
            // The colour is set on the default graphics context used by the MdmrDraw calls below.
            MIL.MgraColor(MIL.M_DEFAULT, MIL.M_RGB888(color.R, color.G, color.B));

            switch (operation)
            {
                case NumberRecognitionOverlayDraw.String:
                    MIL.MdmrDraw(MIL.M_DEFAULT, strResult, MilImageOCR, DrawStringOperation, MIL.M_ALL, MIL.M_DEFAULT, MIL.M_DEFAULT);
                    break;
                case NumberRecognitionOverlayDraw.StringContour:
                    MIL.MdmrDraw(MIL.M_DEFAULT, strResult, MilImageOCR, DrawCharSegmentOperation, MIL.M_ALL, MIL.M_DEFAULT, MIL.M_DEFAULT);
                    break;
                case NumberRecognitionOverlayDraw.StringCharBox:
                    MIL.MdmrDraw(MIL.M_DEFAULT, strResult, MilImageOCR, DrawCharBoxOperation, MIL.M_ALL, MIL.M_DEFAULT, MIL.M_DEFAULT);
                    break;
                case NumberRecognitionOverlayDraw.StringCharPosition:
                    MIL.MdmrDraw(MIL.M_DEFAULT, strResult, MilImageOCR, DrawCharCenterOperation, MIL.M_ALL, MIL.M_DEFAULT, MIL.M_DEFAULT);
                    break;
            }
            if (MilImageOCR != MIL.M_NULL)
            {
                MIL.MbufFree(MilImageOCR);
                MilImageOCR = MIL.M_NULL;
            }
        }

        /// <summary>
        /// Reads MilImage, which SetDecodingImageInfo must have set. Results go back through
        /// result: Data is set only on success, DefectCode on every call.
        /// </summary>
        public void Process(ref INumberRecognitionResult result)
        {           
            // DefectCode is reset first so that a previous failure does not carry over.
            result.DefectCode = NumberRecognitionErrorId.NoError;

            MIL.MdmrRead(MilDmrContext, MilImage, MilDmrResult, MIL.M_DEFAULT);
            StringResult.Append("");
            // Score is cleared before the status check, so a failed read leaves it at 0.0.
            m_score = 0.0;
            // The status is seeded with 2554 and compared against that same value afterwards; a
            // status still equal to 2554 is reported as Timeout.
            double resultType = 2554;
            MIL.MdmrGetResult(MilDmrResult, GeneralResult, MIL.M_DEFAULT, StatusResult, ref resultType);
            MIL_INT stringFoundQuantityMax = 0;
            MIL.MdmrGetResult(MilDmrResult, GeneralResult, MIL.M_DEFAULT, StringNumberResult + InquireAsMilInt, ref stringFoundQuantityMax);

            // A string is taken only when the status differs from 2554 and at least one string was
            // found. Timeout is checked before NotFound, so a status of 2554 with zero strings
            // gives Timeout.
            if (resultType != 2554 && stringFoundQuantityMax >= 1)
            {
                MIL.MdmrGetResult(MilDmrResult, 0, GeneralResult, StringResultType, StringResult);
                MIL.MdmrGetResult(MilDmrResult, 0, GeneralResult, StringScoreResult, ref m_score);

                // Data is string 0 passed through StringUtil.ReplaceBreaks with a space. On every
                // failure branch, Data is left as the caller set it.
                result.Data = StringUtil.ReplaceBreaks(" ", StringResult.ToString( ));
            }
            else if ( resultType == 2554 )
                result.DefectCode = NumberRecognitionErrorId.Timeout;
            else if (stringFoundQuantityMax < 1)
                result.DefectCode = NumberRecognitionErrorId.NotFound;
            else
                result.DefectCode = NumberRecognitionErrorId.Unknown;
        }

        public void ProcessAndInitilize(ref INumberRecognitionResult result, int defaultFontSz = 20, double minAcceptScore = 50)
        {
        }

        public void FindSetBestFontSize(ref INumberRecognitionResult result, int defaultFontSz = 20, double minAcceptScore = 0)
        {
        }
    }
}
