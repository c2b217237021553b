/*
 * Wraps one optional content group of a PDF as a leaf in the layer tree. It keeps the group's view
 * state and the configuration's on and off lists in step with the layer's own switch and its
 * parent's visibility. The constructor normalises the group's usage and reads the initial switch
 * from it. After that, every change goes through UpdateItem, whether it comes from the Enabled
 * setter or from a parent property change. UpdateItem writes ON or OFF back into the group and
 * raises events. Visibility is the switch ANDed with the parent's Visible.
 */
using Apitron.PDF.Kit.FixedLayout.OptionalContent;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace JalbeNix.PdfValidation.PdfHandling
{
    class PdfLayer : IPdfLayerComposit
    {
        /// <summary>
        /// Raised with the new effective visibility on each UpdateItem call, before the group's
        /// usage is rewritten.
        /// </summary>
        public event Action<bool> LayerStateChanged = (a) => { };
        /// <summary>
        /// The group itself; its Usage object is replaced with a new copy on each update rather
        /// than edited.
        /// </summary>
        OptionalContentGroup item;
        /// <summary>
        /// May be null, in which case only the group's usage changes and no on/off lists are
        /// touched.
        /// </summary>
        OptionalContentConfiguration config;
        bool enabled;

        IPdfLayerComposit parent;

        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        public PdfLayer(IPdfLayerComposit parent, OptionalContentGroup item, OptionalContentConfiguration config)
        {
            this.parent = parent;
            // Any property change on the parent, Enabled or Visible alike, makes this layer
            // recompute and republish its visibility.
            parent.PropertyChanged += Parent_PropertyChanged;
            if (item.EntryType == OrderEntryType.Tree)
            {
                throw new ArgumentException("Trees are not allowed");
            }
            this.item = item;
            this.config = config;
            // Passing UNCHANGED keeps the stored view state but resolves a missing or UNCHANGED
            // state to ON, so ViewState.Value below always has a value.
            item.Usage = CloneUsage(item.Usage, OptionalContentGroupState.UNCHANGED);

            if (item.Usage.ViewState.Value == OptionalContentGroupState.ON)
            {
                enabled = true;
            }
            else
            {
                enabled = false;
            }

            // Moves the group into whichever configuration list matches the resolved starting
            // state.
            UpdateUsageGroup();



        }



        /// <summary>
        /// Builds a fresh usage copy with the given view state; UNCHANGED means keep the old state,
        /// falling back to ON. Example: old state OFF with UNCHANGED gives OFF; a missing old state
        /// gives ON; an explicit ON or OFF always wins.
        /// </summary>
        OptionalContentUsage CloneUsage(OptionalContentUsage usage, OptionalContentGroupState visibility)
        {
            if (visibility == OptionalContentGroupState.UNCHANGED)
            {

                if (usage.ViewState.HasValue)
                {
                    if (usage.ViewState.Value != OptionalContentGroupState.UNCHANGED)
                    {
                        visibility = usage.ViewState.Value;
                    }
                    else
                    {
                        visibility = OptionalContentGroupState.ON;
                    }
                }
                else
                {
                    visibility = OptionalContentGroupState.ON;
                }
            }

            OptionalContentUsage retVal = new OptionalContentUsage()
            {
                Creator = usage.Creator,
                CreatorSubtype = usage.CreatorSubtype,
                ExportState = usage.ExportState,
                Lang = usage.Lang,
                PageElementSubtype = usage.PageElementSubtype,
                PreferredLang = usage.PreferredLang,
                PrintState = usage.PrintState,
                PrintSubtype = usage.PrintSubtype,
                UserNames = usage.UserNames,
                UserType = usage.UserType,
                ViewState = visibility,
            };

            // Zoom values are copied element by element, up to the shorter of the two arrays.
            if (retVal.Zoom != null && usage.Zoom != null)
            {
                for (int i = 0; i < Math.Min(retVal.Zoom.Length, usage.Zoom.Length); i++)
                {
                    retVal.Zoom[i] = usage.Zoom[i];
                }
            }

            return retVal;



        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Uses the recomputed Visible, so a parent being hidden turns this group OFF even
            // while Enabled stays true.
            UpdateItem(this.Visible);
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                // The switch is stored first so that Visible, read on the next line, already
                // reflects it.
                enabled = value;
                UpdateItem(this.Visible);
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Enabled)));

            }
        }

        public bool Visible
        {
            get
            {
                // Example: enabled true under a hidden parent gives false; the parent's own
                // Visible walks further up the tree.
                return enabled && parent.Visible;
            }
        }

        private void UpdateItem(bool value)
        {
            // Listeners are told before the usage and lists change, so at that moment the group
            // still holds its old state.
            LayerStateChanged(value);
            item.Usage = CloneUsage(item.Usage, value ? OptionalContentGroupState.ON : OptionalContentGroupState.OFF);
            UpdateUsageGroup();
            PropertyChanged(this, new PropertyChangedEventArgs(nameof(Visible)));
        }

        /// <summary>
        /// Keeps the group in exactly one of the two configuration lists, the one matching its
        /// current view state; the Contains checks stop repeated calls from adding it twice.
        /// </summary>
        void UpdateUsageGroup()
        {
            if (config != null)
            {
                if (item.Usage.ViewState.Value == OptionalContentGroupState.ON)
                {
                    if (!(config.OnGroups.Contains(item)))
                    {
                        config.OnGroups.Add(item);
                    }
                    if (config.OffGroups.Contains(item))
                    {
                        config.OffGroups.Remove(item);
                    }
                }
                else
                {
                    if (!(config.OffGroups.Contains(item)))
                    {
                        config.OffGroups.Add(item);
                    }
                    if (config.OnGroups.Contains(item))
                    {
                        config.OnGroups.Remove(item);
                    }
                }
            }
        }

        public string Name
        {
            get
            {
                // An unnamed group yields an empty string, never null.
                return item.Name ?? "";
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

        /// <summary>
        /// Layers are always leaves, so this is a new empty array on each call.
        /// </summary>
        public IPdfLayerComposit[] GetChildren()
        {
            return new IPdfLayerComposit[0];
        }

        public bool HasChildren()
        {
            return false;
        }
    }
}
