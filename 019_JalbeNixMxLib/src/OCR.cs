/*
 * Reads a numeric string from an 8-bit grayscale image with the Matrox Imaging Library string
 * reader. It also tunes the reader's font size, scale and size range to the strings it finds. The
 * constructor builds or restores a string context, and SetDecodingImageInfo wraps the caller's
 * image buffer and sets a rotation-dependent read region. One of Process, ProcessAndInitilize,
 * FindSetBestFontSize or ProcessExpert then reads it into the shared result object. The context,
 * result, images and region lists are MIL handles owned by the instance, and Release frees them.
 * Most setters re-run MstrPreprocess, so the context is ready before the next read.
 */
using Matrox.MatroxImagingLibrary;
using System;
using System.Drawing;
using System.Text;
using System.Diagnostics;
using System.Linq;

using TubeContracts.Inspection.Features.OCR;
using TubeContracts.Enums;

namespace JalbeNix.MxLib
{
    /// <summary>
    /// Implements INumberRecognition over a single MIL string context and result; each read
    /// overwrites the shared MilStrResult and the score, scale and aspect-ratio fields.
    /// </summary>
    public class OCR : INumberRecognition
    {
        /// <summary>
        /// Default lower bound for the number of characters in a string, used whenever
        /// StringSizeMin is -1.
        /// </summary>
        public const int STRING_MIN_SIZE = 1;
        /// <summary>
        /// Default upper bound for string characters; it also sizes StringResult (101 chars) and
        /// the 200-entry size table in FindSetBestFontSize.
        /// </summary>
        public const int STRING_MAX_SIZE = 100;

        /// <summary>
        /// Numeric parameter codes passed directly to the MIL string-reader, graphics and buffer
        /// calls; each name states the setting or result it selects. Codes combined with
        /// TYPE_MIL_INT are added to it when the value is read into a MIL_INT or int.
        /// </summary>
        private const long FONT_BASED_CONTEXT = 8192;
        private const long CONTEXT = 134217728;
        private const long TYPE_MIL_INT = 549755813888;
        private const long STRING_READER_TYPE = 32773;
        private const long STRING_READER_TYPE_DIGITS = 2;
        private const long FONT_ADD = 700;
        private const long STRING_ADD = 702;
        private const long STRING_DELETE = 703;
        private const long USER_DEFINED = 21;
        private const long NUMBER = 74;
        private const long FONT_CHAR_ADD = 1;
        private const long FONT_CHAR_FLAGS = 12;
        private const long FONT_CONTROL = 3;
        private const long FONT_NORMALIZATION = 1537;
        private const long FONT_CHARACTER_NUMBER = 814;
        private const long FONT_CHARACTER_HEIGHTS = 38;
        private const long STR_SIZE_MIN = 500;
        private const long STR_SIZE_MAX = 62;
        private const long STR_SCALE = 502;
        private const long STR_SCALE_MIN_FACTOR = 503;
        private const long STR_SCALE_MAX_FACTOR = 504;
        private const long STR_ASPECT_RATIO = 505;
        private const long STR_ASPECT_RATIO_MIN_FACTOR = 506;
        private const long STR_ASPECT_RATIO_MAX_FACTOR = 507;
        private const long STR_ACCEPTANCE = 24;
        private const long READ_TIMEOUT = 2077;
        private const long FOREGROUND = 4;
        private const long FOREGROUND_BRIGHT_ON_DARK = 128;
        private const long FOREGROUND_DARK_ON_BRIGHT = 256;
        private const long RECOGNITION_SPEED = 8;
        private const long RECOGNITION_SPEED_MEDIUM = 2;
        private const long RECOGNITION_SPEED_HIGH = 3;
        private const long READER_STATUS = 10;
        private const double READER_STATUS_COMPLETE = 0;
        private const double READER_STATUS_TIMEOUT = 1;
        private const long STRING_TEXT = 618475290627;
        private const long SCORE = 5120;
        private const long STRING_LENGTH = 32;
        private const long CHAR_BOX_TL_X = 922;
        private const long CHAR_BOX_TL_Y = 923;
        private const long CHAR_BOX_BR_X = 926;
        private const long CHAR_BOX_BR_Y = 927;
        private const long STRING_BOX_TL_X = 914;
        private const long STRING_BOX_TL_Y = 915;
        private const long STRING_BOX_BR_X = 916;
        private const long STRING_BOX_BR_Y = 921;
        private const long ORTHOGRAPHIC_BOX_TL_X = 920;
        private const long ORTHOGRAPHIC_BOX_TL_Y = 917;
        private const long ORTHOGRAPHIC_BOX_BR_X = 918;
        private const long ORTHOGRAPHIC_BOX_BR_Y = 919;
        private const long IMAGE_PROC_ATTRIBUTE = 20;
        private const long IMAGE_GRAPHICS_PROC_ATTRIBUTE = 135444;
        private const long HOST_ADDRESS = 65536;
        private const long RECT_ANGLE_MODE = 128;
        private const long REGION_FILL_ENCLOSING = 1414;
        private const long DRAW_STRING = 1;
        private const long DRAW_REGION = 2;
        private const long DRAW_CHARACTER = 4;
        private const long DRAW_RESULT_CHAR_BOX = 8;
        private const long DRAW_GLOBAL_CHAR_BOX = 16;
        private const long EXPERT_TARGET_STRING = 1;
        private const long EXPERT_NUMBER_OF_ERRORS = 796;
        private const long EXPERT_NUMBER_OF_WARNINGS = 797;
        private const long EXPERT_ERROR_INDEX_ARRAY = 799;
        private const long EXPERT_WARNING_INDEX_ARRAY = 800;
        private const long EXPERT_MESSAGE = 819;


        /// <summary>
        /// Font settings last written by SetStringFontInfo or the property setters; the tuning
        /// methods reuse m_fontName and m_fontChars to rebuild the font.
        /// </summary>
        private string m_fontName;
        private string m_fontChars;
        private int m_fontSize;
        /// <summary>
        /// Measurements taken from the best string of the most recent read; FindSetBestFontSize
        /// overwrites them with the values of the best-scoring size.
        /// </summary>
        private int m_stringCharNumber;
        private double m_score;
        private double m_stringScale;
        private double m_stringAspectRatio;

        /// <summary>
        /// Geometry of the last image given to SetDecodingImageInfo; ApplyLevel2Decoding clamps its
        /// region to the width and height, and ProcessExpert derives a font size from them.
        /// </summary>
        private int m_imgWidth;
        private int m_imgHeight;
        private int m_imgStride;
        private IntPtr m_imgPtr;

        private bool m_enableLevel2Decoding;

        /// <summary>
        /// MIL handles owned by this instance; M_NULL marks one that has not been allocated or has
        /// been freed.
        /// </summary>
        private MIL_ID MilImage = MIL.M_NULL;
        private MIL_ID MilStrContext = MIL.M_NULL;
        private MIL_ID MilStrResult = MIL.M_NULL;
        private MIL_ID MilRegionList = MIL.M_NULL;

        /// <summary>
        /// Receives the text of the first string found; capacity is STRING_MAX_SIZE plus one.
        /// </summary>
        public StringBuilder StringResult = new StringBuilder(STRING_MAX_SIZE + 1);

        /// <summary>
        /// The MIL system shared through LibraryLoader; every buffer, list and context here is
        /// allocated on it.
        /// </summary>
        private MIL_ID m_MilSystem = LibraryLoader.Instance.MilSystem;

        /// <summary>
        /// Second image and region list for the optional level-2 read; the image is created over
        /// the same buffer as MilImage but gets a tighter region.
        /// </summary>
        private MIL_ID MilImageLevel2 = MIL.M_NULL;
        private MIL_ID MilRegionListLevel2 = MIL.M_NULL;

        /// <summary>
        /// Absolute aspect-ratio bounds and string size range given to the constructor. The reading
        /// methods turn the bounds into a center plus relative factors, and a size of -1 selects
        /// the default.
        /// </summary>
        double m_tempStringAspectRatioMinFactor = 0.9;
        double m_tempStringAspectRatioMaxFactor = 1.1;
        int m_tempStringSizeMin = -1;
        int m_tempStringSizeMax = -1;

        public double StringAspectRatioMinFactor
        {
            get
            {
                return m_tempStringAspectRatioMinFactor;
            }
            set
            {
                m_tempStringAspectRatioMinFactor = value;
            }
        }

        public double StringAspectRatioMaxFactor
        {
            get
            {
                return m_tempStringAspectRatioMaxFactor;
            }
            set
            {
                m_tempStringAspectRatioMaxFactor = value;
            }
        }

        public int StringSizeMin
        {
            get
            {
                return m_tempStringSizeMin;
            }
            set
            {
                m_tempStringSizeMin = value;
            }
        }
        public int StringSizeMax
        {
            get
            {
                return m_tempStringSizeMax;
            }
            set
            {
                m_tempStringSizeMax = value;
            }
        }

        /// <summary>
        /// Allocates the result and region list, then either builds a font-based digit context or
        /// restores one from configFile. It then applies timeout, speed, foreground and rotation.
        /// Font sizes below MinStringFontSize (7) are raised to it before the font is built.
        /// </summary>
        public OCR(int readTimeout = 50, bool foregroundColorBlack = true, NumberRecognitionSpeed recognitionSpeed = NumberRecognitionSpeed.Medium,
                 string fontName = "Arial", int fontSize = 12, string fontChars = "0123456789", double rotation = 0, string configFile = null,
                  double stringAspectRatioMin = 0.9, double stringAspectRationMax = 1.1,
                  int stringSzMin = -1, int stringSzMax = -1)
        {
            StringAspectRatioMinFactor = stringAspectRatioMin;
            StringAspectRatioMaxFactor = stringAspectRationMax;
            StringSizeMin = stringSzMin;
            StringSizeMax = stringSzMax;

            MinStringFontSize = 7;
            MaxStringFontSize = 256;
            ConfigFile = configFile;
            MIL.MstrAllocResult(m_MilSystem, MIL.M_DEFAULT, ref MilStrResult);
            MilRegionList = MIL.MgraAllocList(m_MilSystem, MIL.M_DEFAULT, (IntPtr)MIL.M_NULL);
            if (EnableLevel2Decoding)
            {
                MilRegionListLevel2 = MIL.MgraAllocList(m_MilSystem, MIL.M_DEFAULT, (IntPtr)MIL.M_NULL);
            }

            // A null or empty ConfigFile selects the font-built context; any other value is read
            // from disk with MstrRestore.
            if ((ConfigFile == null) || (ConfigFile == ""))
            {
                MilStrContext = MIL.MstrAlloc(m_MilSystem, FONT_BASED_CONTEXT, MIL.M_DEFAULT, (IntPtr)MIL.M_NULL);

                MIL.MstrControl(MilStrContext, CONTEXT, STRING_READER_TYPE, (MIL_INT)STRING_READER_TYPE_DIGITS);
                MIL.MstrControl(MilStrContext, CONTEXT, FONT_ADD, (MIL_INT)USER_DEFINED);
                MIL.MstrControl(MilStrContext, CONTEXT, NUMBER, (MIL_INT)1);

                // You must specify the characteristics of the string to read before
                // preprocessing it and performing the actual string reading.

                double tempStringAspectRatio = (StringAspectRatioMaxFactor + StringAspectRatioMinFactor) / 2;
                // The bounds become a center ratio and relative factors clamped to 0.5 through 2.
                // Example: bounds 0.9 and 1.1 give ratio 1.0 and factors 0.9 and 1.1. Bounds 0.4
                // and 1.6 give ratio 1.0, and the factors 0.4 and 1.6 clamp to 0.5 and 1.6.
                double tempStringAspectRatioMinFactor = Math.Max(0.5, StringAspectRatioMinFactor / tempStringAspectRatio);
                double tempStringAspectRatioMaxFactor = Math.Min(2, StringAspectRatioMaxFactor / tempStringAspectRatio);

                // Sizes below MinStringFontSize are raised to it. A StringSizeMin or StringSizeMax
                // of -1 selects the default STRING_MIN_SIZE or STRING_MAX_SIZE respectively.
                SetStringFontInfo(fontName, fontSize >= MinStringFontSize ? fontSize : MinStringFontSize,
                  fontChars, tempStringAspectRatio, tempStringAspectRatioMinFactor, tempStringAspectRatioMaxFactor,
                  1.0, 0.5, 2.0, StringSizeMin == -1 ? STRING_MIN_SIZE : StringSizeMin, StringSizeMax == -1 ? STRING_MAX_SIZE : StringSizeMax, 50.0);

                // Each of these setters writes the context and preprocesses it. RotationDegrees is
                // only stored here and takes effect in SetDecodingImageInfo.
                ReadTimeout_ms = readTimeout;
                RecognitionSpeed = recognitionSpeed;
                IsForegroundDarkOnBright = foregroundColorBlack;
                RotationDegrees = rotation;

                // Preprocess the string reader context.
                MIL.MstrPreprocess(MilStrContext, MIL.M_DEFAULT);

            }
            else
            {
                // Restore a string reader preprocessed
                // ======================================================
                MIL.MstrRestore(ConfigFile, m_MilSystem, MIL.M_DEFAULT, ref MilStrContext);

                // The restored context gets the same runtime settings as a font-built one, so
                // constructor arguments override what the file holds for these four values.
                ReadTimeout_ms = readTimeout;
                RecognitionSpeed = recognitionSpeed;
                IsForegroundDarkOnBright = foregroundColorBlack;
                RotationDegrees = rotation;
                MIL.MstrPreprocess(MilStrContext, MIL.M_DEFAULT);
            }
        }
        /// <summary>
        /// Score of the first string from the last successful read, or 0 after a read that found
        /// none.
        /// </summary>
        public double Score
        {
            get
            {
                return m_score;
            }
        }

        public double StringScale
        {
            get
            {
                return m_stringScale;
            }
        }

        public double StringAspectRatio
        {
            get
            {
                return m_stringAspectRatio;
            }
        }

        /// <summary>
        /// Character count of the first string, filled by ProcessAndInitilize and
        /// FindSetBestFontSize; it becomes the size range when StringSizeMin or StringSizeMax is
        /// -1.
        /// </summary>
        public int StringCharNumber
        {
            get
            {
                return m_stringCharNumber;
            }
        }

        /// <summary>
        /// Must be called before any read method. It replaces MilImage with a one-band 8-bit buffer
        /// made on imgPtr with the given stride, then sets a read region covering the image at the
        /// chosen rotation. Passing doApplyRotation180 adds 180 degrees modulo 360, so a rotation
        /// of 270 becomes 90.
        /// </summary>
        public void SetDecodingImageInfo(int width, int height, int stride, IntPtr imgPtr, bool doApplyRotation180)
        {
            m_imgWidth = width;
            m_imgHeight = height;
            m_imgStride = stride;
            m_imgPtr = imgPtr;

            // The previous image buffer is freed first so repeated calls keep only one buffer per
            // instance.
            if (MilImage != MIL.M_NULL)
            {
                MIL.MbufFree(MilImage);
                MilImage = MIL.M_NULL;
            }

            MIL.MbufCreateColor(m_MilSystem, 1, width, height, 8, IMAGE_PROC_ATTRIBUTE, HOST_ADDRESS, stride, ref imgPtr, ref MilImage);

            double rotationDegrees = RotationDegrees;
            if (doApplyRotation180)
                rotationDegrees = (rotationDegrees + 180) % 360;
            // The region list is cleared before drawing, so only the rectangle for the current
            // rotation defines the region.
            MIL.MgraClear(MIL.M_DEFAULT, MilRegionList);
            // For 90 and 270 the rectangle's width and height swap and its anchor moves to another
            // image corner, so the rotated rectangle still covers the image. Rotations other than
            // 0, 90, 180 or 270 draw nothing, leaving the list empty.
            switch (rotationDegrees)
            {
                case 90d:
                    MIL.MgraRectAngle(MIL.M_DEFAULT, MilRegionList, (MIL_INT)0, (MIL_INT)(height - 1), (MIL_INT)height, (MIL_INT)width, rotationDegrees, RECT_ANGLE_MODE);
                    break;
                case 180d:
                    MIL.MgraRectAngle(MIL.M_DEFAULT, MilRegionList, (MIL_INT)(width - 1), (MIL_INT)(height - 1), (MIL_INT)width, (MIL_INT)height, rotationDegrees, RECT_ANGLE_MODE);
                    break;
                case 270d:
                    MIL.MgraRectAngle(MIL.M_DEFAULT, MilRegionList, (MIL_INT)(width - 1), (MIL_INT)0, (MIL_INT)height, (MIL_INT)width, rotationDegrees, RECT_ANGLE_MODE);
                    break;
                case 0d:
                    MIL.MgraRectAngle(MIL.M_DEFAULT, MilRegionList, (MIL_INT)0, (MIL_INT)0, (MIL_INT)width, (MIL_INT)height, rotationDegrees, RECT_ANGLE_MODE);
                    break;
                default:
                    break;
            };

            MIL.MbufSetRegion(MilImage, MilRegionList, MIL.M_DEFAULT, MIL.M_DEFAULT, MIL.M_DEFAULT);

            // The level-2 image is recreated over the same pointer and size; its region is set
            // later in ApplyLevel2Decoding.
            if (EnableLevel2Decoding)
            {
                if (MilImageLevel2 != MIL.M_NULL)
                {
                    MIL.MbufFree(MilImageLevel2);
                    MilImageLevel2 = MIL.M_NULL;
                }
                MIL.MbufCreateColor(m_MilSystem, 1, width, height, 8, IMAGE_PROC_ATTRIBUTE, HOST_ADDRESS, stride, ref imgPtr, ref MilImageLevel2);
            }

            MIL.MstrPreprocess(MilStrContext, MIL.M_DEFAULT);
        }

        /// <summary>
        /// Rebuilds the context with a single user-defined string and one font, then applies aspect
        /// ratio, scale, size range and acceptance score to all strings and preprocesses. A null or
        /// empty fontChars passes null to MstrEditFont instead of a character list.
        /// </summary>
        private void SetStringFontInfo(string fontName = "Arial", int fontSize = 12,
           string fontChars = "0123456789", double stringAspectRatio = 1.0, double stringAspectRatioMinFactor = 0.5, double stringAspectRatioMaxFactor = 2.0,
           double stringScale = 1.0, double stringScaleMinFactor = 0.5, double stringScaleMaxFactor = 2.0,
           int stringSizeMin = STRING_MIN_SIZE, int stringSizeMax = STRING_MAX_SIZE, double minAcceptScore = 50.0)
        {
            // Remove all strings.
            MIL.MstrControl(MilStrContext, CONTEXT, STRING_DELETE, (MIL_INT)MIL.M_ALL);

            // Add a user-defined string.
            MIL.MstrControl(MilStrContext, CONTEXT, STRING_ADD, (MIL_INT)USER_DEFINED);

            m_fontName = fontName;
            m_fontSize = fontSize;
            m_fontChars = fontChars;

            MIL.MstrEditFont(MilStrContext,
            MIL.M_FONT_INDEX(0), FONT_CHAR_ADD, FONT_CHAR_FLAGS, fontSize,
            string.IsNullOrEmpty(fontChars) ? null : fontChars, fontName);



            // Set the parameters of the string to read: the aspect ratio (width/height),
            // the scale, the size range and the acceptance score.
            // ===================================================================
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_ASPECT_RATIO, stringAspectRatio);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_ASPECT_RATIO_MIN_FACTOR, stringAspectRatioMinFactor);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_ASPECT_RATIO_MAX_FACTOR, stringAspectRatioMaxFactor);

            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SCALE, stringScale);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SCALE_MIN_FACTOR, stringScaleMinFactor);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SCALE_MAX_FACTOR, stringScaleMaxFactor);

            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SIZE_MIN, (MIL_INT)stringSizeMin);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SIZE_MAX, (MIL_INT)stringSizeMax);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_ACCEPTANCE, minAcceptScore);

            // ===================================================================

            // Preprocess the string reader model.
            // ===================================================================
            MIL.MstrPreprocess(MilStrContext, MIL.M_DEFAULT);
        }

        /// <summary>
        /// Changes only the string constraints and acceptance score, leaving the strings and font
        /// in place; ProcessAndInitilize uses it to narrow the context after a good read.
        /// </summary>
        private void SetStringFontInfo(double stringAspectRatio = 1.0, double stringAspectRatioMinFactor = 0.5, double stringAspectRatioMaxFactor = 2.0,
           double stringScale = 1.0, double stringScaleMinFactor = 0.5, double stringScaleMaxFactor = 2.0,
           int stringSizeMin = STRING_MIN_SIZE, int stringSizeMax = STRING_MAX_SIZE, double minAcceptScore = 50.0)
        {
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_ASPECT_RATIO, stringAspectRatio);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_ASPECT_RATIO_MIN_FACTOR, stringAspectRatioMinFactor);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_ASPECT_RATIO_MAX_FACTOR, stringAspectRatioMaxFactor);

            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SCALE, stringScale);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SCALE_MIN_FACTOR, stringScaleMinFactor);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SCALE_MAX_FACTOR, stringScaleMaxFactor);

            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SIZE_MIN, (MIL_INT)stringSizeMin);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SIZE_MAX, (MIL_INT)stringSizeMax);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_ACCEPTANCE, minAcceptScore);

            // Preprocess the string reader model.
            // ===================================================================
            MIL.MstrPreprocess(MilStrContext, MIL.M_DEFAULT);
        }

        /// <summary>
        /// Adds one string and one normalized font per size from fontSizeBegin up to, but not
        /// including, fontSizeEnd, stepping by fontSizeInterval. Example: 12, 40 and 10 add sizes
        /// 12, 22 and 32 at font indices 0 to 2. When begin is not below end, no string is added.
        /// </summary>
        private void SetStringFontInfo(string fontName = "Arial", int fontSizeBegin = 12, int fontSizeEnd = 12, int fontSizeInterval = 10,
           string fontChars = "0123456789", double stringAspectRatio = 1.0, double stringAspectRatioMinFactor = 0.5, double stringAspectRatioMaxFactor = 2.0,
           double stringScale = 1.0, double stringScaleMinFactor = 0.5, double stringScaleMaxFactor = 2.0,
           int stringSizeMin = STRING_MIN_SIZE, int stringSizeMax = STRING_MAX_SIZE, double minAcceptScore = 50.0)
        {
            // Remove all strings.
            MIL.MstrControl(MilStrContext, CONTEXT, STRING_DELETE, (MIL_INT)MIL.M_ALL);

            m_fontName = fontName;
            m_fontChars = fontChars;

            int fontSize = fontSizeBegin;
            int fontIdx = 0;
            while (fontSize < fontSizeEnd)
            {
                MIL.MstrControl(MilStrContext, CONTEXT, STRING_ADD, (MIL_INT)USER_DEFINED);
                MIL.MstrEditFont(MilStrContext,
                MIL.M_FONT_INDEX(fontIdx), FONT_CHAR_ADD, FONT_CHAR_FLAGS, fontSize, fontChars, fontName);
                NormalizeFont(fontIdx);
                fontSize += fontSizeInterval;
                fontIdx++;
            }

            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_ASPECT_RATIO, stringAspectRatio);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_ASPECT_RATIO_MIN_FACTOR, stringAspectRatioMinFactor);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_ASPECT_RATIO_MAX_FACTOR, stringAspectRatioMaxFactor);

            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SCALE, stringScale);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SCALE_MIN_FACTOR, stringScaleMinFactor);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SCALE_MAX_FACTOR, stringScaleMaxFactor);

            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SIZE_MIN, (MIL_INT)stringSizeMin);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_SIZE_MAX, (MIL_INT)stringSizeMax);
            MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(MIL.M_ALL),
            STR_ACCEPTANCE, minAcceptScore);

            // Preprocess the string reader model.
            // ===================================================================
            MIL.MstrPreprocess(MilStrContext, MIL.M_DEFAULT);
        }

        /// <summary>
        /// The read timeout in milliseconds as stored in the context; setting it preprocesses the
        /// context again.
        /// </summary>
        public int ReadTimeout_ms
        {
            get
            {
                return (int)MIL.MstrInquire(MilStrContext, CONTEXT, READ_TIMEOUT + TYPE_MIL_INT, (IntPtr)MIL.M_NULL);
            }
            set
            {
                MIL.MstrControl(MilStrContext, CONTEXT, READ_TIMEOUT, (MIL_INT)value);
                MIL.MstrPreprocess(MilStrContext, MIL.M_DEFAULT);
            }
        }
        /// <summary>
        /// Stored rotation in degrees; it shapes the read region in SetDecodingImageInfo and
        /// selects height or width in ProcessExpert.
        /// </summary>
        public double RotationDegrees { get; set; }

        /// <summary>
        /// True when string 0 is set to dark characters on a bright background; false writes the
        /// bright-on-dark setting.
        /// </summary>
        public bool IsForegroundDarkOnBright
        {
            get
            {
                return MIL.MstrInquire(MilStrContext, MIL.M_STRING_INDEX(0), FOREGROUND + TYPE_MIL_INT, (IntPtr)MIL.M_NULL) == (MIL_INT)FOREGROUND_DARK_ON_BRIGHT;
            }
            set
            {
                MIL.MstrControl(MilStrContext, MIL.M_STRING_INDEX(0), FOREGROUND, (MIL_INT)(value ? FOREGROUND_DARK_ON_BRIGHT : FOREGROUND_BRIGHT_ON_DARK));
                MIL.MstrPreprocess(MilStrContext, MIL.M_DEFAULT);
            }
        }

        /// <summary>
        /// The getter casts the context's stored speed value straight to the enum.
        /// </summary>
        public NumberRecognitionSpeed RecognitionSpeed
        {
            get
            {
                return (NumberRecognitionSpeed)(int)MIL.MstrInquire(MilStrContext, CONTEXT, RECOGNITION_SPEED + TYPE_MIL_INT, (IntPtr)MIL.M_NULL);
            }
            set
            {
                // Only Medium maps to medium speed; every other value selects high.
                MIL.MstrControl(MilStrContext, CONTEXT, RECOGNITION_SPEED, (MIL_INT)(value == NumberRecognitionSpeed.Medium ? RECOGNITION_SPEED_MEDIUM : RECOGNITION_SPEED_HIGH));
                MIL.MstrPreprocess(MilStrContext, MIL.M_DEFAULT);
            }

        }

        /// <summary>
        /// These setters only change the stored values; the context's font changes only when a
        /// SetStringFontInfo overload runs again.
        /// </summary>
        public string Font
        {
            get
            {
                return m_fontName;
            }
            set
            {
                m_fontName = value;
            }
        }
        public int FontSize
        {
            get
            {
                return m_fontSize;
            }
            set
            {
                m_fontSize = value;
            }
        }
        public string FontCharacters
        { 
            get
            {
                return m_fontChars;
            }
            set
            {
                m_fontChars = value;
            }
        }
        /// <summary>
        /// MinStringFontSize is the floor the constructor applies to fontSize; MaxStringFontSize
        /// caps the size ProcessExpert derives from the image.
        /// </summary>
        public int MinStringFontSize { get; set; }
        public int MaxStringFontSize { get; set; }

        /// <summary>
        /// Fills the four arrays with the character box corners of string 0 from the last read; the
        /// caller's arrays must be large enough for its characters.
        /// </summary>
        public void GetStringResultCharBox(ref double[] topLeftX, ref double[] topLeftY, ref double[] BottomRightX, ref double[] BottomRightY)
        {
            MIL.MstrGetResult(MilStrResult, 0, CHAR_BOX_TL_X, topLeftX);
            MIL.MstrGetResult(MilStrResult, 0, CHAR_BOX_TL_Y, topLeftY);
            MIL.MstrGetResult(MilStrResult, 0, CHAR_BOX_BR_X, BottomRightX);
            MIL.MstrGetResult(MilStrResult, 0, CHAR_BOX_BR_Y, BottomRightY);
        }

        // Enable the level2 decoding
        public bool EnableLevel2Decoding
        {
            get
            {
                return m_enableLevel2Decoding;
            }
            set
            {
                m_enableLevel2Decoding = value;
            }
        }

        public string ConfigFile { get; set; }

        /// <summary>
        /// Frees the images, region lists, result and context with MIL error printing turned off.
        /// Printing is turned on again in finally even when a free throws. Exceptions are logged,
        /// not rethrown. The level-2 objects are freed only if EnableLevel2Decoding is true at the
        /// time of the call.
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

                if (EnableLevel2Decoding)
                {
                    if (MilImageLevel2 != MIL.M_NULL)
                    {
                        MIL.MbufFree(MilImageLevel2);
                        MilImageLevel2 = MIL.M_NULL;
                    }
                    MIL.MgraFree(MilRegionListLevel2);
                }

                MIL.MstrFree(MilStrResult);
                MIL.MstrFree(MilStrContext);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failure during release of ocr object!");
            }
            finally
            {
                MIL.MappControl(MIL.M_DEFAULT, MIL.M_ERROR, MIL.M_PRINT_ENABLE);
            }
        }


        /// <summary>
        /// Overlays the text of the last result onto a caller-supplied RGB image.
        /// </summary>
        public void DrawString(IntPtr imgPtr, Int32 width, Int32 height, System.Drawing.Color color)
        {
            DrawString(width, height, imgPtr, NumberRecognitionOverlayDraw.String, color, MilStrResult, m_MilSystem);
        }

        /// <summary>
        /// Overlays the character boxes of the last result onto a caller-supplied RGB image.
        /// </summary>
        public void DrawStringCharBox(IntPtr imgPtr, Int32 width, Int32 height, System.Drawing.Color color)
        {
            DrawString(width, height, imgPtr, NumberRecognitionOverlayDraw.StringCharBox, color, MilStrResult, m_MilSystem);
        }

        

        /// <summary>
        /// Wraps imgPtr in a temporary three-band 8-bit buffer with default pitch, sets the drawing
        /// color from color, draws the chosen part of strResult, and frees the buffer. Operations
        /// not matched by the switch draw nothing.
        /// </summary>
        public static void DrawString(int width, int height, IntPtr imgPtr, NumberRecognitionOverlayDraw operation, Color color, MIL_ID strResult, MIL_ID milSystem)
        {
            MIL_ID MilImage = MIL.M_NULL;
            MIL.MbufCreateColor(milSystem, 3, width, height, 8, IMAGE_GRAPHICS_PROC_ATTRIBUTE, HOST_ADDRESS, MIL.M_DEFAULT, ref imgPtr, ref MilImage);
            MIL.MgraColor(MIL.M_DEFAULT, (double)MIL.M_RGB888(color));
            switch (operation)
            {
                case NumberRecognitionOverlayDraw.String:
                    MIL.MstrDraw(MIL.M_DEFAULT, strResult, MilImage, DRAW_STRING, MIL.M_ALL, (IntPtr)MIL.M_NULL, MIL.M_DEFAULT);
                    break;
                case NumberRecognitionOverlayDraw.StringBox:
                    MIL.MstrDraw(MIL.M_DEFAULT, strResult, MilImage, DRAW_REGION, MIL.M_ALL, (IntPtr)MIL.M_NULL, MIL.M_DEFAULT);
                    break;
                case NumberRecognitionOverlayDraw.StringContour:
                    MIL.MstrDraw(MIL.M_DEFAULT, strResult, MilImage, DRAW_CHARACTER, MIL.M_ALL, (IntPtr)MIL.M_NULL, MIL.M_DEFAULT);
                    break;
                case NumberRecognitionOverlayDraw.StringCharBox:
                    MIL.MstrDraw(MIL.M_DEFAULT, strResult, MilImage, DRAW_RESULT_CHAR_BOX, MIL.M_ALL, (IntPtr)MIL.M_NULL, MIL.M_DEFAULT);
                    break;
                case NumberRecognitionOverlayDraw.StringCharPosition:
                    MIL.MstrDraw(MIL.M_DEFAULT, strResult, MilImage, DRAW_GLOBAL_CHAR_BOX, MIL.M_ALL, (IntPtr)MIL.M_NULL, MIL.M_DEFAULT);
                    break;
            }
            if (MilImage != MIL.M_NULL)
            {
                MIL.MbufFree(MilImage);
                MilImage = MIL.M_NULL;
            }
        }

        /// <summary>
        /// Builds the box that encloses both the string box and the orthographic box of string 0.
        /// The box is padded by 2 pixels and clamped to the image. The level-2 read region is set
        /// to it, and the image is read again into the same result. Example: left edges 10 and 12
        /// give x1 = 8; right edges 100 and 98 on a 101-wide image give x2 = min(100, 102) = 100,
        /// so the width is 93.
        /// </summary>
        private void ApplyLevel2Decoding()
        {
            if (EnableLevel2Decoding)
            {
                int x1, y1, x2, y2;
                int value1 = 0;
                int value2 = 0;

                MIL.MstrGetResult(MilStrResult, 0, STRING_BOX_TL_X + TYPE_MIL_INT, ref value1);
                MIL.MstrGetResult(MilStrResult, 0, ORTHOGRAPHIC_BOX_TL_X + TYPE_MIL_INT, ref value2);
                x1 = Math.Max(0, Math.Min(value1, value2) - 2);

                MIL.MstrGetResult(MilStrResult, 0, STRING_BOX_TL_Y + TYPE_MIL_INT, ref value1);
                MIL.MstrGetResult(MilStrResult, 0, ORTHOGRAPHIC_BOX_TL_Y + TYPE_MIL_INT, ref value2);
                y1 = Math.Max(0, Math.Min(value1, value2) - 2);

                MIL.MstrGetResult(MilStrResult, 0, STRING_BOX_BR_X + TYPE_MIL_INT, ref value1);
                MIL.MstrGetResult(MilStrResult, 0, ORTHOGRAPHIC_BOX_BR_X + TYPE_MIL_INT, ref value2);
                x2 = Math.Min(m_imgWidth - 1, Math.Max(value1, value2) + 2);

                MIL.MstrGetResult(MilStrResult, 0, STRING_BOX_BR_Y + TYPE_MIL_INT, ref value1);
                MIL.MstrGetResult(MilStrResult, 0, ORTHOGRAPHIC_BOX_BR_Y + TYPE_MIL_INT, ref value2);
                y2 = Math.Min(m_imgHeight - 1, Math.Max(value1, value2) + 2);

                // The list is allocated on first use if the constructor did not allocate it.
                if (MilRegionListLevel2 == MIL.M_NULL)
                {
                    MilRegionListLevel2 = MIL.MgraAllocList(m_MilSystem, MIL.M_DEFAULT, (IntPtr)MIL.M_NULL);
                }
                MIL.MgraClear(MIL.M_DEFAULT, MilRegionListLevel2);
                // Width and height add one because x2 and y2 are inclusive pixel coordinates.
                MIL.MgraRectAngle(MIL.M_DEFAULT, MilRegionListLevel2, (MIL_INT)x1, (MIL_INT)y1, (MIL_INT)(x2 - x1 + 1), (MIL_INT)(y2 - y1 + 1), .0, RECT_ANGLE_MODE);
                MIL.MbufSetRegion(MilImageLevel2, MilRegionListLevel2, MIL.M_DEFAULT, REGION_FILL_ENCLOSING, MIL.M_DEFAULT);

                MIL.MstrRead(MilStrContext, MilImageLevel2, MilStrResult);
            }
        }

        /// <summary>
        /// Reads MilImage, optionally refines with a level-2 read, and sets result to the text or
        /// to a defect code. The checks run in a fixed order: a complete read with at least one
        /// string gives data, a timeout gives Timeout, no strings gives NotFound, and anything else
        /// gives Unknown.
        /// </summary>
        public void Process(ref INumberRecognitionResult result)
        {
            result.DefectCode = NumberRecognitionErrorId.NoError;
            MIL.MstrRead(MilStrContext, MilImage, MilStrResult);

            StringResult.Append("");
            m_score = 0.0;

            // Starts as timeout so status is only complete when the result reports it.
            double lastReaderStatus = READER_STATUS_TIMEOUT;
            MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, READER_STATUS, ref lastReaderStatus);

            MIL_INT stringNumber = 0;
            MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, NUMBER + TYPE_MIL_INT, ref stringNumber);

            // Level 2 runs only after a complete first read that found a string, because it needs
            // that string's boxes. Status and count are then read again from the second read.
            if (EnableLevel2Decoding && (lastReaderStatus == READER_STATUS_COMPLETE) && (stringNumber >= 1))
            {
                ApplyLevel2Decoding();
                MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, READER_STATUS, ref lastReaderStatus);
                stringNumber = 0;
                MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, NUMBER + TYPE_MIL_INT, ref stringNumber);
            }

            if ((lastReaderStatus == READER_STATUS_COMPLETE) && (stringNumber >= 1))
            {
                // Only string 0 is taken, and line breaks in its text are replaced by spaces for
                // result.Data.
                MIL.MstrGetResult(MilStrResult, 0, STRING_TEXT, StringResult);
                MIL.MstrGetResult(MilStrResult, 0, SCORE, ref m_score);
                MIL.MstrGetResult(MilStrResult, 0, STR_SCALE, ref m_stringScale);
                MIL.MstrGetResult(MilStrResult, 0, STR_ASPECT_RATIO, ref m_stringAspectRatio);

                result.Data = StringUtil.ReplaceBreaks(" ", StringResult.ToString());

            }
            else if (lastReaderStatus == READER_STATUS_TIMEOUT)
            {
                result.DefectCode = NumberRecognitionErrorId.Timeout;
            }
            else if (stringNumber < 1)
            {
                result.DefectCode = NumberRecognitionErrorId.NotFound;
            }
            else
            {
                result.DefectCode = NumberRecognitionErrorId.Unknown;
            }
        }

        /// <summary>
        /// Rebuilds the font at defaultFontSz with the current aspect-ratio bounds and reads the
        /// image. When the score is above minAcceptScore, the context is narrowed to the measured
        /// scale. A -1 size bound becomes the number of characters just read. Example: reading
        /// "12345" with both bounds -1 sets the size range to 5 through 5.
        /// </summary>
        public void ProcessAndInitilize(ref INumberRecognitionResult result,
         int defaultFontSz = 20, double minAcceptScore = 50.0)
        {

            result.DefectCode = NumberRecognitionErrorId.NoError;


            // Same center and clamped factors as the constructor; e.g. bounds 0.8 and 1.2 give
            // ratio 1.0 with factors 0.8 and 1.2.
            double stringAspectRatio = (StringAspectRatioMaxFactor + StringAspectRatioMinFactor) / 2;
            double stringAspectRatioMinFactor = Math.Max(0.5, StringAspectRatioMinFactor / stringAspectRatio);
            double stringAspectRatioMaxFactor = Math.Min(2, StringAspectRatioMaxFactor / stringAspectRatio);

            SetStringFontInfo(m_fontName, defaultFontSz, m_fontChars,
              stringAspectRatio, stringAspectRatioMinFactor, stringAspectRatioMaxFactor,
              1.0, 0.5, 2.0, StringSizeMin == -1 ? STRING_MIN_SIZE : StringSizeMin, StringSizeMax == -1 ? STRING_MAX_SIZE : StringSizeMax, minAcceptScore);



            MIL.MstrRead(MilStrContext, MilImage, MilStrResult);

            StringResult.Append("");
            m_score = 0.0;



            double lastReaderStatus = READER_STATUS_TIMEOUT;
            MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, READER_STATUS, ref lastReaderStatus);
                      

            MIL_INT stringNumber = 0;
            MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, NUMBER + TYPE_MIL_INT, ref stringNumber);

            if ((lastReaderStatus == READER_STATUS_COMPLETE) && (stringNumber >= 1))
            {
                MIL.MstrGetResult(MilStrResult, 0, STRING_TEXT, StringResult);
                MIL.MstrGetResult(MilStrResult, 0, SCORE, ref m_score);
                MIL.MstrGetResult(MilStrResult, 0, STR_SCALE, ref m_stringScale);
                MIL.MstrGetResult(MilStrResult, 0, STR_ASPECT_RATIO, ref m_stringAspectRatio);
                MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, STRING_LENGTH + TYPE_MIL_INT, ref m_stringCharNumber);

                // The narrowing keeps the font and only rewrites the string constraints, so later
                // reads accept only strings near this scale and length.
                if(m_score > minAcceptScore)
                {
                    SetStringFontInfo(stringAspectRatio, stringAspectRatioMinFactor, stringAspectRatioMaxFactor,
                        m_stringScale,   0.5, 2.0, StringSizeMin == -1 ? StringCharNumber : StringSizeMin, StringSizeMax == -1 ? StringCharNumber : StringSizeMax, minAcceptScore);
                }

                result.Data = StringUtil.ReplaceBreaks(" ", StringResult.ToString());

            }
            else if (lastReaderStatus == READER_STATUS_TIMEOUT)
            {
                result.DefectCode = NumberRecognitionErrorId.Timeout;
            }
            else if (stringNumber < 1)
            {
                result.DefectCode = NumberRecognitionErrorId.NotFound;
            }
            else
            {
                result.DefectCode = NumberRecognitionErrorId.Unknown;
            }
        }



        /// <summary>
        /// Searches for the font size whose read scores highest and sets the context to it. It
        /// returns at once, with NoError, when a configuration file is in use. Defect codes reflect
        /// the last read tried until a size is found, which resets the code to NoError.
        /// </summary>
        public void FindSetBestFontSize(ref INumberRecognitionResult result,
         int defaultFontSz = 20, double minAcceptScore = 50.0)
        {

            result.DefectCode = NumberRecognitionErrorId.NoError;

            if ((ConfigFile != null) && (ConfigFile != ""))
            {
                return;
            }

            double stringAspectRatio = (StringAspectRatioMaxFactor + StringAspectRatioMinFactor) / 2;
            double stringAspectRatioMinFactor = Math.Max(0.5, StringAspectRatioMinFactor / stringAspectRatio);
            double stringAspectRatioMaxFactor = Math.Min(2, StringAspectRatioMaxFactor / stringAspectRatio);


            // Marks each center size already tried, so the search stops instead of revisiting a
            // size; its 200 entries bound the largest center.
            bool[] isSizeChecked = new bool[STRING_MAX_SIZE * 2];
            int tempStringCharNumber = 0;
            double tempStringScale = 1000.0;
            double tempStringMaxScore = 0;
            double tempStringAspectRatio = 0;
            int optimalFontSize = -1;
            bool foundBestFontSz = false;
            int tempFontSz = defaultFontSz;

            // firstly find the best string font size
            while (!foundBestFontSz && tempFontSz < isSizeChecked.Length && !isSizeChecked[tempFontSz])
            {

                isSizeChecked[tempFontSz] = true;


                // Tries the center size and its two neighbours, each with a freshly built font and
                // a full read.
                for (int sz = tempFontSz - 1; sz <= tempFontSz + 1; sz++)
                {

                    SetStringFontInfo(m_fontName, sz, m_fontChars,
                      stringAspectRatio, stringAspectRatioMinFactor, stringAspectRatioMaxFactor,
                      1.0, 0.5, 2.0, StringSizeMin == -1 ? STRING_MIN_SIZE : StringSizeMin, StringSizeMax == -1 ? STRING_MAX_SIZE : StringSizeMax, minAcceptScore);

                    MIL.MstrRead(MilStrContext, MilImage, MilStrResult);

                    StringResult.Append("");
                    m_score = 0.0;


                    double lastReaderStatus = READER_STATUS_TIMEOUT;
                    MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, READER_STATUS, ref lastReaderStatus);


                    MIL_INT stringNumber = 0;
                    MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, NUMBER + TYPE_MIL_INT, ref stringNumber);

                    if ((lastReaderStatus == READER_STATUS_COMPLETE) && (stringNumber >= 1))
                    {
                        MIL.MstrGetResult(MilStrResult, 0, STRING_TEXT, StringResult);
                        MIL.MstrGetResult(MilStrResult, 0, SCORE, ref m_score);
                        MIL.MstrGetResult(MilStrResult, 0, STR_SCALE, ref m_stringScale);
                        MIL.MstrGetResult(MilStrResult, 0, STR_ASPECT_RATIO, ref m_stringAspectRatio);
                        MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, STRING_LENGTH + TYPE_MIL_INT, ref m_stringCharNumber);

                        // A size becomes the candidate only if it beats both minAcceptScore and
                        // every earlier score, so the best result from any pass is kept.
                        if(m_score > minAcceptScore && m_score > tempStringMaxScore)
                        { 
                            tempStringMaxScore = m_score;
                            optimalFontSize = sz;
                            tempStringScale = m_stringScale;
                            tempStringAspectRatio = m_stringAspectRatio;
                            tempStringCharNumber = m_stringCharNumber;
                        }
                        result.Data = StringUtil.ReplaceBreaks(" ", StringResult.ToString());
                    }
                    else if (lastReaderStatus == READER_STATUS_TIMEOUT)
                    {
                        result.DefectCode = NumberRecognitionErrorId.Timeout;
                    }
                    else if (stringNumber < 1)
                    {
                        result.DefectCode = NumberRecognitionErrorId.NotFound;
                    }
                    else
                    {
                        result.DefectCode = NumberRecognitionErrorId.Unknown;
                    }
                }

                if (optimalFontSize != -1)
                {
                    foundBestFontSz = tempFontSz == optimalFontSize;
                    // The next center is the best size scaled by the measured scale over aspect
                    // ratio and rounded. Example: best 21, scale 1.1, ratio 1.0 gives (int)(23.6)
                    // = 23, so sizes 22 to 24 are tried next. The best from 20 was 21, not 20, so
                    // the search continues.
                    tempFontSz = (int)(optimalFontSize * tempStringScale / tempStringAspectRatio + 0.5);
                }
            }


            // The stored measurements are restored from the best size, since the loop leaves them
            // from the last read. The font is then built at that size and scale, and a -1 size
            // bound becomes the best string's character count.
            if (optimalFontSize != -1)
            {
                result.DefectCode = NumberRecognitionErrorId.NoError;

                m_score = tempStringMaxScore;
                m_stringScale = tempStringScale;
                m_stringAspectRatio = tempStringAspectRatio;
                m_stringCharNumber = tempStringCharNumber;

                SetStringFontInfo(m_fontName, optimalFontSize, m_fontChars,
                  stringAspectRatio, stringAspectRatioMinFactor, stringAspectRatioMaxFactor,
                  tempStringScale, 0.5, 2.0, StringSizeMin == -1 ? StringCharNumber : StringSizeMin, StringSizeMax == -1 ? StringCharNumber : StringSizeMax,
                  minAcceptScore);

            }
        }

        /// <summary>
        /// Sets the font's normalization size to its tallest character height, with a floor of 8,
        /// rounded to the nearest integer. Example: heights 6.2 and 11.4 give 11.
        /// </summary>
        private void NormalizeFont(int fontIdx)
        {
            MIL_INT numberOfCharacters = MIL.MstrInquire(MilStrContext, MIL.M_FONT_INDEX(fontIdx), FONT_CHARACTER_NUMBER, (IntPtr)MIL.M_NULL);
            double[] characterSize = new double[(long)numberOfCharacters];
            double normalizationSize = 8;
            MIL.MstrInquire(MilStrContext, MIL.M_FONT_INDEX(fontIdx), FONT_CHARACTER_HEIGHTS, characterSize);
            for (int i = 0; i < numberOfCharacters; i++)
            {
                normalizationSize = characterSize[i] > normalizationSize ? characterSize[i] : normalizationSize;
            }
            MIL.MstrEditFont(MilStrContext, MIL.M_FONT_INDEX(fontIdx), FONT_CONTROL, FONT_NORMALIZATION,
                                 (int)(normalizationSize + 0.5));
        }


        /// <summary>
        /// Runs MIL expert mode on MilImage with targetString as the expected text. It first builds
        /// a font whose size comes from the image: 72/96 of the height for 0 or 180 degrees, else
        /// of the width, capped at MaxStringFontSize. Example: height 100 gives 7200/96 = 75. When
        /// a string is found, the font is rebuilt at that size times the measured scale and aspect
        /// ratio, rounded. With scale 0.8 and ratio 1.0 it becomes (int)(60.5) = 60.
        /// </summary>
        public void ProcessExpert(string targetString, ref INumberRecognitionResult result)
        {
            result.DefectCode = NumberRecognitionErrorId.NoError;

            // You must specify the characteristics of the string to read before
            // preprocessing it and performing the actual string reading.
            // ======================================================

            int defaultFontSz = Math.Min(MaxStringFontSize, (RotationDegrees == 0 || RotationDegrees == 180 ? m_imgHeight : m_imgWidth) * 72 / 96);

            SetStringFontInfo(m_fontName, defaultFontSz, m_fontChars,
                              1.0, 0.5, 2.0, // aspect ratio, aspect ratio min factor, aspect ratio max factor
                              1.0, 0.5, 2.0, // scale, scale min factor, scale max factor
                              1, STRING_MAX_SIZE, 50.0); // string size min, string size max, acceptance score


            // The expert call reads into the same MilStrResult as the other reads, so its string
            // count and measurements are read back from that result below.
            MIL.MstrExpert(MilStrContext, ref MilImage, targetString.ToCharArray(), EXPERT_TARGET_STRING, MilStrResult, MIL.M_DEFAULT);

            StringResult.Append("");
            m_score = 0.0;

            MIL_INT stringNumber = 0;
            MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, NUMBER + TYPE_MIL_INT, ref stringNumber);
            if (stringNumber >= 1)
            {
                MIL.MstrGetResult(MilStrResult, 0, STRING_TEXT, StringResult);
                MIL.MstrGetResult(MilStrResult, 0, SCORE, ref m_score);
                double tempStringScale = 0;
                MIL.MstrGetResult(MilStrResult, 0, STR_SCALE, ref tempStringScale);

                double tempStringAspectRation = 0;
                MIL.MstrGetResult(MilStrResult, 0, STR_ASPECT_RATIO, ref tempStringAspectRation);

                m_fontSize = (int)(defaultFontSz * tempStringScale * tempStringAspectRation + 0.5);

                // m_fontSize keeps the derived size, so the FontSize property reports the value
                // the context now holds.
                SetStringFontInfo(m_fontName, m_fontSize, m_fontChars,
                   1.0, 0.5, 2.0, // aspect ratio, aspect ratio min factor, aspect ratio max factor
                   1.0, 0.5, 2.0, // scale, scale min factor, scale max factor
                   1, STRING_MAX_SIZE, 50.0); // string size min, string size max, acceptance score


                result.Data = StringUtil.ReplaceBreaks(" ", StringResult.ToString());
            }
            else if (stringNumber < 1)
            {
                result.DefectCode = NumberRecognitionErrorId.NotFound;
            }
            else
            {
                result.DefectCode = NumberRecognitionErrorId.Unknown;
            }
        }


        /// <summary>
        /// Writes the expert-mode error and warning messages from the last result to Trace. Each
        /// index array is sized from the count read just before it, and each message is looked up
        /// in the context by its index.
        /// </summary>
        private void PrintExpertErrorsWarnings()
        {
            // If expert mode finds any error or warning, we can modify the string
            // reader context or string results based on the found problem and 
            // reprocess the target image using Mstrread(). We can do this iteratively until we get an error- and warning-free run.

            MIL_INT NbError = 0;   // Number of errors found.
            MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, EXPERT_NUMBER_OF_ERRORS + TYPE_MIL_INT, ref NbError);
            MIL_INT[] ExpertErrorIndices = new MIL_INT[(long)NbError];
            MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, EXPERT_ERROR_INDEX_ARRAY + TYPE_MIL_INT, ExpertErrorIndices);

            for (int i = 0; i < NbError; i++)
            {
                StringBuilder Message = new StringBuilder(128);
                MIL.MstrInquire(MilStrContext, ExpertErrorIndices[i], EXPERT_MESSAGE, Message);
                Trace.Write(string.Format("Error: {0}\n", Message));
            }

            MIL_INT NbWarning = 0; // Number of warnings found.
            MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, EXPERT_NUMBER_OF_WARNINGS + TYPE_MIL_INT, ref NbWarning);
            MIL_INT[] ExpertWarningIndices = new MIL_INT[(long)NbWarning];
            MIL.MstrGetResult(MilStrResult, MIL.M_GENERAL, EXPERT_WARNING_INDEX_ARRAY + TYPE_MIL_INT, ExpertWarningIndices);

            // Get the messages associated with the found warnings.
            for (int i = 0; i < NbWarning; i++)
            {
                StringBuilder Message = new StringBuilder(128);
                MIL.MstrInquire(MilStrContext, ExpertWarningIndices[i], EXPERT_MESSAGE, Message);
                Trace.Write(string.Format("Warning: {0}\n", Message));
            }
        }

        /// <summary>
        /// Logger for failures caught in Release.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
