// Brilato.Pdf: tables filled from a DataTable, drawn over as many pages as their rows need.
// Written for this tree from the calls in JalbeNix.PdfReport.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Brilato.Pdf
{
    /// <summary>
    /// One mapping entry: the constructor writes PdfColumnName into HeadersRow at PdfColumnIdx, and
    /// ImportDataTable copies each DataTable row's value at DataColumnIdx into the table cell at
    /// PdfColumnIdx.
    /// </summary>
    public class PdfColumnDesc
    {
        public string PdfColumnName { get; set; }

        public int DataColumnIdx { get; set; }

        public int PdfColumnIdx { get; set; }

        public Type DataColumnType { get; set; }
    }

    /// <summary>
    /// Which DataTable column goes into which table column.
    /// </summary>
    public class PdfTableDescription : List<PdfColumnDesc>
    {
    }

    public class PdfCell
    {
        /// <summary>
        /// A null Content is drawn as empty text, and a FirstHeadersRow whose cells are all null is
        /// left out of the drawing.
        /// </summary>
        internal object Content { get; private set; }

        internal Color Fore { get; private set; } = Color.Black;

        /// <summary>
        /// Color.Empty means no fill rectangle is added for the cell, so only its border and text
        /// are drawn.
        /// </summary>
        internal Color Back { get; private set; } = Color.Empty;

        internal ContentAlignment Alignment { get; private set; } = ContentAlignment.MiddleLeft;

        /// <summary>
        /// Number of columns the cell covers, starting at its own index. Layout clips it to the
        /// columns left and treats values below 1 as 1; cells covered by another cell's span are
        /// not drawn.
        /// </summary>
        public int ColSpan { get; set; } = 1;

        public void SetContent(object content)
        {
            this.Content = content;
        }

        public void SetColors(Color fore, Color back)
        {
            this.Fore = fore;
            this.Back = back;
        }

        public void SetContentAlignment(ContentAlignment alignment)
        {
            this.Alignment = alignment;
        }
    }

    public class PdfTableRow
    {
        /// <summary>
        /// The length is fixed by the constructor, so the indexer throws for a column outside 0 to
        /// columns-1.
        /// </summary>
        private readonly PdfCell[] m_Cells;

        internal PdfTableRow(int columns)
        {
            // Each column gets its own PdfCell instance, so changing one cell's colors or content
            // leaves the others as they are.
            this.m_Cells = Enumerable.Range(0, columns).Select(i => new PdfCell()).ToArray();
        }

        public PdfCell this[int column] => this.m_Cells[column];

        internal IEnumerable<PdfCell> Cells => this.m_Cells;

        public void SetColors(Color fore, Color back)
        {
            foreach (PdfCell cell in this.m_Cells) cell.SetColors(fore, back);
        }
    }

    public class PdfColumn
    {
        /// <summary>
        /// Relative weight, not points: with the default 1 in every column, all columns get equal
        /// widths.
        /// </summary>
        internal int Width { get; set; } = 1;

        internal string Format { get; set; }

        internal bool FormatHeaders { get; set; }

        internal bool FormatFooters { get; set; }
    }

    public class PdfColumns
    {
        internal PdfColumns(int count)
        {
            this.Entries = Enumerable.Range(0, count).Select(i => new PdfColumn()).ToArray();
        }

        public PdfColumn[] Entries { get; }
    }

    /// <summary>
    /// Rows in order: FirstHeadersRow (when any of its cells has content), HeadersRow (VisibleHeaders,
    /// repeated on each continuation page), the data rows, FootersRow (VisibleFooters).
    /// </summary>
    public class PdfTable
    {
        private readonly PdfDocument m_Document;
        private readonly PdfTextFont m_Font;
        private readonly double m_Padding;
        private readonly PdfTableDescription m_Description;
        private Color m_BorderColor = Color.Black;
        private double m_BorderWidth = 0.5d;

        /// <summary>
        /// The row and column counts are fixed here. Every PdfColumnIdx in the description must be
        /// below columns, or the header loop throws.
        /// </summary>
        internal PdfTable(PdfDocument document, PdfTextFont font, int rows, int columns, double padding, PdfTableDescription description)
        {
            this.m_Document = document;
            this.m_Font = font;
            this.m_Padding = padding;
            this.m_Description = description;
            this.Rows = Enumerable.Range(0, rows).Select(i => new PdfTableRow(columns)).ToList();
            this.FirstHeadersRow = new PdfTableRow(columns);
            this.HeadersRow = new PdfTableRow(columns);
            this.FootersRow = new PdfTableRow(columns);
            this.Columns = new PdfColumns(columns);
            // Header text comes only from the description, so headers of unmapped columns stay
            // null and are drawn empty.
            foreach (PdfColumnDesc column in description) this.HeadersRow[column.PdfColumnIdx].SetContent(column.PdfColumnName);
        }

        public List<PdfTableRow> Rows { get; }

        public PdfTableRow FirstHeadersRow { get; }

        public PdfTableRow HeadersRow { get; }

        public PdfTableRow FootersRow { get; }

        public PdfColumns Columns { get; }

        public bool VisibleHeaders { get; set; } = true;

        public bool VisibleFooters { get; set; } = true;

        /// <summary>
        /// Kept for callers; this writer draws no separate closing footer row.
        /// </summary>
        public bool VisibleLastFooters { get; set; } = true;

        /// <summary>
        /// Height of the table's part on the page it ends on, set by SaveToDocument.
        /// </summary>
        public double Height { get; private set; }

        public void ImportDataTable(DataTable table)
        {
            // Copies as many rows as both tables have. For example, 10 table rows and 12 DataTable
            // rows fill rows 0 to 9; the last two DataTable rows are dropped.
            for (int r = 0; r < this.Rows.Count && r < table.Rows.Count; r++)
            {
                foreach (PdfColumnDesc column in this.m_Description)
                {
                    // The raw value is stored and is only turned into text when drawn; a DBNull
                    // value gives an empty string through ToString.
                    this.Rows[r][column.PdfColumnIdx].SetContent(table.Rows[r][column.DataColumnIdx]);
                }
            }
        }

        /// <summary>
        /// Relative widths; a width of 0 hides the column. Extra entries are ignored.
        /// </summary>
        public void SetColumnsWidth(int[] widths)
        {
            // For widths {2,1,1}, column 0 gets half of the inner page width and the others a
            // quarter each.
            for (int i = 0; i < this.Columns.Entries.Length && i < widths.Length; i++) this.Columns.Entries[i].Width = widths[i];
        }

        /// <summary>
        /// string.Format pattern for the column's data cells, and for its header and footer cells
        /// when asked.
        /// </summary>
        public void SetColumnContentFormat(int column, string format, bool headers, bool footers)
        {
            // The column index is not range-checked here, so an index out of range throws from the
            // array access.
            PdfColumn entry = this.Columns.Entries[column];
            entry.Format = format;
            entry.FormatHeaders = headers;
            entry.FormatFooters = footers;
        }

        public void SetContentAlignment(ContentAlignment alignment)
        {
            // Covers the first-headers, headers and footers rows as well as the data rows; later
            // per-cell calls override it.
            foreach (PdfCell cell in this.AllRows().SelectMany(r => r.Cells)) cell.SetContentAlignment(alignment);
        }

        public void SetBorders(Color color, double width)
        {
            this.m_BorderColor = color;
            this.m_BorderWidth = width;
        }

        /// <summary>
        /// Draws the table across the inner width of the last page, offset.Y below its top. It starts
        /// at the top of a new page when newPage is set or when content already reaches below that
        /// point; rows that do not fit go on further pages.
        /// </summary>
        public void SaveToDocument(Rectangle offset, bool newPage)
        {
            PdfPage page = this.m_Document.PdfPages.LastOrDefault();
            // For example, an inner area starting at 50 with offset.Y 100 gives y = 150. If
            // earlier content reaches down to 180, the table starts on a new page instead.
            double y = page == null ? 0d : page.PageInnerArea.PosY + offset.Y;
            if (newPage || page == null || page.UsedBottom > y)
            {
                page = this.m_Document.NewPage();
                y = page.PageInnerArea.PosY;
            }
            // Reset at each page break, so Height measures only the part of the table on the last
            // page.
            double top = y;
            bool first = true;
            var rows = new List<(PdfTableRow Row, bool Header, bool Footer)>();
            // The header and footer flags travel with each row and choose which format flag Text
            // applies to it.
            if (this.FirstHeadersRow.Cells.Any(c => c.Content != null)) rows.Add((this.FirstHeadersRow, true, false));
            if (this.VisibleHeaders) rows.Add((this.HeadersRow, true, false));
            rows.AddRange(this.Rows.Select(r => (r, false, false)));
            if (this.VisibleFooters) rows.Add((this.FootersRow, false, true));
            foreach ((PdfTableRow row, bool header, bool footer) in rows)
            {
                double height = this.RowHeight(row, header, footer, page.PageInnerArea.Width);
                // The first row is always drawn on the current page, even when it is taller than
                // the page. Without this, a row taller than a page would keep opening new pages.
                if (!first && y + height > page.PageInnerArea.PosY + page.PageInnerArea.Height)
                {
                    page = this.m_Document.NewPage();
                    y = top = page.PageInnerArea.PosY;
                    // The repeated HeadersRow goes above data and footer rows only;
                    // FirstHeadersRow is not repeated on continuation pages.
                    if (this.VisibleHeaders && !header)
                    {
                        y += this.DrawRow(page, this.HeadersRow, true, false, y);
                    }
                }
                y += this.DrawRow(page, row, header, footer, y);
                first = false;
            }
            this.Height = y - top;
        }

        private IEnumerable<PdfTableRow> AllRows() => new[] { this.FirstHeadersRow, this.HeadersRow, this.FootersRow }.Concat(this.Rows);

        /// <summary>
        /// Yields one entry per drawn cell, with X measured from the inner left edge. For widths
        /// {1,1,2}, a width of 400 and ColSpan 2 on cell 0: (cell 0, X 0, width 200), then (cell 2,
        /// X 200, width 200).
        /// </summary>
        private IEnumerable<(PdfCell Cell, double X, double Width, int Column)> Layout(PdfTableRow row, double width)
        {
            double total = this.Columns.Entries.Sum(c => c.Width);
            double x = 0d;
            for (int j = 0; j < this.Columns.Entries.Length;)
            {
                int span = Math.Max(1, Math.Min(row[j].ColSpan, this.Columns.Entries.Length - j));
                double cellWidth = this.Columns.Entries.Skip(j).Take(span).Sum(c => c.Width) * width / total;
                yield return (row[j], x, cellWidth, j);
                x += cellWidth;
                j += span;
            }
        }

        private string Text(PdfCell cell, int column, bool header, bool footer)
        {
            PdfColumn entry = this.Columns.Entries[column];
            // A set Format always applies to data cells, but to header and footer cells only when
            // their flag is set. For example, Format "{0:N2}" turns content 3.5 into "3.50".
            bool format = entry.Format != null && (header ? entry.FormatHeaders : footer ? entry.FormatFooters : true);
            return cell.Content == null ? string.Empty : format ? string.Format(entry.Format, cell.Content) : cell.Content.ToString();
        }

        private double RowHeight(PdfTableRow row, bool header, bool footer, double width)
        {
            // The row takes the line count of its tallest wrapped cell, and zero-width cells are
            // ignored. If every cell is ignored, DefaultIfEmpty gives 1 line.
            int lines = this.Layout(row, width).Where(c => c.Width > 0d)
                .Select(c => PdfTextArea.Lines(this.m_Font, this.Text(c.Cell, c.Column, header, footer), c.Width - 2d * this.m_Padding).Count)
                .DefaultIfEmpty(1).Max();
            // For example, 3 lines with 12-point spacing and padding 2 give 3 × 12 + 4 = 40
            // points.
            return lines * this.m_Font.LineSpacingInPoints + 2d * this.m_Padding;
        }

        private double DrawRow(PdfPage page, PdfTableRow row, bool header, bool footer, double y)
        {
            PdfArea inner = page.PageInnerArea;
            // Uses the same RowHeight call as SaveToDocument, so the page-break check and the
            // drawn height agree.
            double height = this.RowHeight(row, header, footer, inner.Width);
            foreach ((PdfCell cell, double x, double width, int column) in this.Layout(row, inner.Width).Where(c => c.Width > 0d))
            {
                var area = new PdfArea(this.m_Document, inner.PosX + x, y, width, height);
                // The fill is added before the border and the text for the same area.
                if (!cell.Back.IsEmpty) page.Add(new PdfFilledRectangle(area, cell.Back));
                page.Add(new PdfRectangle(this.m_Document, area, this.m_BorderColor, this.m_BorderWidth));
                // The text is inset by the padding on every side, matching the width RowHeight
                // used when it wrapped the lines.
                var textArea = new PdfArea(this.m_Document, area.PosX + this.m_Padding, y + this.m_Padding, width - 2d * this.m_Padding, height - 2d * this.m_Padding);
                page.Add(new PdfTextArea(this.m_Font, cell.Fore, textArea, cell.Alignment, this.Text(cell, column, header, footer), default));
            }
            return height;
        }
    }

    internal class PdfFilledRectangle : PdfElement
    {
        private readonly PdfArea m_Area;
        private readonly Color m_Color;

        internal PdfFilledRectangle(PdfArea area, Color color)
        {
            this.m_Area = area;
            this.m_Color = color;
        }

        /// <summary>
        /// The lower edge in the top-down coordinates PdfArea uses.
        /// </summary>
        internal override double Bottom => this.m_Area.PosY + this.m_Area.Height;

        internal override void Write(StringBuilder content, double pageHeight)
        {
            // PDF measures y upward from the page bottom, so the lower-left corner is pageHeight -
            // PosY - Height. For example, 842 - 100 - 20 = 722. "rg" sets the fill color, "re"
            // adds the rectangle and "f" fills it.
            content.Append($"{Rgb(this.m_Color)} rg {N(this.m_Area.PosX)} {N(pageHeight - this.m_Area.PosY - this.m_Area.Height)} {N(this.m_Area.Width)} {N(this.m_Area.Height)} re f\n");
        }
    }
}
