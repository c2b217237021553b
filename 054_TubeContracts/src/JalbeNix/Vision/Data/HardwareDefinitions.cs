/*
 * Registry of hardware entries keyed by their constant. AddElement fills the dictionary, and
 * DisplayNames builds a new array of names from it on every read.
 */
using System.Collections.Generic;

namespace JalbeNix.Vision.Data
{
    public class HardwareDefinitions
    {
        private static string[] GetHardwareDefinitionDisplayNames(HardwareDefinitions definitions)
        {
            List<string> displayNames = new List<string>();
            foreach (var pair in definitions.Elements)
            {
                displayNames.Add(pair.Value.DisplayName);
            }

            return displayNames.ToArray();
        }

        public void AddElement(HardwareDefinitionEntry element)
        {
            // Dictionary.Add throws ArgumentException when an entry with the same constant is
            // already present.
            Elements.Add(element.HardwareConstant, element);
        }

        public Dictionary<int, HardwareDefinitionEntry> Elements { get; private set; } = new Dictionary<int, HardwareDefinitionEntry>();
        public string[] DisplayNames { get { return GetHardwareDefinitionDisplayNames(this); } }
    }
}
