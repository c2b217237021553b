// Stand-in for Apitron PDF Kit (not served): colour space and XObject resources, looked up by ID.
using System.Collections.Generic;
using System.Linq;
using Apitron.PDF.Kit.FixedLayout;
using Apitron.PDF.Kit.FixedLayout.ContentElements;
using Apitron.PDF.Kit.FixedLayout.Resources.ColorSpaces;
using Apitron.PDF.Kit.FixedLayout.Resources.ColorSpaces.Special;
using Apitron.PDF.Kit.FixedLayout.Resources.XObjects;

namespace Apitron.PDF.Kit.FixedLayout.Resources
{
    public enum ResourceType
    {
        ColorSpace,
        XObject
    }

    public class Resource
    {
        internal Resource(string id, ResourceType resourceType)
        {
            ID = id;
            ResourceType = resourceType;
        }

        public string ID { get; }

        public ResourceType ResourceType { get; }
    }

    public class ResourceManager
    {
        private readonly PdfFile file;
        private readonly Dictionary<string, Resource> resources = new Dictionary<string, Resource>();

        internal ResourceManager(PdfFile file)
        {
            this.file = file;
        }

        /// <summary>
        /// The resource with that ID, or null.
        /// </summary>
        public Resource GetResource(string id)
        {
            return id != null && resources.TryGetValue(id, out var resource) ? resource : null;
        }

        /// <summary>
        /// Registers the colour spaces and XObjects of a resource dictionary and returns their IDs.
        /// An indirect object keeps one ID ("n g R") wherever it is used; a direct one is named
        /// after its owner, category and key.
        /// </summary>
        internal IEnumerable<string> Register(Dictionary<string, object> resourceDictionary, string scope)
        {
            var ids = new List<string>();
            foreach (var category in new[] { "ColorSpace", "XObject" })
            {
                var entries = file.GetDictionary(resourceDictionary, category);
                if (entries == null)
                    continue;
                foreach (var entry in entries)
                {
                    var id = entry.Value is PdfRef reference ? reference.ToString() : scope + "/" + category + "/" + entry.Key;
                    ids.Add(id);
                    if (!resources.ContainsKey(id))
                        resources[id] = category == "ColorSpace" ? CreateColorSpace(id, file.Resolve(entry.Value)) : CreateXObject(id, file.Resolve(entry.Value));
                }
            }
            return ids;
        }

        private Resource CreateColorSpace(string id, object value)
        {
            // [/Separation name alternate tint] or [/DeviceN [names] alternate tint ...] (ISO 32000-1, 8.6.6).
            if (value is List<object> array && array.Count > 1)
            {
                switch ((file.Resolve(array[0]) as PdfName)?.Value)
                {
                    case "Separation":
                        return new SeparationColorSpace(id, (file.Resolve(array[1]) as PdfName)?.Value);
                    case "DeviceN":
                        var names = file.Resolve(array[1]) as List<object> ?? new List<object>();
                        return new DeviceNColorSpace(id, names.Select(n => (file.Resolve(n) as PdfName)?.Value).ToArray());
                }
            }
            return new ColorSpace(id);
        }

        private Resource CreateXObject(string id, object value)
        {
            var stream = value as PdfStream;
            if ((file.Get(stream?.Dictionary, "Subtype") as PdfName)?.Value == "Form")
                return new FixedContent(id, () => Register(file.GetDictionary(stream.Dictionary, "Resources"), id));
            return new Resource(id, ResourceType.XObject);
        }
    }

    /// <summary>
    /// A shading's colour space, by resource ID.
    /// </summary>
    public class Shading
    {
        public string ColorSpaceResourceID { get; internal set; }
    }
}

namespace Apitron.PDF.Kit.FixedLayout.Resources.ColorSpaces
{
    public class ColorSpace : Resource
    {
        internal ColorSpace(string id) : base(id, ResourceType.ColorSpace)
        {
        }
    }
}

namespace Apitron.PDF.Kit.FixedLayout.Resources.ColorSpaces.Special
{
    public class SeparationColorSpace : ColorSpace
    {
        internal SeparationColorSpace(string id, string colorantName) : base(id)
        {
            ColorantName = colorantName;
        }

        public string ColorantName { get; }
    }

    public class DeviceNColorSpace : ColorSpace
    {
        internal DeviceNColorSpace(string id, string[] colorantNames) : base(id)
        {
            ColorantNames = colorantNames;
        }

        public string[] ColorantNames { get; }
    }
}

namespace Apitron.PDF.Kit.FixedLayout.Resources.XObjects
{
    /// <summary>
    /// A form XObject: content with resources of its own.
    /// </summary>
    public class FixedContent : Resource
    {
        private readonly System.Func<IEnumerable<string>> registerResources;
        private ResourceContainer resources;

        internal FixedContent(string id, System.Func<IEnumerable<string>> registerResources) : base(id, ResourceType.XObject)
        {
            this.registerResources = registerResources;
        }

        /// <summary>
        /// Registered on first use, so a form that names itself does not recurse here.
        /// </summary>
        public ResourceContainer Resources => resources ?? (resources = new ResourceContainer(registerResources()));

        /// <summary>
        /// Stand-in: the form's content is not parsed, so no elements are listed.
        /// </summary>
        public IContentElementsEnumerator Elements { get; } = new ContentElementsEnumerator();
    }
}
