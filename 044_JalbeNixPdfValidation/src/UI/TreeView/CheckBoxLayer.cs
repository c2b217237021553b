/*
 * A tree-view check box for a PDF layer composite. It falls back to the translated layers label
 * when the base gives no text, and it takes its enabled state from the parent's Visible property.
 */
using JalbeNix.PdfValidation.PdfHandling;
using System.Windows;
using System.Windows.Controls;
using JalbeNix.PdfValidation.Resources;
using System.Windows.Data;

namespace JalbeNix.PdfValidation.UI.TreeView
{
    public class CheckBoxLayer : CheckBoxPdfElement
    {
        public CheckBoxLayer(IPdfLayerComposit config) : base(config)
        {
            // Content that is not a string counts as missing here, the same as an empty string.
            if (string.IsNullOrEmpty(this.Content as string))
            {
                this.Content = Translations.LAYERS;
            }

            if (config?.Parent != null)
            {
                var binding = new Binding("Visible");
                binding.Source = config.Parent;
                SetBinding(IsEnabledProperty, binding);
            }
        }
    }
}
