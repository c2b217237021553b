/*
 * Holds an optional die-cut document and an Enabled switch, and raises property-change
 * notifications so listeners can redraw. Available and Name are both derived from DieCut, so
 * assigning a different document also announces them.
 */
using System.ComponentModel;

namespace JalbeNix.PdfValidation.PdfHandling
{
    public class PdfDieCut : IPdfElement, INotifyPropertyChanged
    {
        private bool m_Enabled;
        private PdfDocument m_DieCut;

        /// <summary>
        /// The empty delegate means the event can be raised without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public PdfDocument DieCut
        {
            get { return m_DieCut; }
            set
            {
                // Assigning the same document raises nothing.
                if (m_DieCut != value)
                {
                    m_DieCut = value;

                    PropertyChanged(this, new PropertyChangedEventArgs("DieCut"));
                    PropertyChanged(this, new PropertyChangedEventArgs("Available"));
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public bool Enabled
        {
            get { return m_Enabled; }
            set
            {
                // Unlike DieCut, this raises Enabled on every set, even when the value is
                // unchanged.
                m_Enabled = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Enabled"));
            }
        }
        public bool Available
        {
            get { return m_DieCut != null; }
        }
        public string Name
        {
            // Returns an empty string when no document is set.
            get { return DieCut != null ? "DieCut: " + DieCut.pdfDocument.Title : string.Empty; }
        }
    }
}
