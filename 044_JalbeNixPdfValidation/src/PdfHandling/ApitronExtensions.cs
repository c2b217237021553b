/*
 * Collects the names of the color spaces a PDF uses, either for one page or for the whole
 * document. GetColorDefinitions passes each page's resource IDs to ParseResources. ParseResources
 * looks each ID up in the document's ResourceManager, turns color-space resources into a name
 * through GetColorDefinition, and recurses into the resources of FixedContent XObjects. One list
 * of visited IDs is shared across all pages and recursion levels, so each resource ID is read at
 * most once. Both overloads then append the fixed CMYK entry and return the names sorted.
 */
using Apitron.PDF.Kit.FixedLayout.Resources;
using Apitron.PDF.Kit.FixedLayout.Resources.ColorSpaces;
using Apitron.PDF.Kit.FixedLayout.Resources.ColorSpaces.Special;
using Apitron.PDF.Kit.FixedLayout.Resources.XObjects;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace JalbeNix.PdfValidation.PdfHandling
{
    /// <summary>
    /// Provides some extensions methods for types of Apitron.PDF.Kit
    /// </summary>
    public static class ApitronExtensions
    {
        /// <summary>
        /// Appended to every result of GetColorDefinitions, even when the document has no
        /// Separation or DeviceN color space.
        /// </summary>
        public const string DefaultLayerName = "CMYK";

        /// <summary>
        /// Extends the Resource object with the Colorantname property
        /// </summary>
        /// <param name="resource">the resource object</param>
        /// <returns>Colorantname of the specefied resource</returns>
        public static string GetColorDefinition(this Resource resource)
        {
            string retVal = string.Empty;
            ColorSpace cs = resource as ColorSpace;
            if (cs != null)
            {
                if (cs is SeparationColorSpace)
                {
                    retVal = (cs as SeparationColorSpace).ColorantName;
                }
                else if (cs is DeviceNColorSpace)
                {
                    DeviceNColorSpace tmp = cs as DeviceNColorSpace;
                    StringBuilder sb = new StringBuilder();
                    foreach (var colorant in tmp.ColorantNames)
                    {
                        sb.Append(colorant + ",");
                    }
                    // The loop leaves a comma after every name, and TrimEnd removes the final one.
                    // A DeviceN space without colorants therefore yields an empty string.
                    retVal = sb.ToString().TrimEnd(',');
                }
            }
            return retVal;
        }

        public static IList<string> GetColorDefinitions(this Apitron.PDF.Kit.FixedDocument document)
        {
            List<string> colors = new List<string>();
            List<string> parsedResources = new List<string>();

            foreach (var p in document.Pages)
            {
                // The same parsedResources list is passed for every page, so a resource ID used on
                // several pages is only read on the first of them.
                ParseResources(colors, parsedResources, p.Resources.IDs, document.ResourceManager);
            }

            colors.Add(DefaultLayerName);
            // Deduplication is by resource ID, not by name, so two color spaces with the same
            // colorant name both appear. The sorted result is returned as an array.
            return colors.OrderBy(x => x).ToArray();
        }

        public static IList<string> GetColorDefinitions(this Apitron.PDF.Kit.FixedDocument document, int page)
        {
            List<string> colors = new List<string>();
            List<string> parsedResources = new List<string>();
            // The page argument goes straight to the Pages indexer, and the same CMYK entry and
            // sorting apply as in the whole-document overload.
            ParseResources(colors, parsedResources, document.Pages[page].Resources.IDs, document.ResourceManager);
            colors.Add(DefaultLayerName);
            return colors.OrderBy(x => x).ToArray();
        }

        private static void ParseResources(List<string> colors, List<string> parsedResources, System.Collections.Generic.IEnumerable<string> resourceIds,
            ResourceManager rm)
        {
            foreach (string resId in resourceIds)
            {
                // The ID is marked before recursing, which also stops endless recursion when
                // XObjects refer to each other.
                if (!parsedResources.Contains(resId))
                {
                    parsedResources.Add(resId);
                    Resource res = rm.GetResource(resId);
                    if (res.ResourceType == ResourceType.ColorSpace)
                    {
                        string colorDef = res.GetColorDefinition();
                        // Color spaces that are neither Separation nor DeviceN produce an empty
                        // name and are dropped here.
                        if (!string.IsNullOrWhiteSpace(colorDef))
                        {
                            colors.Add(colorDef);
                        }
                    }
                    else if (res.ResourceType == ResourceType.XObject)
                    {
                        FixedContent fc = res as FixedContent;
                        if (fc != null)
                        {
                            // Only XObjects that are FixedContent carry their own resources to
                            // walk; other XObjects contribute nothing.
                            ParseResources(colors, parsedResources, fc.Resources.IDs, rm);
                        }
                    }
                }
            }
        }
    }
}
