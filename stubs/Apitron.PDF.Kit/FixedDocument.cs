// Stand-in for Apitron PDF Kit (not served): the document, its pages and the page renderer.
// Rendering is a plain stand-in: a bitmap of the page's size filled with the background colour,
// with none of the page content drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Apitron.PDF.Kit.FixedLayout;
using Apitron.PDF.Kit.FixedLayout.OptionalContent;
using Apitron.PDF.Kit.FixedLayout.Resources;
using Apitron.PDF.Rasterizer.Configuration;
using Apitron.PDF.Rasterizer.ErrorHandling;

namespace Apitron.PDF.Kit
{
    public class FixedDocument : IDisposable
    {
        private readonly PdfFile file;

        /// <summary>
        /// Reads the whole stream; the stream stays the caller's.
        /// </summary>
        public FixedDocument(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                file = new PdfFile(copy.ToArray());
            }
            ResourceManager = new ResourceManager(file);
            var catalog = file.GetDictionary(file.Trailer, "Root") ?? throw new FormatException("PDF has no document catalog");
            var pages = new List<Page>();
            CollectPages(file.GetDictionary(catalog, "Pages"), null, new HashSet<Dictionary<string, object>>(), pages);
            Pages = new PageCollection(pages);
            var ocProperties = file.GetDictionary(catalog, "OCProperties");
            if (ocProperties != null)
                OCProperties = new OptionalContentProperties(file, ocProperties);
            Catalog = catalog;
        }

        internal Dictionary<string, object> Catalog { get; }

        internal PdfFile File => file;

        public PageCollection Pages { get; }

        public ResourceManager ResourceManager { get; }

        public OptionalContentProperties OCProperties { get; }

        /// <summary>
        /// The document information dictionary's title, or null.
        /// </summary>
        public string Title => (file.Get(file.GetDictionary(file.Trailer, "Info"), "Title") as PdfString)?.Text;

        /// <summary>
        /// The catalog's XMP metadata stream, decoded, or null when there is none.
        /// </summary>
        public byte[] GetMetadata()
        {
            return (file.Get(Catalog, "Metadata") as PdfStream)?.Decode();
        }

        /// <summary>
        /// Writes the document as it was read; changes made to the loaded objects are not written.
        /// </summary>
        public void Save(Stream stream)
        {
            stream.Write(file.Data, 0, file.Data.Length);
        }

        public void Dispose()
        {
        }

        private void CollectPages(Dictionary<string, object> node, Dictionary<string, object> inherited,
            HashSet<Dictionary<string, object>> visited, List<Page> pages)
        {
            if (node == null || !visited.Add(node))
                return;
            // Resources, boxes and rotation are inherited from the page tree (ISO 32000-1, 7.7.3.4).
            var attributes = inherited != null ? new Dictionary<string, object>(inherited) : new Dictionary<string, object>();
            foreach (var key in new[] { "Resources", "MediaBox", "CropBox", "Rotate" })
                if (node.ContainsKey(key))
                    attributes[key] = node[key];
            if (file.Get(node, "Kids") is List<object> kids)
            {
                foreach (var kid in kids)
                    CollectPages(file.Resolve(kid) as Dictionary<string, object>, attributes, visited, pages);
            }
            else
            {
                pages.Add(new Page(this, pages.Count, attributes));
            }
        }
    }

    public class PageCollection : IEnumerable<Page>
    {
        private readonly List<Page> pages;

        internal PageCollection(List<Page> pages)
        {
            this.pages = pages;
        }

        public int Count => pages.Count;

        public Page this[int index] => pages[index];

        public IEnumerator<Page> GetEnumerator() => pages.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class RenderingExtensions
    {
        /// <summary>
        /// Stand-in renderer: a 32 bit bitmap as large as the media box at the given resolution
        /// (a quarter turn of /Rotate swaps width and height), filled with the background colour.
        /// </summary>
        public static Bitmap Render(this Page page, Configuration.Resolution resolution, RenderingSettings settings, IErrorLogger errorLogger = null)
        {
            var width = page.Boundary.MediaBox.Width * resolution.HorizontalResolution / 72;
            var height = page.Boundary.MediaBox.Height * resolution.VerticalResolution / 72;
            if (page.Rotate % 180 != 0)
            {
                var w = width;
                width = height;
                height = w;
            }
            var bitmap = new Bitmap(Math.Max(1, (int)Math.Round(width)), Math.Max(1, (int)Math.Round(height)), PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.FromArgb(unchecked((int)settings.BackgroundColor)));
            }
            return bitmap;
        }
    }
}

namespace Apitron.PDF.Kit.Configuration
{
    /// <summary>
    /// Output resolution in dots per inch.
    /// </summary>
    public class Resolution
    {
        public Resolution(double horizontalResolution, double verticalResolution)
        {
            HorizontalResolution = horizontalResolution;
            VerticalResolution = verticalResolution;
        }

        public double HorizontalResolution { get; }

        public double VerticalResolution { get; }
    }
}
