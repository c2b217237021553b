/*
 * Turns a chosen PDF into a list of article numbers, loads an article table from a
 * semicolon-separated CSV file, and maps articles to licenses with expiry dates. LoadPdf asks the
 * user for a PDF and hands it to ReadPdf, which pulls number patterns out of the page text.
 * ReadArticles must run before the public GetLicenses, because it fills the static s_Articles
 * table that GetLicenses looks each article number up in. Each CSV row's Lizenzen text is parsed
 * by the private GetLicenses into license/date pairs.
 */
using CsvHelper.Configuration;
using Brilato.Licensing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using TubeContracts.Enums.Extensions;

namespace TS_Factory_Settings
{
    public class CSVArticle
    {
        /// <summary>
        /// Returns an empty list and empty out values when the dialog is cancelled.
        /// </summary>
        public static IEnumerable<string> LoadPdf(string dir, out string project, out string fileName)
        {
            project = string.Empty;
            using (OpenFileDialog f = new OpenFileDialog())
            {
                f.Filter = "Pdf files (*.pdf)|*.pdf";
                f.FilterIndex = 0;
                f.InitialDirectory = dir;
                if (f.ShowDialog() == DialogResult.OK)
                {
                    // Takes the first run of nine digits in the file name as the project; if there
                    // is none, project stays empty.
                    Match m = Regex.Match(Path.GetFileNameWithoutExtension(f.FileName), @"\d{9}");
                    if (m.Success)
                    {
                        project = m.Groups[0].Value;
                    }
                    fileName = f.FileName;
                    // ToArray forces the lazy ReadPdf iterator to run now, so the file is read and
                    // closed before this method returns.
                    return ReadPdf(f.FileName).ToArray();
                }
            }
            fileName = string.Empty;
            return Array.Empty<string>();
        }

        /// <summary>
        /// Lazy iterator: nothing is read until the result is enumerated.
        /// </summary>
        public static IEnumerable<string> ReadPdf(string fileName)
        {
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(File.ReadAllBytes(fileName));
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Pages are numbered from 1, so the loop includes NumberOfPages.
            for (int i = 1; i <= reader.NumberOfPages; i++)
            {
                iTextSharp.text.pdf.PrTokeniser tokeniser;
                tokeniser = new iTextSharp.text.pdf.PrTokeniser(new iTextSharp.text.pdf.RandomAccessFileOrArray(reader.GetPageContent(i)));
                while (tokeniser.NextToken())
                {
                    // Only string tokens are kept, one per line, so operators and numbers in the
                    // content stream are dropped.
                    if (tokeniser.TokenType == iTextSharp.text.pdf.PrTokeniser.TK_STRING)
                        sb.AppendLine(tokeniser.StringValue);
                }
            }
            reader.Close();
            // Matches four digits, a dash and six digits, as in 1234-567890; matches are returned
            // in page order and may repeat.
            Regex regex = new Regex(@"\d{4}-\d{6}");
            foreach (Match m in regex.Matches(sb.ToString()))
            {
                yield return m.Groups[0].Value;
            }
        }

        /// <summary>
        /// Replaces s_Articles with a new table; a missing file leaves it empty.
        /// </summary>
        public static void ReadArticles(string csvFile)
        {
            Dictionary<string, CSVArticle> dict = new Dictionary<string, CSVArticle>();
            if (File.Exists(csvFile))
            {
                using (StreamReader s = new StreamReader(csvFile))
                {
                    var config = new CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
                    {
                        Delimiter = ";",
                        HasHeaderRecord = true
                    };

                    using (var c = new CsvHelper.CsvReader(s, config))
                    {
                        // The first Read positions on the header row, which ReadHeader then maps
                        // to the Artikelnummer, Bezeichnung and Lizenzen columns.
                        if (c.Read())
                        {
                            c.ReadHeader();
                            foreach (var a in c.GetRecords<CSVArticle>())
                            {
                                // Rows with a blank article number are skipped; a number that
                                // repeats after trimming makes Add throw.
                                if (a.Artikelnummer.Trim().Length > 0)
                                {
                                    // The result is discarded; parsing each row here makes a bad
                                    // license entry throw while loading rather than later.
                                    a.GetLicenses();
                                    dict.Add(a.Artikelnummer.Trim(), a);
                                }
                            }
                        }
                        else
                            throw new ArgumentException("Couldn't read CSV Header");
                    }
                }
            }
            s_Articles = dict;
        }

        /// <summary>
        /// Merges the licenses of all known articles; unknown numbers are ignored, and when a
        /// license appears twice the later expiry date wins.
        /// </summary>
        public static Dictionary<Licenses, DateTime> GetLicenses(IEnumerable<string> articles)
        {
            Dictionary<Licenses, DateTime> result = new Dictionary<Licenses, DateTime>();
            foreach (string a in articles)
            {
                if (s_Articles.ContainsKey(a))
                {
                    foreach (var lic in s_Articles[a].GetLicenses())
                    {
                        if (result.ContainsKey(lic.Key))
                        {
                            if (result[lic.Key] < lic.Value)
                            {
                                result[lic.Key] = lic.Value;
                            }
                        }
                        else
                        {
                            result.Add(lic.Key, lic.Value);
                        }
                    }
                }
            }
            return result;
        }

        private static Dictionary<string, CSVArticle> s_Articles = new Dictionary<string, CSVArticle>();

        public string Artikelnummer { get; set; }
        public string Bezeichnung { get; set; }
        public string Lizenzen { get; set; }

        /// <summary>
        /// Parses entries such as "Name(30)", separated by commas, into license and expiry date.
        /// </summary>
        private Dictionary<Licenses, DateTime> GetLicenses()
        {
            Dictionary<Licenses, DateTime> result = new Dictionary<Licenses, DateTime>();
            
            string[] lics = Lizenzen.Split(',');
            foreach (string lic in lics)
            {
                string[] s1 = lic.Split('(');
                string name = s1[0].Trim();
                if (name.Length > 0)
                {
                    // int.MaxValue marks an entry with no bracket, which means no time limit.
                    int value = int.MaxValue;
                    Licenses l;
                    if (s1.Length > 1)
                    {
                        // Only the text between "(" and the next ")" is parsed; anything that is
                        // not an integer throws.
                        if (int.TryParse(s1[1].Split(')')[0].Trim(), out int v))
                        {
                            value = v;
                        }
                        else
                        {
                            throw new InvalidOperationException("Bad limited license: " + lic);
                        }
                    }
                    if (EnumExtensions.FromDescription(name, out l))
                    {
                        // No limit gives DateTime.MaxValue; a positive count gives today plus that
                        // many days, so 30 gives the date 30 days from now; zero or a negative
                        // count gives DateTime.MinValue.
                        DateTime val = value == int.MaxValue ? DateTime.MaxValue.Date : (value > 0 ? DateTime.Now.AddDays(value).Date : DateTime.MinValue.Date);
                        // A license named twice in one entry makes Add throw.
                        result.Add(l, val);
                    }
                    else
                    {
                        // Names containing "?" are skipped silently instead of throwing.
                        if (!s1[0].Trim().Contains("?"))
                        {
                            throw new InvalidOperationException("Unknown license: " + s1[0].Trim());
                        }
                    }
                }
            }
            return result;
        }
    }
}
