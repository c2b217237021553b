/*
 * Builds the tree branch for one loaded PDF document. Its header is the file name and title. Below
 * it go a layer subtree when layers exist, an all-separations node holding the document's
 * separations, and an expanded Pages node with one item per page listing that page's separations.
 * Setting IsReadOnly walks every descendant and sets any IsReadOnly property it finds through
 * reflection, so each child item type decides what read-only means for itself.
 */
using System.Windows.Controls;
using System.Reflection;
using JalbeNix.PdfValidation.PdfHandling;
using System.IO;
using JalbeNix.PdfValidation.Resources;

namespace JalbeNix.PdfValidation.UI.TreeView
{
    public class TreeItemDocument : TreeViewItemFormat
    {
        private bool isReadOnly;
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                isReadOnly = value;
                SetReadOnly(this, value);
            }
        }

        public PdfDocument Document { get; private set; }

        public TreeItemDocument() : base()
        {
        }

        public TreeItemDocument(PdfDocument doc) : this()
        {
            Document = doc;
            Header = Path.GetFileName(doc.FileName)+": " + Document.Title;
            if (doc.Layers.HasChildren())
                AddLayers(this, doc.Layers);

            var b = new TreeItemPdfElement(Translations.ALL_SEPARATIONS);
            Items.Add(b);
            AddSeparations(b, doc.Separations.GetDocumentSeparations());

            var pages = new TreeViewItemFormat() { Header = Translations.PAGES, IsExpanded=true };
            this.IsExpanded = true;
            Items.Add(pages);
            AddPages(pages, doc);
        }

        /// <summary>
        /// Recursive, depth first. On the first call the parent is this document item, so the top
        /// layer gets a null ParentLayer. Deeper calls pass the layer item, which links parent and
        /// child.
        /// </summary>
        static void AddLayers(TreeViewItem parent, IPdfLayerComposit layer)
        {
            var item = new TreeItemLayer(layer, parent as TreeItemLayer);
            parent.Items.Add(item);

            foreach (var child in layer.GetChildren())
            {
                AddLayers(item, child);
            }
        }

        void AddSeparations(TreeViewItem parent, PdfSeparation[] separations)
        {
            // The die cut, when present, is listed ahead of the separations, both under the
            // all-separations node and under every page.
            if (Document.DieCut != null)
            {
                TreeItemPdfElement item = new TreeItemPdfElement(Document.DieCut);
                parent.Items.Add(item);
            }

            foreach (var sep in separations)
            {
                TreeItemPdfElement item = new TreeItemPdfElement(sep);
                parent.Items.Add(item);
            }
        }

        void AddPages(TreeViewItem parent, PdfDocument doc)
        {
            for (int i = 0; i < doc.Pages.Length; ++i)
            {
                var item = new TreeItemPage(doc.Pages[i]);
                parent.Items.Add(item);
                // Page i gets the separations the document reports for index i, so Pages and the
                // separation lists must share the same indexing.
                AddSeparations(item, doc.Separations.GetPageSeparations(i));
            }
        }

        void SetReadOnly(TreeViewItem item, bool value)
        {
            // The document item itself is skipped. Its own IsReadOnly setter calls this method, so
            // setting it through reflection would recurse without end.
            if (!(item is TreeItemDocument))
                SetReadOnlySingle(item, value);
            foreach (var c in item.Items)
                SetReadOnly(c as TreeViewItem, value);
        }

        void SetReadOnlySingle(object item, bool value)
        {
            // Items whose type has no IsReadOnly property, such as the plain Pages node, are left
            // unchanged.
            PropertyInfo pi = item.GetType().GetProperty("IsReadOnly");
            if (pi != null)
                pi.SetValue(item, value);
        }
    }
}
