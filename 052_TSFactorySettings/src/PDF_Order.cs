using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CsvHelper;
using CsvHelper.Configuration;

namespace TS_Factory_Settings
{
    /// <summary>
    /// The order PDF of a new project: its article numbers and order data, and what the article
    /// lists of the production share (';'-separated CSV files with a header) make of them.
    /// </summary>
    public static class PDF_Order
    {
        public static string s_FileLocationPDF = "";
        public static string s_APO_Nr = "";
        public static string s_ASO_Nr = "";
        public static string s_Country = "";

        /// <summary>
        /// Every attachment of the attachment list, and those whose article is in the order.
        /// </summary>
        public static List<Attachment> l_fullAttachmentsList = new List<Attachment>();
        public static List<Attachment> d_AllAttachmentsInOrder = new List<Attachment>();

        /// <summary>
        /// Lets the user pick an order PDF in dir and returns its article numbers; project gets
        /// the nine-digit number of the file name and path the PDF. APO and ASO numbers and the
        /// country are read from the text of the PDF ("APO ... 123", "Country: ...").
        /// </summary>
        public static IEnumerable<string> Order_Data(string dir, out string project, out string path)
        {
            var articles = CSVArticle.LoadPdf(dir, out project, out path);
            s_FileLocationPDF = path;
            s_APO_Nr = s_ASO_Nr = s_Country = "";
            if (File.Exists(path))
            {
                string text = PdfText(path);
                s_APO_Nr = Regex.Match(text, @"APO[^\d\r\n]{0,10}(\d+)").Groups[1].Value;
                s_ASO_Nr = Regex.Match(text, @"ASO[^\d\r\n]{0,10}(\d+)").Groups[1].Value;
                s_Country = Regex.Match(text, @"(?:Country|Land)\s*:\s*([^\r\n]+)").Groups[1].Value.Trim();
            }
            return articles;
        }

        /// <summary>
        /// The text strings of the PDF, one per line.
        /// </summary>
        private static string PdfText(string fileName)
        {
            var reader = new iTextSharp.text.pdf.PdfReader(File.ReadAllBytes(fileName));
            var sb = new StringBuilder();
            for (int i = 1; i <= reader.NumberOfPages; i++)
            {
                var tokeniser = new iTextSharp.text.pdf.PrTokeniser(new iTextSharp.text.pdf.RandomAccessFileOrArray(reader.GetPageContent(i)));
                while (tokeniser.NextToken())
                {
                    if (tokeniser.TokenType == iTextSharp.text.pdf.PrTokeniser.TK_STRING)
                        sb.AppendLine(tokeniser.StringValue);
                }
            }
            reader.Close();
            return sb.ToString();
        }

        private static List<T> ReadCsv<T>(string csvFile)
        {
            if (!File.Exists(csvFile))
                return new List<T>();
            using (var reader = new StreamReader(csvFile))
            using (var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = ";", HasHeaderRecord = true }))
            {
                return csv.GetRecords<T>().ToList();
            }
        }

        /// <summary>
        /// The system type (Bezeichnung) of the first order article in the system type list, or "".
        /// </summary>
        public static string GetSystemTypeFromPDF(IEnumerable<string> articles, string csvSystemTypes)
        {
            var types = ReadCsv<Article>(csvSystemTypes);
            foreach (string a in articles)
            {
                Article type = types.FirstOrDefault(t => t.Artikelnummer.Trim() == a);
                if (type != null)
                    return type.Bezeichnung.Trim();
            }
            return "";
        }

        /// <summary>
        /// Reads the attachment list (columns Type;Name;Article;NeedToBeTested;Info) and picks the
        /// attachments of the order articles.
        /// </summary>
        public static void LoadAttachments(IEnumerable<string> articles, string csvAttachments)
        {
            l_fullAttachmentsList = ReadCsv<Attachment>(csvAttachments);
            var inOrder = new HashSet<string>(articles);
            d_AllAttachmentsInOrder = l_fullAttachmentsList.Where(a => a.Article != null && inOrder.Contains(a.Article.Trim())).ToList();
        }
    }
}
