/*
 * A XAML markup extension with a parameterless constructor. Its extra ProvideValue2 method returns
 * Visibility.Hidden whatever service provider it is given.
 */
using System;
using System.Windows.Markup;
using System.Windows;

namespace TubeWorkflowXAMLExtension
{
    public class ValueExtension : MarkupExtension
    {
        /// <summary>
		/// Constructor
		/// </summary>
		public ValueExtension()
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ignores serviceProvider and always returns Visibility.Hidden.
        /// </summary>
        public object ProvideValue2(IServiceProvider serviceProvider)
        {
            return Visibility.Hidden;
        }
    }
}
