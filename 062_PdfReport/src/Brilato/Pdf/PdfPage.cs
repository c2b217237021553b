// Brilato.Pdf: pages and what is drawn on them (text areas, lines, rectangles, images, fonts).
// Written for this tree from the calls in JalbeNix.PdfReport. Page.NewXxx methods take coordinates
// relative to the page's inner area; elements made with their constructors take page coordinates.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TubeContracts.Localization;

namespace Brilato.Pdf
{
    /// <summary>
    /// A page holds the caller's content in Elements and the header and footer in Decorations.
    /// GetContent writes Elements first and Decorations last, so the header and footer paint over
    /// any content that reaches their bands.
    /// </summary>
    public class PdfPage
    {
        internal readonly List<PdfElement> Elements = new List<PdfElement>();
        internal readonly List<PdfElement> Decorations = new List<PdfElement>();

        internal PdfPage(PdfDocument document, PdfArea innerArea)
        {
            this.PdfDocument = document;
            this.PageInnerArea = innerArea;
        }

        public PdfDocument PdfDocument { get; }

        public PdfArea PageInnerArea { get; }

        /// <summary>
        /// Stays null unless OverwriteFooter is called; the document footer is used then.
        /// </summary>
        internal PdfPageFooter Footer { get; private set; }

        /// <summary>
        /// Example with a 1.5 cm document footer: 841.89 - 28.35 - 42.52 = 771.02; with no footer
        /// at all the band starts at 813.54.
        /// </summary>
        internal double FooterTop => this.PdfDocument.Height - PdfDocument.Margin - ((this.Footer ?? this.PdfDocument.Footer)?.Height ?? 0d);

        /// <summary>
        /// Lowest point reached by the content added so far (0 for an empty page).
        /// </summary>
        internal double UsedBottom => this.Elements.Count == 0 ? 0d : this.Elements.Max(e => e.Bottom);

        public void Add(PdfElement element)
        {
            // Elements built with their own constructors take page coordinates, not coordinates
            // relative to the inner area.
            this.Elements.Add(element);
        }

        /// <summary>
        /// Draws the image fitted (aspect kept) into the given box of the inner area.
        /// </summary>
        public void AddContent(PdfImage image, double x, double y, double width, double height)
        {
            // The box is shifted by the inner area's origin, and the image is scaled to fit and
            // centred in it.
            this.Add(new PdfImageElement(image, this.Inner(x, y, width, height), ContentAlignment.MiddleCenter));
        }

        /// <summary>
        /// One line per point pair: points[0]-points[1], points[2]-points[3], ...
        /// </summary>
        public PdfLine NewLine(PointF[] points, Color color, double width)
        {
            var line = new PdfLine(color, width);
            // Each pair becomes its own open path; with an odd count the last point is dropped, so
            // 5 points give 2 segments. Like the other NewXxx methods, the line is only returned
            // and appears only after Add.
            for (int i = 0; i + 1 < points.Length; i += 2)
            {
                line.Paths.Add((new[] { this.Inner(points[i]), this.Inner(points[i + 1]) }, false));
            }
            return line;
        }

        public PdfLine NewLine(PointF from, PointF to, Color color, double width)
        {
            return this.NewLine(new[] { from, to }, color, width);
        }

        public PdfLine NewPolyLine(PointF start, PointF[] points, Color color, double width, bool closed)
        {
            var line = new PdfLine(color, width);
            // The start point leads the path and every point is shifted into the inner area;
            // closed adds a segment back to the start when written.
            line.Paths.Add((new[] { this.Inner(start) }.Concat(points.Select(this.Inner)).ToArray(), closed));
            return line;
        }

        /// <summary>
        /// texts[i] is drawn in the area moved by i * (xStep, yStep).
        /// </summary>
        public PdfTextArea NewTextArea(PdfTextFont font, Color color, PdfArea area, ContentAlignment alignment, string[] texts, double xStep, double yStep)
        {
            var textArea = new PdfTextArea(font, color, alignment);
            for (int i = 0; i < texts.Length; i++)
            {
                // Example: yStep 12 and xStep 0 stack three texts at PosY, PosY + 12 and PosY +
                // 24, all relative to the inner area.
                textArea.Texts.Add((this.Inner(area.PosX + i * xStep, area.PosY + i * yStep, area.Width, area.Height), texts[i]));
            }
            return textArea;
        }

        /// <summary>
        /// Horizontal line in the footer band, x and y from the band's top left corner.
        /// </summary>
        public PdfLine NewFooterLine(double x, double y, double width, Color color, double lineWidth)
        {
            var line = new PdfLine(color, lineWidth);
            // x is measured from the left margin, not from the inner area, and y from FooterTop at
            // this moment, so OverwriteFooter must come before footer elements are built for them
            // to follow that footer.
            line.Paths.Add((new[] { new PointF((float)(PdfDocument.Margin + x), (float)(this.FooterTop + y)), new PointF((float)(PdfDocument.Margin + x + width), (float)(this.FooterTop + y)) }, false));
            return line;
        }

        /// <summary>
        /// One text line in the footer band, its middle at y from the band's top.
        /// </summary>
        public PdfTextArea NewFooterTextArea(PdfTextFont font, Color color, ContentAlignment alignment, string text, double x, double width, double y)
        {
            // The box is one line spacing high and centred on y. Example: a 10 point font gives a
            // 12 point box whose top is y - 6 below FooterTop.
            var area = new PdfArea(this.PdfDocument, PdfDocument.Margin + x, this.FooterTop + y - font.LineSpacingInPoints / 2d, width, font.LineSpacingInPoints);
            return new PdfTextArea(font, color, area, alignment, text, default);
        }

        /// <summary>
        /// This page gets the given footer instead of the document's.
        /// </summary>
        public void OverwriteFooter(PdfPageFooter footer)
        {
            this.Footer = footer;
        }

        internal string GetContent()
        {
            var content = new StringBuilder();
            foreach (PdfElement element in this.Elements.Concat(this.Decorations))
            {
                // Each element writes its own operators and flips y with the page height, since
                // PDF's origin is the bottom left corner.
                element.Write(content, this.PdfDocument.Height);
            }
            return content.ToString();
        }

        /// <summary>
        /// Converts inner area coordinates to page coordinates by adding the inner area's top left
        /// corner.
        /// </summary>
        private PointF Inner(PointF p) => new PointF((float)(p.X + this.PageInnerArea.PosX), (float)(p.Y + this.PageInnerArea.PosY));

        /// <summary>
        /// Builds a page coordinate box from one given relative to the inner area, by offsetting it
        /// with the inner area's origin.
        /// </summary>
        private PdfArea Inner(double x, double y, double width, double height) => new PdfArea(this.PdfDocument, this.PageInnerArea.PosX + x, this.PageInnerArea.PosY + y, width, height);
    }

    /// <summary>
    /// A box in points, top left origin.
    /// </summary>
    public class PdfArea
    {
        /// <summary>
        /// Values are kept as given in points, with y growing downward; the elements flip y only
        /// when they write.
        /// </summary>
        public PdfArea(PdfDocument document, double posX, double posY, double width, double height)
        {
            this.PosX = posX;
            this.PosY = posY;
            this.Width = width;
            this.Height = height;
        }

        public double PosX { get; }

        public double PosY { get; }

        public double Width { get; }

        public double Height { get; }
    }

    /// <summary>
    /// Any font name is drawn with Helvetica (Helvetica-Bold for bold).
    /// </summary>
    public class PdfTextFont
    {
        public PdfTextFont(string name, double size, FontStyle style = FontStyle.Regular)
        {
            this.Name = name;
            this.EmHeightInPoints = size;
            // Only the bold bit of the style is kept; the name is stored, but the writer chooses
            // F1 or F2 from Bold alone.
            this.Bold = (style & FontStyle.Bold) != 0;
        }

        public string Name { get; }

        public double EmHeightInPoints { get; }

        /// <summary>
        /// Example: a 10 point font gives 12 point lines.
        /// </summary>
        public double LineSpacingInPoints => this.EmHeightInPoints * 1.2d;

        internal bool Bold { get; }
    }

    public static class Utility
    {
        // Helvetica advance widths (1/1000 em) for the characters 32 to 126.
        private static readonly int[] Widths =
        {
            278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278,
            556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556,
            1015, 667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722, 778,
            667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556,
            333, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556,
            556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584
        };

        /// <summary>
        /// Width of the text in points.
        /// </summary>
        public static double Measure(PdfTextFont font, string text)
        {
            // Sums advance widths in 1/1000 em and scales them by the font size; characters
            // outside 32 to 126 count as 556, and bold is measured with the regular widths.
            // Example: "Hi" at 10 pt is (722 + 222) * 10 / 1000 = 9.44 points.
            return text.Sum(c => c >= 32 && c <= 126 ? Widths[c - 32] : 556) * font.EmHeightInPoints / 1000d;
        }
    }

    /// <summary>
    /// Something drawn on a page.
    /// </summary>
    public abstract class PdfElement
    {
        /// <summary>
        /// The lowest y reached, in page coordinates with y growing downward.
        /// </summary>
        internal abstract double Bottom { get; }

        internal abstract void Write(StringBuilder content, double pageHeight);

        /// <summary>
        /// Invariant culture with at most three decimals and no trailing zeros: 12.5 gives "12.5"
        /// and 1/3 gives "0.333".
        /// </summary>
        internal static string N(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// Channels become fractions from 0 to 1 as the rg and RG operators expect: pure red gives
        /// "1 0 0".
        /// </summary>
        internal static string Rgb(Color color) => $"{N(color.R / 255d)} {N(color.G / 255d)} {N(color.B / 255d)}";
    }

    public class PdfTextArea : PdfElement
    {
        /// <summary>
        /// Text is converted to the single bytes the fonts' /WinAnsiEncoding expects.
        /// </summary>
        private static readonly Encoding WinAnsi = Encoding.GetEncoding(1252);
        private readonly PdfTextFont m_Font;
        private readonly Color m_Color;
        private readonly ContentAlignment m_Alignment;

        public PdfTextArea(PdfTextFont font, Color color, PdfArea area, ContentAlignment alignment, string text, PdfTextLanguage language) : this(font, color, alignment)
        {
            this.Texts.Add((area, text));
        }

        internal PdfTextArea(PdfTextFont font, Color color, ContentAlignment alignment)
        {
            this.m_Font = font;
            this.m_Color = color;
            this.m_Alignment = alignment;
        }

        internal List<(PdfArea Area, string Text)> Texts { get; } = new List<(PdfArea, string)>();

        /// <summary>
        /// The lowest box bottom over all the texts in this element.
        /// </summary>
        internal override double Bottom => this.Texts.Max(t => t.Area.PosY + t.Area.Height);

        /// <summary>
        /// Splits at line breaks and wraps at spaces to fit the width.
        /// </summary>
        internal static List<string> Lines(PdfTextFont font, string text, double width)
        {
            // Example: width 30 at 10 pt with "aa bb cc": "aa bb" measures 25.02 and fits, while
            // adding " cc" reaches 37.80, so the lines are "aa bb" and "cc". A single word wider
            // than the width stays on its own line unbroken, and an empty paragraph yields an
            // empty line, so blank lines keep their height.
            var lines = new List<string>();
            foreach (string paragraph in (text ?? string.Empty).Replace("\r", string.Empty).Split('\n'))
            {
                string line = null;
                foreach (string word in paragraph.Split(' '))
                {
                    string longer = line == null ? word : line + " " + word;
                    if (line != null && Utility.Measure(font, longer) > width)
                    {
                        lines.Add(line);
                        longer = word;
                    }
                    line = longer;
                }
                lines.Add(line);
            }
            return lines;
        }

        internal override void Write(StringBuilder content, double pageHeight)
        {
            double size = this.m_Font.EmHeightInPoints;
            double spacing = this.m_Font.LineSpacingInPoints;
            string align = this.m_Alignment.ToString();
            foreach ((PdfArea area, string text) in this.Texts)
            {
                List<string> lines = Lines(this.m_Font, text, area.Width);
                double top = area.PosY;
                // Vertical placement comes from the alignment name's prefix (Top, Middle or
                // Bottom), with Top as the default; text taller than the box extends above it for
                // Middle and Bottom.
                if (align.StartsWith("Middle")) top += (area.Height - lines.Count * spacing) / 2d;
                else if (align.StartsWith("Bottom")) top += area.Height - lines.Count * spacing;
                // One BT/ET block per text, with the bold font as F2 and the fill colour set once
                // for all its lines.
                content.Append($"BT /{(this.m_Font.Bold ? "F2" : "F1")} {N(size)} Tf {Rgb(this.m_Color)} rg\n");
                for (int i = 0; i < lines.Count; i++)
                {
                    double x = area.PosX;
                    // Horizontal placement comes from the name's suffix; Left, or anything else,
                    // starts at PosX.
                    if (align.EndsWith("Center")) x += (area.Width - Utility.Measure(this.m_Font, lines[i])) / 2d;
                    else if (align.EndsWith("Right")) x += area.Width - Utility.Measure(this.m_Font, lines[i]);
                    // Centres a band 0.7 em high within the line spacing. Example at 10 pt: (12 +
                    // 7) / 2 = 9.5 below the line's top, then flipped to pageHeight minus that
                    // value for the absolute Tm position.
                    double baseline = top + i * spacing + (spacing + size * 0.7d) / 2d;
                    content.Append($"1 0 0 1 {N(x)} {N(pageHeight - baseline)} Tm ({Escape(lines[i])}) Tj\n");
                }
                content.Append("ET\n");
            }
        }

        private static string Escape(string text)
        {
            var escaped = new StringBuilder();
            // Parentheses and backslashes are escaped for PDF literal strings; each byte is kept
            // as a character that SaveToFile's Latin-1 writer turns back into the same byte.
            foreach (byte b in WinAnsi.GetBytes(text))
            {
                if (b == '(' || b == ')' || b == '\\') escaped.Append('\\');
                escaped.Append((char)b);
            }
            return escaped.ToString();
        }
    }

    /// <summary>
    /// Straight line paths in one colour and width.
    /// </summary>
    public class PdfLine : PdfElement
    {
        private readonly Color m_Color;
        private readonly double m_Width;

        /// <summary>
        /// The points are page coordinates and are used without any shift.
        /// </summary>
        public PdfLine(PdfDocument document, PointF from, PointF to, Color color, double width) : this(color, width)
        {
            this.Paths.Add((new[] { from, to }, false));
        }

        internal PdfLine(Color color, double width)
        {
            this.m_Color = color;
            this.m_Width = width;
        }

        internal List<(PointF[] Points, bool Closed)> Paths { get; } = new List<(PointF[], bool)>();

        /// <summary>
        /// The largest y of all points, or 0 when there are no paths.
        /// </summary>
        internal override double Bottom => this.Paths.SelectMany(p => p.Points).Select(p => (double)p.Y).DefaultIfEmpty(0d).Max();

        internal override void Write(StringBuilder content, double pageHeight)
        {
            content.Append($"{N(this.m_Width)} w {Rgb(this.m_Color)} RG\n");
            foreach ((PointF[] points, bool closed) in this.Paths)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    // The first point starts the path (m) and every later one adds a segment (l),
                    // with y flipped to PDF's bottom-up axis.
                    content.Append($"{N(points[i].X)} {N(pageHeight - points[i].Y)} {(i == 0 ? "m" : "l")}\n");
                }
                // h closes the path back to its first point before S strokes it.
                content.Append(closed ? "h S\n" : "S\n");
            }
        }
    }

    public class PdfRectangle : PdfElement
    {
        private readonly PdfArea m_Area;
        private readonly Color m_Color;
        private readonly double m_Width;

        public PdfRectangle(PdfDocument document, PdfArea area, Color color, double width)
        {
            this.m_Area = area;
            this.m_Color = color;
            this.m_Width = width;
        }

        internal override double Bottom => this.m_Area.PosY + this.m_Area.Height;

        internal override void Write(StringBuilder content, double pageHeight)
        {
            // re takes the lower left corner, so y = pageHeight - top - height. Example: top 100
            // and height 50 on an 841.89 page gives 691.89.
            content.Append($"{N(this.m_Width)} w {Rgb(this.m_Color)} RG {N(this.m_Area.PosX)} {N(pageHeight - this.m_Area.PosY - this.m_Area.Height)} {N(this.m_Area.Width)} {N(this.m_Area.Height)} re S\n");
        }
    }

    /// <summary>
    /// An image stored once in the file as JPEG (transparent parts on white).
    /// </summary>
    public class PdfImage
    {
        internal PdfImage(Image image)
        {
            // The pixel size serves only as the aspect ratio when the image is fitted, not as its
            // drawn size.
            this.PixelWidth = image.Width;
            this.PixelHeight = image.Height;
            using (var opaque = new Bitmap(image.Width, image.Height))
            using (var graphics = Graphics.FromImage(opaque))
            using (var stream = new MemoryStream())
            {
                // JPEG has no alpha channel, so the image is drawn over white and transparent
                // pixels become white.
                graphics.Clear(Color.White);
                graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                opaque.Save(stream, ImageFormat.Jpeg);
                this.Jpeg = stream.ToArray();
            }
        }

        internal int PixelWidth { get; }

        internal int PixelHeight { get; }

        internal byte[] Jpeg { get; }

        /// <summary>
        /// Set by PdfDocument.AddImage; it is the resource name the drawing operator refers to.
        /// </summary>
        internal string Name { get; set; }
    }

    public class PdfUserImage : PdfImage
    {
        internal PdfUserImage(Bitmap bitmap) : base(bitmap)
        {
        }
    }

    internal class PdfImageElement : PdfElement
    {
        private readonly PdfImage m_Image;
        private readonly PdfArea m_Area;
        private readonly ContentAlignment m_Alignment;

        internal PdfImageElement(PdfImage image, PdfArea area, ContentAlignment alignment)
        {
            this.m_Image = image;
            this.m_Area = area;
            this.m_Alignment = alignment;
        }

        internal override double Bottom => this.m_Area.PosY + this.m_Area.Height;

        internal override void Write(StringBuilder content, double pageHeight)
        {
            // Scaling by the smaller ratio keeps the aspect and fits the image inside the box.
            // Example: 200x100 pixels in a 100x100 box gives scale 0.5, a 100x50 image and a
            // vertical offset of 25.
            double scale = Math.Min(this.m_Area.Width / this.m_Image.PixelWidth, this.m_Area.Height / this.m_Image.PixelHeight);
            double width = this.m_Image.PixelWidth * scale;
            double height = this.m_Image.PixelHeight * scale;
            // MiddleRight aligns to the right edge; every other alignment is centred horizontally.
            double x = this.m_Area.PosX + (this.m_Alignment == ContentAlignment.MiddleRight ? this.m_Area.Width - width : (this.m_Area.Width - width) / 2d);
            double y = this.m_Area.PosY + (this.m_Area.Height - height) / 2d;
            // cm maps the image's unit square to width by height at its lower left corner, and q
            // and Q keep that transform from affecting later elements.
            content.Append($"q {N(width)} 0 0 {N(height)} {N(x)} {N(pageHeight - y - height)} cm /{this.m_Image.Name} Do Q\n");
        }
    }
}
