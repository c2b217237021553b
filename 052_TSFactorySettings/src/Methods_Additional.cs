/*
 * Static string and number helpers for a tube-scan setup, ending in a resolution calculation.
 * CalculateResolutionForTubeScan reads a system type string of space-separated tokens through the
 * three GetTubeScan parsers: the first token gives the type, the second the width digits, the
 * third the extension. From these and a pixel width it derives a raw resolution and snaps it to
 * the first larger entry of TS_Strings.CamResolution. The other helpers work alone on strings,
 * lists and a ComboBox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TS_Factory_Settings
{
    public static class Methods_Additional
    {
        public static string ReplaceInName(string input)
        {
            // Spaces are replaced before slashes, so only original spaces become underscores, and
            // the trim runs last: "/A B-C" becomes "A_B_C".
            input = input.Replace(" ", "_");
            input = input.Replace("/", " ");
            input = input.Replace("-", "_");
            input = input.Trim();
            return input;
        }
        public static string ComboBoxItemsToString(ComboBox CB)
        {
            string output = "";
            // Every item, the last one included, is trimmed and followed by Environment.NewLine;
            // an empty box gives an empty string.
            for (int i = 0; i < CB.Items.Count; i++)
            {
                if (i == CB.Items.Count && i < 1)
                    output += CB.Items[i].ToString().Trim();
                else
                    output += CB.Items[i].ToString().Trim() + Environment.NewLine;
            }
            return output;
        }
        public static List<string> SplitTextToList(char D, string Text)
        {
            List<string> sList = new List<string>();
            // Empty pieces are kept: "a; ;b" split on ';' gives "a", "" and "b".
            string[] vals = Text.Split(new char[] { D });
            for (int i = 0; i < vals.Length; i++)
            {
                sList.Add(vals[i].Trim());
            }
            return sList;
        }
        public static double ParseDouble(string number)
        {
            // Both '.' and ',' become the current culture's decimal separator, so "2.5" and "2,5"
            // both give 2.5; "1,234.5" ends up with two separators and double.Parse throws a
            // FormatException.
            return double.Parse(number.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                .Replace(",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
        }

        public static string ExtractNumbersFromString(string original)
        {
            // Char.IsDigit keeps any Unicode decimal digit: "W1200mm" gives "1200".
            return new string(original.Where(c => Char.IsDigit(c)).ToArray());
        }
        public static bool IsDigitsOnly(string str)
        {
            // Only ASCII '0' to '9' pass; an empty string returns true.
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }
        public static List<string> LoadCSVAttachment(string PDF_File, string CSV_File)
        {
            List<string> sList = new List<string>();
            if (File.Exists(PDF_File))
            {
                if (File.Exists(CSV_File))
                {
                }
            }
            return sList;
        }

        public static string GetTubeScanWidthFromString(string input)
        {
            string output = "";
            if (input != "")
            {
                // Split is on single spaces, so a doubled space creates an empty token and shifts
                // the positions; "DSX 1200 HR2" gives "1200", and a single token gives "".
                string[] vals = input.Split(new char[] { ' ' });
                string resString = "";
                if (vals.Length > 1)
                {
                    resString = ExtractNumbersFromString(vals[1]);
                }
                output = resString;
            }
            return output;
        }
        public static string GetTubeScanTubeScanExtensionFromString(string input)
        {
            string output = "";
            if (input != "")
            {
                string[] vals = input.Split(new char[] { ' ' });
                string resString = "";
                if (vals.Length > 2)
                {
                    resString = vals[2].Trim();
                }
                output = resString;
            }
            return output;
        }
        public static string GetTubeScanTypeFromString(string input)
        {
            string output = "";
            if (input != "")
            {
                string[] vals = input.Split(new char[] { ' ' });
                string type = "";
                // Split always returns at least one element, so vals[0] exists. "DSXL" is tested
                // first because it also contains "DSX" and "DS".
                if (vals[0].Contains("DSXL"))
                    type = "DSXL";
                else if (vals[0].Contains("DSX"))
                    type = "DSX";
                else if (vals[0].Contains("DS"))
                    type = "DS";
                else if (vals[0].Contains("EV"))
                    type = "EV";
                else
                    type = "";
                output = type;
            }
            return output;
        }

        public static double CalculateResolutionForTubeScan(int pixelWidth, string systemType)
        {
            double r = 0.1111;
            // A pixel width of zero or less shows a message and returns the default 0.1111; an
            // exception in the try also returns 0.1111, but without a message.
            if (pixelWidth > 0)
            {
                try
                {
                    double PixelScalingFactor = 1;
                    string SystemTypeHW = Methods_Additional.GetTubeScanTubeScanExtensionFromString(systemType);
                    string SystemTypeSW = Methods_Additional.GetTubeScanTypeFromString(systemType);
                    // The extension is tested first, so "DSXL 1200 HR2" gets factor 2, not 3.
                    if (SystemTypeHW.Contains("HR2") || SystemTypeHW.Contains("HR3") || SystemTypeHW.Contains("4000"))
                        PixelScalingFactor = 2;
                    else if (SystemTypeSW.Contains("DSXL") || SystemTypeHW.Contains("6000"))
                        PixelScalingFactor = 3;
                    double out_res = 0;
                    double SensorWidth = 0;
                    double.TryParse(pixelWidth.ToString(),
                         System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out SensorWidth);
                    double SystemWidth = 0;
                    double.TryParse(GetTubeScanWidthFromString(systemType),
                         System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out SystemWidth);

                    // Example: "DSX 1200 HR2" with pixelWidth 4096 gives 1200 / (4096 * 2) ≈
                    // 0.1465. A width token without digits leaves SystemWidth at 0.
                    double ResolutionCalc = (SystemWidth / (SensorWidth * PixelScalingFactor));
                    // The first entry in list order that is strictly greater than the calculated
                    // value wins; if none is greater, out_res stays 0 and 0 is returned.
                    foreach (var item in TS_Strings.CamResolution)
                    {
                        double comp = 0;
                        double.TryParse(item,
                          System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out comp);
                        if (comp > ResolutionCalc)
                        {
                            double.TryParse(item,
                          System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out out_res);
                            break;
                        }
                    }
                    return out_res;
                }
                catch
                {
                }
            }
            else
                Methods_WinHandle.msgBoxExclamation(string.Format("Pixel width could not be read out. Maybe the camera is not connected correctly. Default resolution of {0} is set. Please select the resolution yourself", r));
            return r;
        }
    }
}
