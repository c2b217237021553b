/*
 * A null-object layer that reports itself unavailable, disabled, invisible and unnamed, with no
 * parent and no children. It discards any Enabled assignment and never raises PropertyChanged.
 */
using System.ComponentModel;

namespace JalbeNix.PdfValidation.PdfHandling
{
    internal class EmptyLayer : IPdfLayerComposit
    {
        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        public bool Available { get => false; }

        public bool Enabled { get => false; set => _ = value; }

        public string Name { get => ""; }

        public IPdfLayerComposit Parent { get => null; }

        public bool Visible { get => false; }

        public IPdfLayerComposit[] GetChildren()
            => new IPdfLayerComposit[0];

        public bool HasChildren()
            => false;
    }
}
