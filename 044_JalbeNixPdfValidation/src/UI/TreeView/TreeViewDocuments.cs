using System.Collections.Generic;
using System.Windows.Controls;
using JalbeNix.PdfValidation.PdfHandling;

namespace JalbeNix.PdfValidation.UI.TreeView
{
    /// <summary>
    /// Tree of loaded documents; each top-level TreeItemDocument owns one PdfDocument.
    /// </summary>
    public class TreeViewDocuments : System.Windows.Controls.TreeView
    {
        private bool isReadOnly;
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                isReadOnly = value;
                // Only documents present now are updated; documents added later are not set to
                // read-only by this setter.
                foreach (var c in Items)
                {
                    TreeItemDocument doc = c as TreeItemDocument;
                    if (doc != null)
                        doc.IsReadOnly = value;
                }
            }
        }

        public void AddDocument(PdfDocument doc)
        {
            TreeItemDocument item = new TreeItemDocument(doc);
            Items.Add(item);
        }

        /// <summary>
        /// Remove a PdfDocument from the list
        /// </summary>
        /// <param name="doc">Document to remove</param>
        public void RemoveDocument(PdfDocument doc)
        {
            // Iterate backwards so that we can remove elements during iteration while also
            // avoiding any invalidation checks
            for (var i = Items.Count - 1; i >= 0; i--)
            {
                TreeItemDocument item = Items[i] as TreeItemDocument;
                // Documents are matched by file name, not reference, and only the last match found
                // is removed.
                if (item != null && doc.FileName == (item).Document.FileName)
                {
                    Items.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Return a document from the list with a corresponding file name
        /// </summary>
        /// <param name="fileName">File name of the document to search</param>
        public PdfDocument GetDocument(string fileName)
        {
            for (var i = Items.Count - 1; i >= 0; i--)
            {
                TreeItemDocument item = Items[i] as TreeItemDocument;
                // Searching from the end returns the most recently added document when file names
                // repeat.
                if (item != null && fileName == (item).Document.FileName)
                    return (item).Document;
            }
            return null;
        }

        /// <summary>
        /// Return selected PDF document, or null if none selected
        /// </summary>
        public PdfDocument SelectedDocument
        {
            get
            {
                TreeItemDocument doc = GetRoot(SelectedItem as TreeViewItem) as TreeItemDocument;
                return (doc != null)  ? doc.Document : null;
            }
        }

        /// <summary>
        /// Get selected PDF page, or null if no selected item corresponds to a page
        /// </summary>
        public PdfPage SelectedPage
        {
            get
            {
                TreeViewItem tvi = SelectedItem as TreeViewItem;
                // Walks up from the selected node to its page; separations under a page resolve to
                // that page, while nodes outside the pages group give null.
                while (tvi != null && !(tvi is TreeItemPage))
                {
                    tvi = tvi.Parent as TreeViewItem;
                }
                TreeItemPage item = tvi as TreeItemPage;
                return (item != null) ? item.config : null;
            }
        }

        /// <summary>
        /// Select document, if it is in the list.
        /// </summary>
        /// <param name="toSelect">PDF document to select</param>
        public void TrySelectDocument(PdfDocument toSelect)
        {
            // Does nothing when the selected node already belongs to the requested document, so a
            // selected page or separation is kept.
            if ((GetRoot(SelectedItem as TreeViewItem) as TreeItemDocument)?.Document != toSelect)
            {
                foreach (var obj in Items)
                {
                    TreeItemDocument item = obj as TreeItemDocument;
                    if (item != null && item.Document == toSelect)
                    {
                        item.IsSelected = true;
                        return;
                    }
                }
            }
        }

        public PdfDocument[] Documents
        {
            get
            {
                List<PdfDocument> docs = new List<PdfDocument>();
                foreach (var obj in Items)
                {
                    TreeItemDocument item = obj as TreeItemDocument;
                    if (item != null)
                        docs.Add(item.Document);
                }
                return docs.ToArray();
            }
        }

        protected override void OnSelectedItemChanged(System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            // Tag marks the document root that contains the selection, presumably for styling;
            // only roots are tagged, never inner nodes.
            TreeViewItem oldItem = GetRoot(e.OldValue as TreeViewItem);
            TreeViewItem newItem = GetRoot(e.NewValue as TreeViewItem);
            
            if (oldItem != null)
                oldItem.Tag = string.Empty;
            if (newItem != null)
                newItem.Tag = "selected";
            base.OnSelectedItemChanged(e);
        }

        private TreeViewItem GetRoot(TreeViewItem obj)
        {
            // Parent is used rather than the visual tree, so the walk follows the logical item
            // hierarchy built by the document nodes.
            while (obj != null && !(obj is TreeItemDocument))
                obj = obj.Parent as TreeViewItem;
            return obj;
        }
    }
}
