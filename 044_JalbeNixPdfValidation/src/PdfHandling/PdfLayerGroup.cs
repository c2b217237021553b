/*
 * Builds the layer tree from a PDF's optional content configuration. The public constructor starts
 * from the configuration's Order tree and a copy of all groups. The private constructor walks each
 * tree level, turning items into PdfLayer leaves and subtrees into nested PdfLayerGroup nodes.
 * Every node passes itself as parent, and each child subscribes to its parent's PropertyChanged.
 * Toggling Enabled on any node therefore raises Visible, which its children receive and pass
 * further down. Groups that the order tree never mentions are appended as flat layers under the
 * root.
 */
using Apitron.PDF.Kit.FixedLayout;
using Apitron.PDF.Kit.FixedLayout.OptionalContent;
using Apitron.PDF.Kit.FixedLayout.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace JalbeNix.PdfValidation.PdfHandling
{
    class PdfLayerGroup : IPdfLayerComposit
    {

        public event Action<bool> LayerStateChanged = (a) => { };
        OptionalContentGroupTree root;
        OptionalContentConfiguration config;
        IPdfLayerComposit parent;
        bool enabled;

        /// <summary>
        /// The group list is copied, so removals during the walk never touch the caller's
        /// collection; a null config gives a null tree, and every group then becomes a flat layer.
        /// </summary>
        public PdfLayerGroup(IEnumerable<OptionalContentGroup> groups, OptionalContentConfiguration config)
            : this(null, config?.Order, groups != null ? new List<OptionalContentGroup>(groups) : null, config)
        {

        }

        /// <summary>
        /// Stays empty when no group list was given, even if a tree exists.
        /// </summary>
        IPdfLayerComposit[] children = new IPdfLayerComposit[0];




        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        /// <summary>
        /// All levels share one groups list, and each item found in the tree is removed from it;
        /// whatever remains after the walk is the set of unreferenced groups.
        /// </summary>
        private PdfLayerGroup(IPdfLayerComposit parent, OptionalContentGroupTree root, IList<OptionalContentGroup> groups, OptionalContentConfiguration config)
        {
            enabled = true;
            this.root = root;
            this.config = config;
            this.parent = parent;

            if (parent != null)
            {
                parent.PropertyChanged += Parent_PropertyChanged;
            }





            var childList = new List<IPdfLayerComposit>();
            // Without a group list nothing is built at all, so the node ends up with no children.
            if (groups != null)
            {


                if (root != null)
                {

                    foreach (var entry in root.Entries)
                    {
                        switch (entry.EntryType)
                        {
                            case OrderEntryType.Item:
                                var item = entry as OptionalContentGroup;
                                if (item != null)
                                {
                                    childList.Add(new PdfLayer(this, item, config));
                                    // Removing the item here keeps the root from adding it a
                                    // second time as a leftover layer.
                                    if (groups.Contains(item))
                                    {
                                        groups.Remove(item);
                                    }
                                }
                                break;
                            case OrderEntryType.Tree:
                                var tree = entry as OptionalContentGroupTree;
                                if (tree != null)
                                {

                                    // The subtree gets this node as parent and the same shared
                                    // list, so its items are removed before the root looks at the
                                    // leftovers.
                                    childList.Add(new PdfLayerGroup(this, tree, groups, config));

                                }
                                break;
                        }
                    }
                }

                // Only the root adds leftovers, and it does so after every subtree has made its
                // removals. Example: groups A, B and C with an order tree holding A and a subtree
                // holding B give the children A, the subtree, then C.
                if (parent == null)
                {
                    foreach (var obsoleteItem in groups)
                    {
                        childList.Add(new PdfLayer(this, obsoleteItem, config));
                    }
                }
            }
            children = childList.ToArray();

        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Republishes Visible so that the change keeps cascading down to this node's children.
            Update(enabled && parent.Visible);
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                // Enabled is announced first, then Visible through Update; the children listen for
                // Visible.
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Enabled)));
                if (parent == null)
                {
                    Update(enabled);
                }
                else
                {
                    Update(enabled && parent.Enabled);
                }

            }
        }

        private void Update(bool enabled)
        {
            // Only raises Visible; listeners read the new value from the Visible property itself.
            PropertyChanged(this, new PropertyChangedEventArgs("Visible"));
        }

        public bool Visible
        {
            get
            {
                // Checks the parent's Visible, so a hidden ancestor at any level hides this node.
                return enabled && (parent == null || parent.Visible);
            }
        }

        public string Name
        {
            get
            {
                if (root != null && root.Name != null)
                {
                    return root.Name;
                }
                // An unnamed tree, or a node built without a tree, yields an empty string.
                return "";
            }
        }

        public IPdfLayerComposit Parent
        {
            get
            {
                return parent;
            }
        }

        public bool Available { get { return true; } }

        public IPdfLayerComposit[] GetChildren()
        {
            return children;
        }

        public bool HasChildren()
        {
            // True only when the walk produced at least one child.
            return children.Length != 0;
        }
    }
}
