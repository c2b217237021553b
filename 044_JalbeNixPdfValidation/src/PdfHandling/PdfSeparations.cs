/*
 * Lists the colour separations of a PDF and tracks which are switched on. The document-wide list
 * is built once from the library's colour definitions, with one PdfSeparation per distinct name.
 * Page queries return those same instances, so switching a separation on or off anywhere changes
 * it everywhere. The enabled and disabled name lists are read from that shared state.
 */
using Apitron.PDF.Kit;
using Apitron.PDF.Kit.FixedLayout;
using Apitron.PDF.Kit.FixedLayout.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace JalbeNix.PdfValidation.PdfHandling
{
    /// <summary>
    /// Two separations are equal when their names match; List.Contains below relies on this
    /// comparison.
    /// </summary>
    public class PdfSeparation : IEquatable<PdfSeparation>, IPdfElement
    {
        bool enabled;
        public string Name { get; private set; }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Enabled)));

            }
        }

        public bool Available
        {
            get
            {
                return true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        public PdfSeparation(string name)
        {
            Name = name;
            // New separations start enabled.
            enabled = true;
        }

        public bool Equals(PdfSeparation other)
        {
            return this.Name == other.Name;
        }
    }

    class PdfSeparations : IPdfSeparations
    {
        FixedDocument document;

        List<PdfSeparation> separations = new List<PdfSeparation>();

        public PdfSeparations(FixedDocument document)
        {
            this.document = document;

            var names = ApitronExtensions.GetColorDefinitions(document);

            // The set drops repeated names, and the rest is sorted with the default string
            // comparer, so the list is in alphabetical order.
            var nameSet = new HashSet<string>(names);
            foreach (var name in nameSet.OrderBy(x => x))
            {
                var sep = new PdfSeparation(name);
                if (!separations.Contains(sep))
                {
                    separations.Add(sep);
                }
            }
        }

        public PdfSeparation[] GetDocumentSeparations()
        {
            return this.separations.OrderBy(x => x.Name).ToArray();
        }

        public PdfSeparation[] GetPageSeparations(int page)
        {
            var retVal = new List<PdfSeparation>();
            // Names are gathered per page but resolved against the document list, so a name
            // missing from that list comes back as a null entry.
            var names = ApitronExtensions.GetColorDefinitions(document, page);
            foreach (var name in new HashSet<string>(names).OrderBy(x => x))
            {
                retVal.Add(this[name]);
            }
            return retVal.ToArray();
        }

        public PdfSeparation this[string name]
        {
            get
            {
                return separations.Find(x => x.Name == name);
            }
        }


        public string[] EnabledSeparationNames
        {
            get
            {
                // The enabled and disabled name lists split the separations between them, and each
                // is returned sorted.
                return separations.Where(x => x.Enabled).OrderBy(x => x.Name).Select(x => x.Name).ToArray();
            }
        }

        public string[] DisabledSeparationNames
        {
            get
            {
                return separations.Where(x => !x.Enabled).OrderBy(x => x.Name).Select(x => x.Name).ToArray();
            }
        }
    }
}
