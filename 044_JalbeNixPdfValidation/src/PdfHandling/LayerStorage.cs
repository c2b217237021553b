/*
 * Captures a layer tree's names and enabled flags so they can be replayed onto another tree. The
 * capturing constructor walks GetChildren recursively and builds one LayerStorage per node. Apply
 * matches stored children to live children by name and restores their Enabled flags recursively.
 * Each live layer with no stored match goes to EnableLayer, which, depending on
 * StorageApplicationType, switches its whole subtree on or off or leaves it untouched.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalbeNix.PdfValidation.PdfHandling
{
    public class LayerStorage
    {
        /// <summary>
        /// Leaves Children null, which is why Apply checks Children before looping over it.
        /// </summary>
        public LayerStorage()
        {
           
        }
        /// <summary>
        /// Children always ends up as a non-null array here, and it is empty for a leaf.
        /// </summary>
        public LayerStorage(IPdfLayerComposit layers)
        {
            Name = layers.Name;
            Enabled = layers.Enabled;

            var childList = new List<LayerStorage>();
            foreach (var child in layers.GetChildren())
            {
                var childStorage = new LayerStorage(child);
                childList.Add(childStorage);
            }
            Children = childList.ToArray();
        }

        public LayerStorage[] Children;

        public string Name;

        public bool Enabled;

        /// <summary>
        /// The snapshot applies only when the root names match; otherwise the whole live tree
        /// counts as unknown. Example: stored root "A" with child "B", applied to live "A" with
        /// children "B" and "C": B gets its stored flag, and C goes to EnableLayer.
        /// </summary>
        public void Apply(IPdfLayerComposit layers, StorageApplicationType type)
        {
            if (Name == layers.Name)
            {
                layers.Enabled = Enabled;
                // This is a working copy. Removing each matched child leaves only the live layers
                // the snapshot does not know.
                var childList = new List<IPdfLayerComposit>(layers.GetChildren());

                if (Children != null)
                    foreach (var child in Children)
                    {
                        // Because matches are removed, a second stored child with the same name
                        // pairs with the next live layer of that name.
                        var layer = RemoveLayer(childList, child.Name);
                        if (layer != null)
                            child.Apply(layer, type);

                    }
                foreach (var child in childList)
                    EnableLayer(child, type);

            }
            else
                EnableLayer(layers, type);
        }
        /// <summary>
        /// Any other type value leaves unknown layers unchanged.
        /// </summary>
        private void EnableLayer(IPdfLayerComposit root, StorageApplicationType type)
        {
            switch (type)
            {
                case StorageApplicationType.UnknownEnabled:
                    EnableTree(root, true);
                    break;
                case StorageApplicationType.UnknownDisabled:
                    EnableTree(root, false);
                    break;
            }
        }

        private void EnableTree(IPdfLayerComposit root, bool enabled)
        {
            root.Enabled = enabled;
            foreach (var child in root.GetChildren())
                EnableTree(child,enabled);
            
        }

        /// <summary>
        /// Returns the first entry with that name and removes it from the list, or returns null
        /// when nothing matches.
        /// </summary>
        private static IPdfLayerComposit RemoveLayer(List<IPdfLayerComposit> layers, string name)
        {
            for (int i = 0, count = layers.Count; i < count; i++)
            {
                if (layers[i].Name == name)
                {
                    IPdfLayerComposit layer = layers[i];
                    layers.RemoveAt(i);
                    return layer;
                }
            }
            return null;
        }
    }
}
