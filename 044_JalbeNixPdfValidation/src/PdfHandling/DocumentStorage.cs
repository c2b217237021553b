/*
 * Holds a snapshot of a PdfDocument's layer, separation and die-cut state. The snapshot can be
 * copied from another storage and written back to a document. The constructor reads the state from
 * a document, Set copies it from another DocumentStorage, and Apply pushes it onto a document.
 * Only DieCutEnabled raises PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalbeNix.PdfValidation.PdfHandling
{
    public class DocumentStorage : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty handler so that NotifyPropertyChange can invoke it without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        public LayerStorage Layers;

        public SeparationStorage Separations;

        private bool m_dieCutEnabled;
        public bool DieCutEnabled
        {
            get { return m_dieCutEnabled; }
            set { if (value != m_dieCutEnabled) { m_dieCutEnabled = value; NotifyPropertyChange(); } }
        }

        protected void NotifyPropertyChange([CallerMemberName] string propertyName = "")
            => PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        public DocumentStorage(PdfDocument doc)
        {
            Layers = new LayerStorage(doc.Layers);
            Separations = new SeparationStorage(doc.Separations);
            DieCutEnabled = doc.DieCut.Enabled;
        }
        
        /// <summary>
        /// Any argument that is not a DocumentStorage, including null, is ignored. DieCutEnabled
        /// goes through its setter, so an actual change raises PropertyChanged.
        /// </summary>
        protected void Set(object other)
        {
            switch (other)
            {
                case DocumentStorage doc:
                    {
                        Layers = doc.Layers;
                        Separations = doc.Separations;
                        DieCutEnabled = doc.DieCutEnabled;
                    }
                    break;
            }
        }

        /// <summary>
        /// Leaves Layers and Separations null; Apply skips both when they are null.
        /// </summary>
        public DocumentStorage() { }

        public void Apply(PdfDocument doc, StorageApplicationType type)
        {
            // Rendering is switched off before the layers and separations change. It is set to
            // true at the end whatever its value was before.
            doc.RenderingEnabled = false;
            Layers?.Apply(doc.Layers, type);

            Separations?.Apply(doc.Separations, type);
            doc.DieCut.Enabled = DieCutEnabled;
            doc.RenderingEnabled = true;
        }
    }
}
