/*
 * Defines a fixed set of Bayer conversion choices, each pairing an internal name, a display label
 * and a camera color conversion mode. A TypeConverter lets designers and serializers turn them to
 * and from strings. Each instance registers itself in two lowercase lookup tables as it is built,
 * so a string cast matches either the internal name or the label, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace CameraLogic
{
    /// <summary>
    /// Routes string-based property editing through the explicit casts of nqBayerFilter; only
    /// string is accepted in either direction.
    /// </summary>
    public class nqBayerFilterConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Uses the explicit string cast, so blank input yields Default and an unknown name
            // throws InvalidCastException.
            return (nqBayerFilter)(string)value;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value != null)
            {
                return (string)((nqBayerFilter)value);
            }
            // A null value gives null, the default of a class type, rather than a string.
            return default(nqBayerFilter);
        }
    }

    [TypeConverter(typeof(nqBayerFilterConverter))]
    public sealed class nqBayerFilter
    {
        /// <summary>
        /// These tables are declared before the static instances, so they already exist when the
        /// instance constructors run and register into them.
        /// </summary>
        private static readonly List<string> GUINamesList = new List<string>();
        private static string[] GUINamesStrings = null;

        private static readonly Dictionary<string, nqBayerFilter> instanceName =
             new Dictionary<string, nqBayerFilter>();

        private static readonly Dictionary<string, nqBayerFilter> instanceGUI =
            new Dictionary<string, nqBayerFilter>();

        public static readonly nqBayerFilter Software3x3 = new nqBayerFilter("SOFTWARE_3X3", "SW 3x3", TubeHardware.nqEyeColorConverter.IS_CONV_MODE_SOFTWARE_3X3);
        public static readonly nqBayerFilter Software5x5 = new nqBayerFilter("SOFTWARE_5x5", "SW 5x5", TubeHardware.nqEyeColorConverter.IS_CONV_MODE_SOFTWARE_5X5);
        public static readonly nqBayerFilter Hardware3x3 = new nqBayerFilter("HARDWARE_3X3", "HW 3x3", TubeHardware.nqEyeColorConverter.IS_CONV_MODE_HARDWARE_3X3);

        /// <summary>
        /// Declared after Software3x3, so the alias is already assigned when this initializer runs.
        /// </summary>
        public static readonly nqBayerFilter Default = Software3x3;

        private readonly string name;
        private readonly string defaultGUIName;

        [System.Xml.Serialization.XmlIgnore]
        public TubeHardware.nqEyeColorConverter ColorConversionMode { get; }


        private nqBayerFilter(string name, string GUI, TubeHardware.nqEyeColorConverter Mode)
        {
            this.name = name;
            this.ColorConversionMode = Mode;
            this.defaultGUIName = GUI;
            // Keys are lowercased, so "software_5x5" and "SOFTWARE_5X5" both find Software5x5; a
            // later instance with an equal key would replace the earlier entry.
            instanceName[name.ToLowerInvariant()] = this;
            instanceGUI[GUI.ToLowerInvariant()] = this;
            GUINamesList.Add(GUI);
        }

        public override String ToString()
        {
            return name;
        }

        public String ToGuiString()
        {
            return defaultGUIName;
        }

        /// <summary>
        /// Builds the array on the first call and returns that same array afterwards, in
        /// construction order: "SW 3x3", "SW 5x5", "HW 3x3".
        /// </summary>
        public static String[] GUINames()
        {
            if (GUINamesStrings == null)
                GUINamesStrings = GUINamesList.ToArray();
            return GUINamesStrings;
        }

        public static explicit operator string(nqBayerFilter nqBayerFilter)
        {
            return nqBayerFilter.name;
        }

        public static explicit operator nqBayerFilter(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return Default;
            nqBayerFilter result;
            // Internal names are tried before display labels, so a string that matches both
            // resolves by name.
            if (instanceName.TryGetValue(str.ToLowerInvariant(), out result))
                return result;
            if (instanceGUI.TryGetValue(str.ToLowerInvariant(), out result))
                return result;
            throw new InvalidCastException();

        }
    }
}
