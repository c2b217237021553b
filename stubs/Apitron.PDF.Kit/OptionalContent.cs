// Stand-in for Apitron PDF Kit (not served): optional content groups (layers) and the default
// configuration with its ON/OFF lists and display order (ISO 32000-1, 8.11).
using System.Collections.Generic;
using System.Linq;

namespace Apitron.PDF.Kit.FixedLayout.OptionalContent
{
    public enum OptionalContentGroupState
    {
        ON,
        OFF,
        UNCHANGED
    }

    public enum OrderEntryType
    {
        Item,
        Tree
    }

    /// <summary>
    /// An entry of a configuration's order: a group or a (named) list of entries.
    /// </summary>
    public abstract class OrderEntry
    {
        public abstract OrderEntryType EntryType { get; }
    }

    public class OptionalContentGroup : OrderEntry
    {
        public override OrderEntryType EntryType => OrderEntryType.Item;

        public string Name { get; set; }

        public OptionalContentUsage Usage { get; set; } = new OptionalContentUsage();
    }

    public class OptionalContentGroupTree : OrderEntry
    {
        public override OrderEntryType EntryType => OrderEntryType.Tree;

        /// <summary>The label of a nested list, or null.</summary>
        public string Name { get; set; }

        public IList<OrderEntry> Entries { get; } = new List<OrderEntry>();
    }

    /// <summary>
    /// The usage dictionary of a group; unset states are null.
    /// </summary>
    public class OptionalContentUsage
    {
        public string Creator { get; set; }

        public string CreatorSubtype { get; set; }

        public OptionalContentGroupState? ExportState { get; set; }

        public string Lang { get; set; }

        public string PageElementSubtype { get; set; }

        public bool? PreferredLang { get; set; }

        public OptionalContentGroupState? PrintState { get; set; }

        public string PrintSubtype { get; set; }

        public string[] UserNames { get; set; }

        public string UserType { get; set; }

        public OptionalContentGroupState? ViewState { get; set; }

        /// <summary>Minimum and maximum magnification, 0 and infinity unless set.</summary>
        public double[] Zoom { get; set; } = { 0, double.PositiveInfinity };
    }

    public class OptionalContentConfiguration
    {
        public string Name { get; set; }

        public IList<OptionalContentGroup> OnGroups { get; } = new List<OptionalContentGroup>();

        public IList<OptionalContentGroup> OffGroups { get; } = new List<OptionalContentGroup>();

        public OptionalContentGroupTree Order { get; set; }
    }

    public class OptionalContentProperties
    {
        internal OptionalContentProperties(PdfFile file, Dictionary<string, object> properties)
        {
            // One instance per group object, so order entries and ON/OFF lists share it.
            var groups = new Dictionary<object, OptionalContentGroup>();
            OptionalContentGroup GroupOf(object value)
            {
                var key = value is PdfRef reference ? (object)reference.Number : file.Resolve(value);
                if (key == null)
                    return null;
                if (!groups.TryGetValue(key, out var group))
                {
                    var dictionary = file.Resolve(value) as Dictionary<string, object>;
                    if (dictionary == null)
                        return null;
                    group = new OptionalContentGroup { Name = (file.Get(dictionary, "Name") as PdfString)?.Text };
                    ReadUsage(file, file.GetDictionary(dictionary, "Usage"), group.Usage);
                    groups[key] = group;
                }
                return group;
            }

            Groups = ((file.Get(properties, "OCGs") as List<object>) ?? new List<object>()).Select(GroupOf).Where(g => g != null).ToArray();

            var d = file.GetDictionary(properties, "D");
            if (d != null)
            {
                DefaultConfig = new OptionalContentConfiguration { Name = (file.Get(d, "Name") as PdfString)?.Text };
                foreach (var on in (file.Get(d, "ON") as List<object>) ?? new List<object>())
                    if (GroupOf(on) is OptionalContentGroup group)
                        DefaultConfig.OnGroups.Add(group);
                foreach (var off in (file.Get(d, "OFF") as List<object>) ?? new List<object>())
                    if (GroupOf(off) is OptionalContentGroup group)
                        DefaultConfig.OffGroups.Add(group);
                if (file.Get(d, "Order") is List<object> order)
                    DefaultConfig.Order = ReadTree(file, order, GroupOf, 0);
            }
        }

        public IEnumerable<OptionalContentGroup> Groups { get; }

        public OptionalContentConfiguration DefaultConfig { get; }

        /// <summary>
        /// An order array lists groups and nested arrays; a nested array that starts with a text
        /// string is a labelled list.
        /// </summary>
        private static OptionalContentGroupTree ReadTree(PdfFile file, List<object> array, System.Func<object, OptionalContentGroup> groupOf, int depth)
        {
            var tree = new OptionalContentGroupTree();
            for (var i = 0; i < array.Count; i++)
            {
                var value = file.Resolve(array[i]);
                if (i == 0 && value is PdfString label)
                    tree.Name = label.Text;
                else if (value is List<object> nested && depth < 32)
                    tree.Entries.Add(ReadTree(file, nested, groupOf, depth + 1));
                else if (groupOf(array[i]) is OptionalContentGroup group)
                    tree.Entries.Add(group);
            }
            return tree;
        }

        private static void ReadUsage(PdfFile file, Dictionary<string, object> usage, OptionalContentUsage target)
        {
            if (usage == null)
                return;
            OptionalContentGroupState? State(string category, string key) =>
                (file.Get(file.GetDictionary(usage, category), key) as PdfName)?.Value switch
                {
                    "ON" => OptionalContentGroupState.ON,
                    "OFF" => OptionalContentGroupState.OFF,
                    _ => (OptionalContentGroupState?)null
                };
            string Text(string category, string key) =>
                (file.Get(file.GetDictionary(usage, category), key) as PdfString)?.Text ?? (file.Get(file.GetDictionary(usage, category), key) as PdfName)?.Value;

            target.ViewState = State("View", "ViewState");
            target.PrintState = State("Print", "PrintState");
            target.ExportState = State("Export", "ExportState");
            target.PrintSubtype = Text("Print", "Subtype");
            target.Lang = Text("Language", "Lang");
            target.PreferredLang = (file.Get(file.GetDictionary(usage, "Language"), "Preferred") as PdfName)?.Value == "ON" ? true : (bool?)null;
            target.Creator = Text("CreatorInfo", "Creator");
            target.CreatorSubtype = Text("CreatorInfo", "Subtype");
            target.PageElementSubtype = Text("PageElement", "Subtype");
            target.UserType = Text("User", "Type");
            var names = file.Get(file.GetDictionary(usage, "User"), "Name");
            if (names is PdfString single)
                target.UserNames = new[] { single.Text };
            else if (names is List<object> list)
                target.UserNames = list.Select(n => (file.Resolve(n) as PdfString)?.Text).ToArray();
            var zoom = file.GetDictionary(usage, "Zoom");
            if (zoom != null)
                target.Zoom = new[] { file.Get(zoom, "min") as double? ?? 0, file.Get(zoom, "max") as double? ?? double.PositiveInfinity };
        }
    }
}
