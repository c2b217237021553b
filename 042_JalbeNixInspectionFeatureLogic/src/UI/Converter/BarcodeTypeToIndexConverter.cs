using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace JalbeNix.InspectionFeatureLogic.UI.Converter
{
    /// <summary>
    /// Converts a barcode type name to its index in <see cref="BarcodeTypes"/> and back, for
    /// selection lists filled from that list.
    /// </summary>
    public class BarcodeTypeToIndexConverter : IValueConverter
    {
        /// <summary>
        /// The type names the barcode reader reports and takes.
        /// </summary>
        public static List<string> BarcodeTypes { get; } = new List<string>
        {
            "4-State", "Codabar", "Code 39", "Code 93", "Code 128", "EAN 8", "EAN 13", "EAN 14", "GS1-128", "GS1_DataBar",
            "Industerial25", "Interleaved25", "Pharmacode", "Planet", "UPC-A", "UPC-E", "Aztec", "Datamatrix", "Maxicode",
            "QRCode", "Micro QRCode", "PDF417", "Micro PDF417", "Truncated PDF417"
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BarcodeTypes.IndexOf(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int index && index >= 0 && index < BarcodeTypes.Count ? BarcodeTypes[index] : null;
        }
    }
}
