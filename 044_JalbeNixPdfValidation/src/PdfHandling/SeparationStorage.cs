/*
 * Records which separation names were enabled and which were disabled, and later reapplies that
 * choice to a document's separations by name; StorageApplicationType decides what happens to
 * separations that neither list names.
 */
using System.Collections.Generic;

namespace JalbeNix.PdfValidation.PdfHandling
{
    public class SeparationStorage
    {
        public string[] Enabled;
        public string[] Disabled;

        public SeparationStorage(IPdfSeparations seps)
        {
            this.Enabled = seps.EnabledSeparationNames;
            this.Disabled = seps.DisabledSeparationNames;
        }

        /// <summary>
        /// Leaves Enabled and Disabled null, and both must be assigned before Apply, whose loops
        /// read them.
        /// </summary>
        public SeparationStorage()
        {
        }

        /// <summary>
        /// Removes and returns only the first separation with the given name, or null if none, so
        /// each document separation is matched at most once.
        /// </summary>
        private static PdfSeparation Remove(List<PdfSeparation> list, string name)
        {
            for (int i = 0, n = list.Count; i < n; i++)
            {
                if (list[i].Name == name)
                {
                    PdfSeparation sep = list[i];
                    list.RemoveAt(i);
                    return sep;
                }
            }

            return null;
        }

        public void Apply(IPdfSeparations seps, StorageApplicationType type)
        {
            List<PdfSeparation> unknown = new List<PdfSeparation>(seps.GetDocumentSeparations());

            // Enabled names are matched first, so a name listed in both arrays enables the
            // separation, and the later Disabled pass finds nothing left to remove.
            foreach (string e in Enabled)
            {
                PdfSeparation found = Remove(unknown, e);
                if (found != null)
                {
                    found.Enabled = true;
                }
            }
            foreach (string d in Disabled)
            {
                PdfSeparation found = Remove(unknown, d);
                if (found != null)
                {
                    found.Enabled = false;
                }
            }

            // Separations that no stored name claimed are set by type; UnknownAsIs and any other
            // value keep their current state.
            foreach (PdfSeparation sep in unknown)
            {
                switch (type)
                {
                    case StorageApplicationType.UnknownDisabled:
                        sep.Enabled = false;
                        break;
                    case StorageApplicationType.UnknownEnabled:
                        sep.Enabled = true;
                        break;
                    case StorageApplicationType.UnknownAsIs:
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
