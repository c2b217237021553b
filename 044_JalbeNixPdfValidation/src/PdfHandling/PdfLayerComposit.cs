/*
 * IPdfElement is a named item that raises change notifications, with Enabled as its only settable
 * member. IPdfLayerComposit arranges these items as a tree with a parent and children.
 * IPdfSeparations looks up separations by document, by page or by name.
 */
using System.ComponentModel;

namespace JalbeNix.PdfValidation.PdfHandling
{
    public interface IPdfElement : INotifyPropertyChanged
    {
        bool Available { get; }
        bool Enabled { get; set; }
        string Name { get; }
    }

    public interface IPdfLayerComposit : IPdfElement
    {
        bool Visible { get; }
        IPdfLayerComposit Parent { get; }
        bool HasChildren();
        IPdfLayerComposit[] GetChildren();
    }

    public interface IPdfSeparations
    {
        PdfSeparation[] GetDocumentSeparations();

        PdfSeparation[] GetPageSeparations(int page);

        PdfSeparation this[string name] { get; }

        string[] EnabledSeparationNames { get; }

        string[] DisabledSeparationNames { get; }
    }
}
