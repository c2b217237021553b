/*
 * A check box tied to one PDF element: its tick and label follow the element's Enabled and Name
 * through bindings, and checking or unchecking writes the new state back to Enabled. Built from a
 * plain title, it has no element and just starts ticked.
 */
using System.Windows;
using System.Windows.Controls;

using JalbeNix.PdfValidation.PdfHandling;

namespace JalbeNix.PdfValidation.UI.TreeView
{
    public class CheckBoxPdfElement : CheckBox
    {
        /// <summary>
        /// Stays null for title-only boxes, and both check handlers test for that before writing
        /// back.
        /// </summary>
        protected IPdfElement config;

        public CheckBoxPdfElement(string title)
        {
            IsChecked = true;
            Content = title;
        }

        public CheckBoxPdfElement(IPdfElement config)
        {
            // With a null element the box keeps its default state and has no bindings.
            if (config == null)
                return;
            
            this.config = config;

            IsChecked = config.Enabled;

            Content = config.Name;

            System.Windows.Data.Binding ibind = new System.Windows.Data.Binding("Enabled");
            ibind.Source = config;
            this.SetBinding(CheckBox.IsCheckedProperty, ibind);

            System.Windows.Data.Binding ibind2 = new System.Windows.Data.Binding("Name");
            ibind2.Source = config;
            this.SetBinding(CheckBox.ContentProperty, ibind2);
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            if (config != null)
            {
                // Enabled is written only when it differs from the tick, so a change that came
                // from the element through the binding is not written back again.
                if (config.Enabled != IsChecked.Value)
                    config.Enabled = IsChecked.Value;                
            }
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            if (config != null)
            {
                if (config.Enabled != IsChecked.Value)
                    config.Enabled = IsChecked.Value;
            }
        }
    }
}
