// Stand-in for Apitron PDF Kit (not served): a page with its boxes, resource names and label.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Apitron.PDF.Kit.FixedLayout.ContentElements;

namespace Apitron.PDF.Kit.FixedLayout
{
    public class Page
    {
        private readonly FixedDocument document;
        private readonly int index;

        internal Page(FixedDocument document, int index, Dictionary<string, object> attributes)
        {
            this.document = document;
            this.index = index;
            var file = document.File;
            var mediaBox = FixedLayout.Boundary.FromArray(file, attributes.TryGetValue("MediaBox", out var m) ? m : null)
                ?? new Boundary(0, 0, 612, 792);
            var cropBox = FixedLayout.Boundary.FromArray(file, attributes.TryGetValue("CropBox", out var c) ? c : null);
            Boundary = new PageBoundary(mediaBox, cropBox);
            Rotate = attributes.TryGetValue("Rotate", out var r) && file.Resolve(r) is double rotate ? ((int)rotate % 360 + 360) % 360 : 0;
            Resources = new ResourceContainer(document.ResourceManager.Register(
                file.Resolve(attributes.TryGetValue("Resources", out var res) ? res : null) as Dictionary<string, object>, "p" + index));
        }

        public PageBoundary Boundary { get; }

        public ResourceContainer Resources { get; }

        /// <summary>
        /// Stand-in: the page's content is not parsed, so no elements are listed.
        /// </summary>
        public IContentElementsEnumerator Elements { get; } = new ContentElementsEnumerator();

        internal int Rotate { get; }

        /// <summary>
        /// The page label from the catalog's /PageLabels (ISO 32000-1, 12.4.2), or the page number
        /// counted from 1 when the document has none.
        /// </summary>
        public string GetLabel(FixedDocument doc)
        {
            var file = doc.File;
            var ranges = new SortedDictionary<int, Dictionary<string, object>>();
            CollectLabelRanges(file, file.GetDictionary(doc.Catalog, "PageLabels"), ranges, 0);
            var start = ranges.Keys.LastOrDefault(k => k <= index);
            if (!ranges.TryGetValue(start, out var label))
                return (index + 1).ToString();
            var prefix = (file.Get(label, "P") as PdfString)?.Text ?? string.Empty;
            var number = index - start + (file.Get(label, "St") is double st ? (int)st : 1);
            switch ((file.Get(label, "S") as PdfName)?.Value)
            {
                case "D": return prefix + number;
                case "R": return prefix + Roman(number);
                case "r": return prefix + Roman(number).ToLowerInvariant();
                case "A": return prefix + Letters(number);
                case "a": return prefix + Letters(number).ToLowerInvariant();
                default: return prefix;
            }
        }

        private static void CollectLabelRanges(PdfFile file, Dictionary<string, object> node, SortedDictionary<int, Dictionary<string, object>> ranges, int depth)
        {
            if (node == null || depth > 32)
                return;
            if (file.Get(node, "Nums") is List<object> nums)
                for (var i = 0; i + 1 < nums.Count; i += 2)
                    if (file.Resolve(nums[i]) is double key && file.Resolve(nums[i + 1]) is Dictionary<string, object> value)
                        ranges[(int)key] = value;
            if (file.Get(node, "Kids") is List<object> kids)
                foreach (var kid in kids)
                    CollectLabelRanges(file, file.Resolve(kid) as Dictionary<string, object>, ranges, depth + 1);
        }

        private static string Roman(int number)
        {
            var sb = new StringBuilder();
            var values = new[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            var symbols = new[] { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            for (var i = 0; i < values.Length; i++)
                for (; number >= values[i]; number -= values[i])
                    sb.Append(symbols[i]);
            return sb.ToString();
        }

        private static string Letters(int number)
        {
            // A..Z, then AA..ZZ, then AAA.. (ISO 32000-1, table 159).
            return number < 1 ? string.Empty : new string((char)('A' + (number - 1) % 26), (number - 1) / 26 + 1);
        }
    }

    public class PageBoundary
    {
        internal PageBoundary(Boundary mediaBox, Boundary cropBox)
        {
            MediaBox = mediaBox;
            CropBox = cropBox ?? mediaBox;
            HasCropBox = cropBox != null;
        }

        public Boundary MediaBox { get; }

        /// <summary>The crop box, or the media box when the page sets none.</summary>
        public Boundary CropBox { get; }

        public bool HasCropBox { get; }
    }

    /// <summary>
    /// A rectangle in PDF user space units (1/72 inch).
    /// </summary>
    public class Boundary
    {
        public Boundary(double left, double bottom, double right, double top)
        {
            Left = Math.Min(left, right);
            Right = Math.Max(left, right);
            Bottom = Math.Min(bottom, top);
            Top = Math.Max(bottom, top);
        }

        public double Left { get; }

        public double Bottom { get; }

        public double Right { get; }

        public double Top { get; }

        public double Width => Right - Left;

        public double Height => Top - Bottom;

        internal static Boundary FromArray(PdfFile file, object value)
        {
            if (file.Resolve(value) is List<object> array && array.Count == 4)
            {
                var v = array.Select(x => file.Resolve(x)).OfType<double>().ToArray();
                if (v.Length == 4)
                    return new Boundary(v[0], v[1], v[2], v[3]);
            }
            return null;
        }
    }

    /// <summary>
    /// The IDs of a page's or form's colour space and XObject resources, for
    /// <see cref="Resources.ResourceManager.GetResource"/>.
    /// </summary>
    public class ResourceContainer
    {
        internal ResourceContainer(IEnumerable<string> ids)
        {
            IDs = ids.ToArray();
        }

        public IEnumerable<string> IDs { get; }
    }
}
