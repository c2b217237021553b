/*
 * A fixed set of roll directions, built as a sealed class with exactly two static instances so
 * each can carry a code name, a display name and an integer value. Each constructor call registers
 * its instance in three lookup tables and a list of display names. The explicit conversions from
 * string and int look instances up in those tables. RollDirectionConverter lets
 * TypeDescriptor-based consumers, such as XAML parsing, turn text into a RollDirection through the
 * string conversion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace JalbeNix.RollMap
{
    public class RollDirectionConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(String);
        }

        /// <summary>
        /// Goes through the explicit string operator, so null or blank text gives Default and
        /// unrecognized text throws InvalidCastException.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            return (RollDirection)(string)value;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(String);
        }

        public override object ConvertTo(ITypeDescriptorContext context,
           System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Null is mapped to null here because the string operator dereferences its argument.
            if (value != null)
                return (string)((RollDirection)value);
            return null;
        }
    }
    [TypeConverter(typeof(RollDirectionConverter))]
    public sealed class RollDirection
    {
        /// <summary>
        /// These collections must be declared above LeftRight and RightLeft. Static fields
        /// initialize in textual order, and the instances' constructors write into these
        /// collections, so moving the instances above them would run the constructors against null.
        /// </summary>
        static readonly List<string> GUINamesList = new List<string>();
        /// <summary>
        /// Built once, on the first GUINames call, and reused after that. Both instances exist by
        /// then.
        /// </summary>
        static string[] GUINamesStrings = null;
        static readonly Dictionary<string, RollDirection> instanceName = new Dictionary<string, RollDirection>();
        static readonly Dictionary<string, RollDirection> instanceGUI = new Dictionary<string, RollDirection>();
        static readonly Dictionary<int, RollDirection> instanceValue = new Dictionary<int, RollDirection>();
        private readonly string name;
        private readonly int value;
        private readonly string defaultGUIName;

        public static readonly RollDirection LeftRight = new RollDirection(0, "LeftToRight", "Left to right");
        public static readonly RollDirection RightLeft = new RollDirection(1, "RightToLeft", "Right to left");
        /// <summary>
        /// The same object as LeftRight, not a third instance, so it adds nothing to the lookup
        /// tables.
        /// </summary>
        public static readonly RollDirection Default = LeftRight;

        private RollDirection(int value, string name, string GUI)
        {
            this.name = name;
            this.value = value;
            this.defaultGUIName = GUI;
            // Keys are lower-cased so the string operator's lookups are case-insensitive. A later
            // instance with the same key would replace the earlier entry.
            instanceName[name.ToLowerInvariant()] = this;
            instanceValue[value] = this;
            instanceGUI[GUI.ToLowerInvariant()] = this;
            GUINamesList.Add(GUI);
        }
        public override string ToString()
        {
            return name;
        }
        public string ToGuiString()
        {
            return defaultGUIName;
        }
        public static string[] GUINames()
        {
            if (GUINamesStrings == null)
                GUINamesStrings = GUINamesList.ToArray();
            return GUINamesStrings;
        }

        public static explicit operator string(RollDirection rollDirection)
        {
            return rollDirection.name;
        }   

        public static explicit operator RollDirection(string str)
        {
            if (String.IsNullOrWhiteSpace(str))
                return Default;
            RollDirection rollDirection;
            // Code names are tried before display names. For example, "RIGHTTOLEFT" and "right to
            // left" both give RightLeft, while "Right-to-left" throws.
            if (instanceName.TryGetValue(str.ToLowerInvariant(), out rollDirection))
            {
                return rollDirection;
            }
            else if (instanceGUI.TryGetValue(str.ToLowerInvariant(), out rollDirection))
            {
                return rollDirection;
            }
            else
                throw new InvalidCastException();
        }

        /// <summary>
        /// Only 0 and 1 map to instances. Any other number throws InvalidCastException.
        /// </summary>
        public static explicit operator RollDirection(int val)
        {
            RollDirection rollDirection;
            if (instanceValue.TryGetValue(val, out rollDirection))
            {
                return rollDirection;
            }
            else
                throw new InvalidCastException();
        }
    }

}
