/*
 * Defines a closed set of lane orders, UpDown and DownUp, as a class with a private constructor
 * instead of an enum. Each instance registers itself in lookup tables by code name, display name
 * and number, so callers can convert from strings or integers. Only one instance exists per value,
 * so == comparisons elsewhere work by reference. The type converter lets XAML and property grids
 * turn text into an instance and back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalbeNix.RollMap
{
    /// <summary>
    /// Lets string values, such as XAML attributes, convert through LaneArrangement's explicit string
    /// operators.
    /// </summary>
    public class LaneArrangementConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(String);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // A non-string value fails at the cast. Strings are matched by the explicit operator
            // below.
            return (LaneArrangement)(string)value;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(String);
        }

        public override object ConvertTo(ITypeDescriptorContext context,
           System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Converting to text gives the code name, such as "UpToDown", not the display name.
            if (value != null)
                return (string)((LaneArrangement)value);
            return null;
        }
    }

    [TypeConverter(typeof(LaneArrangementConverter))]
    public sealed class LaneArrangement
    {
        private static readonly List<string> GUINamesList = new List<string>();
        private static string[] GUINamesStrings = null;
        private readonly string name;
        private readonly int value;
        private readonly string defaultGUIName;

        /// <summary>
        /// These tables are declared above the instances because static fields initialise in
        /// textual order. The constructors of UpDown and DownUp write into them, so they must
        /// already exist.
        /// </summary>
        private static readonly Dictionary<string, LaneArrangement> instanceName =
            new Dictionary<string, LaneArrangement>();

        private static readonly Dictionary<string, LaneArrangement> instanceGUI =
            new Dictionary<string, LaneArrangement>();

        private static readonly Dictionary<int, LaneArrangement> instanceValue =
            new Dictionary<int, LaneArrangement>();

        public static readonly LaneArrangement UpDown = new LaneArrangement(0, "UpToDown", "Up to down");
        public static readonly LaneArrangement DownUp = new LaneArrangement(1, "DownToUp", "Down to Up");
        /// <summary>
        /// This must follow UpDown, or it would be read while still null.
        /// </summary>
        public static readonly LaneArrangement Default = UpDown;

        private LaneArrangement(int value, String name, String GUI)
        {
            this.name = name;
            this.value = value;
            defaultGUIName = GUI;
            // Keys are stored in lower case, which makes lookups by code name and by display name
            // case-insensitive.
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
            // The array is built on the first call and cached. That is sound because both
            // instances are already registered when any static member can run.
            if (GUINamesStrings == null)
            {
                GUINamesStrings = GUINamesList.ToArray();
            }

            return GUINamesStrings;
        }

        public static explicit operator string(LaneArrangement LaneArrangement)
        {
            return LaneArrangement.name;
        }

        public static explicit operator LaneArrangement(string str)
        {
            // Null, empty or whitespace text falls back to UpDown. For example, "downtoup" or
            // "DOWN TO UP" both give DownUp, while "sideways" throws.
            if (String.IsNullOrWhiteSpace(str)) return LaneArrangement.Default;

            LaneArrangement result;
            // First try getting the literal name
            if (instanceName.TryGetValue(str.ToLowerInvariant(), out result)) return result;

            // Then get the GUI name, ignoring case
            if (instanceGUI.TryGetValue(str.ToLowerInvariant(), out result)) return result;

            throw new InvalidCastException();
        }

        public static explicit operator LaneArrangement(int val)
        {
            LaneArrangement result;
            // 0 gives UpDown and 1 gives DownUp. Any other number throws InvalidCastException.
            if (instanceValue.TryGetValue(val, out result)) return result;

            throw new InvalidCastException();
        }
    }
}
