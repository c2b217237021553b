/*
 * A markup extension that assigns Value, or DesignValue in a designer, to the dependency property
 * it is set on. A value already of the property's type is returned as is; any other goes through
 * the type's TypeDescriptor converter, e.g. the string "2" for a double property becomes 2.0.
 * Without a dependency target, with a null or unset value, or with a nested markup extension it
 * returns a marker string instead.
 */
namespace TubeWpfControls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Markup;

    /// <summary>
    /// Provides a value to a dependency property from a WPF xaml file
    /// </summary>
    public class ValueExtension : MarkupExtension
    {
        [ConstructorArgument("value")]
        public object Value { get; set; } = 100.0d;

        public object DesignValue { get; set; } = 100.0d;

        public ValueExtension()
        {
        }

        public ValueExtension(object value)
        {
            this.Value = value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var prtSrv = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));

            var dpro = prtSrv.TargetProperty as DependencyProperty;
            var dobj = prtSrv.TargetObject as DependencyObject;

            if (dobj == null ||  dpro == null)
            {
                return "ups0";
            }

            // DesignValue is used only in design mode and only when it isn't UnsetValue; at run
            // time Value always wins.
            object rawValue = DesignerProperties.GetIsInDesignMode(dobj) && DesignValue != DependencyProperty.UnsetValue ?
                DesignValue : Value;

            if (rawValue == DependencyProperty.UnsetValue || rawValue == null)
            {
                return "ups1";
            }

            // Provide value 
            if (rawValue is MarkupExtension)
            {
                return "ups3";
               
            }

            if (dpro.PropertyType.IsInstanceOfType(rawValue))
            {
                return rawValue;
            }

            return TypeDescriptor.GetConverter(dpro.PropertyType).ConvertFrom(rawValue);
        }
    }
}
