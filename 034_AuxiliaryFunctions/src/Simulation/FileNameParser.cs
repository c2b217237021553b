/*
 * Reads image metadata from the text between the first '(' and the next ')' of a file name, and
 * writes the same fields back as ';'-separated text. Both Read overloads do the same steps: cut
 * out the bracketed text, let ResolveRawInfo fill a MetaData field by field, and turn any
 * exception into false. BuildMetaDataString writes the fields in the order ResolveRawInfo reads
 * them, but without the brackets.
 */
using System;
using System.Globalization;
using System.Text;

namespace AuxiliaryFunctions.Simulation
{
    public static class FileNameParser
    {
        private static CultureInfo DoubleCulture
        {
            get { return CultureInfo.InvariantCulture; }
        }

        public static bool Read(string fileName, out MetaData metaData, long fileSize = 0)
        {
            metaData = null;

            if (fileName.Contains("("))
            {
                try
                {
                    int startIndex = fileName.IndexOf("(") + "(".Length;
                    // Without a ')' after the '(', IndexOf gives -1, Substring throws, and the
                    // method returns false.
                    int endIndex = fileName.IndexOf(')', startIndex);

                    // ResolveRawInfo assigns metaData before parsing, so it can be a partly filled
                    // object when false is returned; use it only when the result is true.
                    if (ResolveRawInfo(fileName.Substring(startIndex, endIndex - startIndex), fileSize, out metaData))
                    {
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        public static bool Read(string fileName, out MetaData metaData)
        {
            // Passes fileSize 0, so a name holding only the width returns false.
            return ReadCore(fileName, 0, out metaData);
        }

        private static bool ReadCore(string fileName, long fileSize, out MetaData metaData)
        {
            metaData = null;
            if (fileName.Contains("("))
            {
                try
                {
                    int startIndex = fileName.IndexOf("(") + "(".Length;
                    int endIndex = fileName.IndexOf(')', startIndex);

                    if (ResolveRawInfo(fileName.Substring(startIndex, endIndex - startIndex), fileSize, out metaData))
                    {
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        public static string BuildMetaDataString(MetaData metaData)
        {
            CultureInfo dblCultureInfo = DoubleCulture;
            const string separator = ";";

            var sb = new StringBuilder();
            sb.Append(metaData.Width);
            sb.Append(separator);
            sb.Append(metaData.TotalHeight);
            sb.Append(separator);
            sb.Append(metaData.Height);
            sb.Append(separator);
            sb.Append(metaData.Count);
            sb.Append(separator);
            sb.Append(metaData.NumberOfUsedPixel);
            sb.Append(separator);
            // Doubles use invariant culture with fixed decimals: three for repeat length and
            // height compensation, six for camera resolution.
            sb.Append(metaData.RepeatLength.ToString("0.000", dblCultureInfo));
            sb.Append(separator);
            sb.Append(metaData.CameraResolution.ToString("0.000000", dblCultureInfo));
            sb.Append(separator);
            sb.Append(metaData.HeightCompensation.ToString("0.000", dblCultureInfo));
            return sb.ToString();
        }

        private static bool ResolveRawInfo(string rawInfo, long fileSize, out MetaData metaData)
        {
            metaData = new MetaData();
            const int startIndex = 1;
            int index = startIndex;
            string[] rawParts = rawInfo.Split(';');
            if (rawParts.Length == 0) // Always needs to be one part since the total size can be calculated from the file size.
            {
                return false;
            }

            // Width is required. Later parts are read only when present, in this order: total
            // height, height, count, used pixels, repeat length, camera resolution, height
            // compensation. Missing parts stay 0.
            metaData.Width = int.Parse(rawParts[0]);
            if (rawParts.Length == index)
            {
                if (fileSize == 0)
                {
                    return false;
                }

                // With the width alone, total height comes from fileSize: width 1000 and fileSize
                // 4,000,000 give 4,000,000 / 1000 / 4 = 1000, with integer division truncating. A
                // width of 0 throws here and makes Read return false.
                metaData.TotalHeight = (int)(fileSize / metaData.Width / 4);
            }

            if (rawParts.Length > index)
            {
                metaData.TotalHeight = int.Parse(rawParts[index++]);
            }

            if (rawParts.Length > index)
            {
                metaData.Height = int.Parse(rawParts[index++]);
            }

            if (rawParts.Length > index)
            {
                metaData.Count = int.Parse(rawParts[index++]);
            }

            if (rawParts.Length > index)
            {
                metaData.NumberOfUsedPixel = int.Parse(rawParts[index++]);
            }

            if (rawParts.Length > index)
            {
                metaData.RepeatLength = ParseDouble(rawParts[index++]);
            }

            if (rawParts.Length > index)
            {
                metaData.CameraResolution = ParseDouble(rawParts[index++]);
            }

            if (rawParts.Length > index)
            {
                metaData.HeightCompensation = ParseDouble(rawParts[index++]);
            }

            return true;
        }

        private static double ParseDouble(string s)
        {
            double result;
            // Invariant culture is tried first, so "0.5" parses directly. "0,5" fails
            // NumberStyles.Float there and is parsed with German culture as 0.5. Text that fails
            // both throws FormatException.
            if (double.TryParse(s, NumberStyles.Float, DoubleCulture, out result))
            {
                return result;
            }

            return double.Parse(s, CultureInfo.GetCultureInfo("de"));
        }
    }
}
