using System.ComponentModel;
using System.Windows;

namespace TubeWpfControls.Extensions
{
    /// <summary>
    /// Helpers for WPF elements.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// True while the element is created by the XAML designer (Visual Studio or Blend) rather
        /// than by the running program.
        /// </summary>
        public static bool InVisualStudio(this DependencyObject element)
        {
            return DesignerProperties.GetIsInDesignMode(element);
        }
    }
}
