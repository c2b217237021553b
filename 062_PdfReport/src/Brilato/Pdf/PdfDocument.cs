// Brilato.Pdf: the small PDF writer the roll report is built with (document, header/footer, file output).
// Written for this tree from the calls in JalbeNix.PdfReport; it writes plain PDF 1.4 with the standard
// Helvetica fonts, JPEG images and uncompressed page content.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Brilato.Pdf
{
    public enum PdfDocumentFormat
    {
        A4
    }

    /// <summary>
    /// Pages, header and footer of one PDF file. Coordinates are points from the top left corner.
    /// </summary>
    public class PdfDocument
    {
        /// <summary>
        /// Converts centimetres to points: 72 points per inch divided by 2.54 cm per inch gives
        /// about 28.35 points per cm, so a 1.5 cm header becomes 42.52 points.
        /// </summary>
        internal const double PointsPerCm = 72d / 2.54d;
        /// <summary>
        /// The page edge, the header and the footer are kept one centimetre from each side of the
        /// page, and Gap leaves half a centimetre between the header or footer band and the inner
        /// area.
        /// </summary>
        internal const double Margin = PointsPerCm;
        internal const double Gap = PointsPerCm / 2d;

        /// <summary>
        /// Captures the quoted format string lazily, so two macros in one text are replaced one at
        /// a time instead of being merged into a single match.
        /// </summary>
        private static readonly Regex PageMacro = new Regex("\\$PAGEMOFN\\(\"(.*?)\"\\)\\$");

        /// <summary>
        /// Every image from NewImage or NewUserImage is kept here in the order it was added. The
        /// position in this list gives both the resource name (Im1, Im2, ...) and the object number
        /// in SaveToFile, so entries must not be removed or reordered.
        /// </summary>
        internal readonly List<PdfImage> Images = new List<PdfImage>();

        public PdfDocument(PdfDocumentFormat format)
        {
            // The page size is A4 in points: 210 mm / 25.4 * 72 = 595.28, and 297 mm gives 841.89.
            this.Width = 595.28d;
            this.Height = 841.89d;
        }

        /// <summary>
        /// Page order here is the order of the page tree in the file and the numbering used by the
        /// page macro.
        /// </summary>
        public List<PdfPage> PdfPages { get; } = new List<PdfPage>();

        internal double Width { get; }

        internal double Height { get; }

        /// <summary>
        /// Stays null until SetNewHeaderInCentimeters is called. NewPage reads its height when a
        /// page is created, so a header set later does not move the inner area of pages that
        /// already exist.
        /// </summary>
        internal PdfPageHeader Header { get; private set; }

        internal PdfPageFooter Footer { get; private set; }

        public PdfPageHeader SetNewHeaderInCentimeters(double height, double left, double right)
        {
            // All three values are converted to points. Left and right are insets from the margin
            // edges for the header's content, and the returned object is where the caller fills
            // LeftContent and RightContent.
            return this.Header = new PdfPageHeader(height * PointsPerCm, left * PointsPerCm, right * PointsPerCm);
        }

        public PdfPageFooter SetNewFooterInCentimeters(double height, double left, double right)
        {
            // Built like CreateFooterInCentimeters but also stored as the document footer, which
            // every page without its own footer uses.
            return this.Footer = this.CreateFooterInCentimeters(height, left, right);
        }

        /// <summary>
        /// A footer for single pages (see PdfPage.OverwriteFooter); the document footer stays.
        /// </summary>
        public PdfPageFooter CreateFooterInCentimeters(double height, double left, double right)
        {
            return new PdfPageFooter(height * PointsPerCm, left * PointsPerCm, right * PointsPerCm);
        }

        /// <summary>
        /// Adds a page; its inner area lies between the current header and footer.
        /// </summary>
        public PdfPage NewPage()
        {
            // Example with no header or footer: top = 28.35 + 0 + 14.17 = 42.52, bottom = 841.89 -
            // 28.35 - 14.17 = 799.37, inner width 538.59 and inner height 756.85. A 2 cm footer
            // lowers bottom to 742.68. The inner area is fixed from the document header and footer
            // at this moment; OverwriteFooter changes only where the footer is drawn.
            double top = Margin + (this.Header?.Height ?? 0d) + Gap;
            double bottom = this.Height - Margin - (this.Footer?.Height ?? 0d) - Gap;
            var page = new PdfPage(this, new PdfArea(this, Margin, top, this.Width - 2d * Margin, bottom - top));
            this.PdfPages.Add(page);
            return page;
        }

        public PdfImage NewImage(string fileName)
        {
            // The bitmap is converted to JPEG bytes inside the PdfImage constructor and disposed
            // right after, so the file is not held open afterwards.
            using (var bitmap = new Bitmap(fileName))
            {
                return this.AddImage(new PdfImage(bitmap));
            }
        }

        public PdfUserImage NewUserImage(Bitmap bitmap)
        {
            // The bitmap is drawn into a JPEG at once, so the caller keeps ownership of it, and
            // changes made to it afterwards do not appear in the PDF.
            return (PdfUserImage)this.AddImage(new PdfUserImage(bitmap));
        }

        public PdfTable NewTable(PdfTextFont font, int rows, int columns, double cellPadding, PdfTableDescription description)
        {
            return new PdfTable(this, font, rows, columns, cellPadding, description);
        }

        /// <summary>
        /// Puts header and footer onto every page; "$PAGEMOFN("Page {0} of {1}")$" becomes the page
        /// number and count.
        /// </summary>
        public void SaveAllPagesToDocument()
        {
            // Must run before SaveToFile, because header and footer elements exist only in each
            // page's Decorations, and only this method fills them.
            for (int i = 0; i < this.PdfPages.Count; i++)
            {
                PdfPage page = this.PdfPages[i];
                // Clearing first makes a second call replace the header and footer instead of
                // drawing them twice.
                page.Decorations.Clear();
                // The local function is called synchronously inside this iteration, so i is the
                // current page. Example: index 2 of 5 pages turns "$PAGEMOFN("Page {0} of {1}")$"
                // into "Page 3 of 5".
                string Macro(string text) => PageMacro.Replace(text, m => string.Format(m.Groups[1].Value, i + 1, this.PdfPages.Count));
                this.Header?.Render(page, Margin, Margin, this.Width - 2d * Margin, Macro);
                // A footer set with OverwriteFooter wins over the document footer; FooterTop makes
                // the same choice, so the band's position matches the footer drawn in it.
                PdfPageFooter footer = page.Footer ?? this.Footer;
                footer?.Render(page, Margin, page.FooterTop, this.Width - 2d * Margin, Macro);
            }
        }

        public void SaveToFile(string fileName)
        {
            // Latin-1 maps characters 0 to 255 to the same byte values. The WinAnsi bytes that
            // PdfTextArea.Escape holds as characters therefore reach the file unchanged, and
            // GetByteCount matches each content stream's length.
            Encoding latin1 = Encoding.GetEncoding(28591);
            var offsets = new List<long>();
            using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                void Write(string text) => file.Write(latin1.GetBytes(text), 0, latin1.GetByteCount(text));
                // The offset is recorded before the header is written, and the object number is
                // the count of objects so far, so numbers depend only on call order, which must
                // follow the fixed layout below.
                void BeginObject() { offsets.Add(file.Position); Write((offsets.Count) + " 0 obj\n"); }

                // Objects: 1 catalog, 2 page tree, 3 and 4 fonts, 5 resources, then images, then
                // page and content per page.
                int firstImage = 6;
                // Example with 2 images: they are objects 6 and 7, and page i is object 8 + 2i
                // with its content stream at 9 + 2i.
                int firstPage = firstImage + this.Images.Count;
                Write("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
                BeginObject();
                Write("<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
                BeginObject();
                var kids = new StringBuilder();
                // Only the page objects are listed, every second number from firstPage, since each
                // page object is followed by its content stream.
                for (int i = 0; i < this.PdfPages.Count; i++) kids.Append(firstPage + 2 * i).Append(" 0 R ");
                Write($"<< /Type /Pages /Count {this.PdfPages.Count} /Kids [{kids}] >>\nendobj\n");
                BeginObject();
                Write("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>\nendobj\n");
                BeginObject();
                Write("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>\nendobj\n");
                BeginObject();
                var xObjects = new StringBuilder();
                for (int i = 0; i < this.Images.Count; i++) xObjects.Append($"/Im{i + 1} {firstImage + i} 0 R ");
                // A single resource dictionary shared by all pages: F1 is Helvetica, F2 is
                // Helvetica-Bold, and Im1..ImN match the names AddImage gave, so Images[i] is
                // /Im{i+1} at object firstImage + i.
                Write($"<< /Font << /F1 3 0 R /F2 4 0 R >> /XObject << {xObjects}>> >>\nendobj\n");
                foreach (PdfImage image in this.Images)
                {
                    BeginObject();
                    // DCTDecode lets the stored JPEG bytes go into the stream as they are; /Length
                    // is their byte count.
                    Write($"<< /Type /XObject /Subtype /Image /Width {image.PixelWidth} /Height {image.PixelHeight} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length {image.Jpeg.Length} >>\nstream\n");
                    file.Write(image.Jpeg, 0, image.Jpeg.Length);
                    Write("\nendstream\nendobj\n");
                }
                for (int i = 0; i < this.PdfPages.Count; i++)
                {
                    string content = this.PdfPages[i].GetContent();
                    BeginObject();
                    // The invariant culture keeps the decimal point a '.' whatever the system
                    // locale; the content stream object follows directly, at the next number.
                    Write(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources 5 0 R /Contents {2} 0 R >>\nendobj\n", this.Width, this.Height, firstPage + 2 * i + 1));
                    BeginObject();
                    Write($"<< /Length {latin1.GetByteCount(content)} >>\nstream\n{content}\nendstream\nendobj\n");
                }
                long xref = file.Position;
                // Entry 0 is the free list head, then one ten-digit offset per object in numbering
                // order; /Size counts entry 0 as well, and startxref points at the "xref" keyword.
                var table = new StringBuilder($"xref\n0 {offsets.Count + 1}\n0000000000 65535 f \n");
                foreach (long offset in offsets) table.Append(offset.ToString("D10")).Append(" 00000 n \n");
                Write($"{table}trailer\n<< /Size {offsets.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            }
        }

        private PdfImage AddImage(PdfImage image)
        {
            this.Images.Add(image);
            // The name is set after adding, so the first image is Im1, matching the names
            // SaveToFile writes into the resource dictionary.
            image.Name = "Im" + this.Images.Count;
            return image;
        }
    }

    /// <summary>
    /// Text or image shown on the left or right of a header or footer.
    /// </summary>
    public class PdfHeaderContent
    {
        /// <summary>
        /// A PdfImage is drawn fitted into the band; any other non-null value is drawn as its
        /// ToString text after the page macro is applied; null draws nothing.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// The default is a 10 point regular font, which PdfTextFont draws as Helvetica whatever
        /// the name.
        /// </summary>
        public PdfTextFont Font { get; set; } = new PdfTextFont("Arial", 10d);
    }

    public abstract class PdfPageHeaderFooter
    {
        /// <summary>
        /// Insets in points from the margin edges on each side, not widths of the content.
        /// </summary>
        private readonly double m_Left;
        private readonly double m_Right;

        protected PdfPageHeaderFooter(double height, double left, double right)
        {
            this.Height = height;
            this.m_Left = left;
            this.m_Right = right;
        }

        public PdfHeaderContent LeftContent { get; } = new PdfHeaderContent();

        public PdfHeaderContent RightContent { get; } = new PdfHeaderContent();

        internal double Height { get; }

        internal void Render(PdfPage page, double x, double y, double width, Func<string, string> macro)
        {
            // Both contents share one box, the left aligned to its left side and the right to its
            // right side. Example: a width of 538.59 with 1 cm insets puts the box at x = 28.35 +
            // 28.35 = 56.69 with width 481.89.
            double innerWidth = width - this.m_Left - this.m_Right;
            Render(page, this.LeftContent, new PdfArea(page.PdfDocument, x + this.m_Left, y, innerWidth, this.Height), ContentAlignment.MiddleLeft, macro);
            Render(page, this.RightContent, new PdfArea(page.PdfDocument, x + this.m_Left, y, innerWidth, this.Height), ContentAlignment.MiddleRight, macro);
        }

        private static void Render(PdfPage page, PdfHeaderContent content, PdfArea area, ContentAlignment alignment, Func<string, string> macro)
        {
            // Images are tested first, so a PdfImage is never turned into its ToString text.
            if (content.Value is PdfImage image)
            {
                page.Decorations.Add(new PdfImageElement(image, area, alignment));
            }
            else if (content.Value != null)
            {
                page.Decorations.Add(new PdfTextArea(content.Font, Color.Black, area, alignment, macro(content.Value.ToString()), default));
            }
        }
    }

    public class PdfPageHeader : PdfPageHeaderFooter
    {
        /// <summary>
        /// The constructor is internal, so headers come only from PdfDocument, which converts
        /// centimetres to points.
        /// </summary>
        internal PdfPageHeader(double height, double left, double right) : base(height, left, right)
        {
        }
    }

    public class PdfPageFooter : PdfPageHeaderFooter
    {
        /// <summary>
        /// The constructor is internal, so footers come only from PdfDocument's footer methods,
        /// with sizes in points.
        /// </summary>
        internal PdfPageFooter(double height, double left, double right) : base(height, left, right)
        {
        }
    }
}
