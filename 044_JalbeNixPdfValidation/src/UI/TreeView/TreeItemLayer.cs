/*
 * Tree node for one PDF layer, with a layer check box as its header. Each node built with a parent
 * registers itself in that parent's Children list. Right-clicking a layer then ticks or clears it
 * together with all its nested layers.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using JalbeNix.PdfValidation.PdfHandling;

namespace JalbeNix.PdfValidation.UI.TreeView
{
    public class TreeItemLayer : TreeViewItemFormat
    {
        /// <summary>
        /// Read-only maps to disabling the header check box.
        /// </summary>
        public new bool IsReadOnly
        {
            get { return !(Header as CheckBoxLayer).IsEnabled; }
            set { (Header as CheckBoxLayer).IsEnabled = !value; }
        }

        /// <summary>
        /// Filled only by child constructors through parentLayer, not from Items.
        /// </summary>
        public List<TreeItemLayer> Children { get; set; } = new List<TreeItemLayer>();

        public TreeItemLayer()
        {           
            CheckBoxLayer chk = new CheckBoxLayer(null);
            Header = chk;
            chk.MouseRightButtonUp += OnRightUp;
        }

        public TreeItemLayer(IPdfLayerComposit config, TreeItemLayer parentLayer)
        {
            var chk = new CheckBoxLayer(config);
            Header = chk;
            ParentLayer = parentLayer;

            if (parentLayer != null)
                parentLayer.Children.Add(this);

            chk.MouseRightButtonUp += OnRightUp;
        }

        void OnRightUp(object sender, MouseButtonEventArgs e)
        {
            // Handled event is set to true, so IsChecked is NOT changed and has the previous value!
            e.Handled = true;
            var chk = (Header as CheckBoxLayer);
            if (chk != null)
            {
                // The tick still holds its old value here, so the new state is its inverse: a
                // ticked layer clears itself and every descendant.
                if (chk.IsChecked.Value)
                    Check(false);                
                else
                    Check(true);
            }
        }

        /// <summary>
        /// Children are set before this node, depth first through each Children list.
        /// </summary>
        void Check(bool check)
        {
            foreach (var item in Children)
            {
                item.Check(check);
            }
            var chk = (Header as CheckBoxLayer);
            if (chk != null)
            {
                chk.IsChecked = check;
            }
        }

        public TreeItemLayer ParentLayer { get; set; }
    }
}
