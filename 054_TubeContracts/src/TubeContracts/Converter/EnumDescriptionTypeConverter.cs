/*
 * Enum type converter that turns a value into its Description text when the target is string and
 * leaves every other conversion to EnumConverter. Enums opt in through a TypeConverter attribute,
 * as AutoWasteMode and Functions do.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace TubeContracts.Converter
{
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    // Looks up the field named after the value; a combined flags value or an
                    // undefined number such as 7 has no such field, so fi is null and the empty
                    // string is returned.
                    var fi = value.GetType().GetField(value.ToString());
                    if(fi != null)
                    {
                        var attributes = (DescriptionAttribute[])(fi.GetCustomAttributes(typeof(DescriptionAttribute), false));
                        // A missing or empty Description falls back to the member name, so a
                        // member without a label converts to its own name.
                        return ((attributes.Length > 0) && (!String.IsNullOrEmpty(attributes[0].Description))) ? attributes[0].Description : value.ToString();
                    }
                }
                // A null value also converts to the empty string.
                return String.Empty;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
