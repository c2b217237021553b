using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace AuxiliaryFunctions.Convert
{
    /// <summary>
    /// Enum helpers that prefer names without [Browsable(false)] or [Obsolete] when several names
    /// share a value.
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Returns a name of the value that is browsable and not obsolete, if there is one.
        /// </summary>
        public static string ToString<T>(T val) where T : Enum
        {
            string name = val.ToString();

            try
            {
                // Looks the name up as a field; a combined flag value yields a text with commas,
                // which has no field and is returned as it is.
                FieldInfo field = typeof(T).GetField(name);
                if (field == null)
                {
                    return name;
                }

                var browsable = field.GetCustomAttribute<BrowsableAttribute>();
                if (browsable == null || browsable.Browsable)
                {
                    if (field.GetCustomAttribute<ObsoleteAttribute>() == null)
                    {
                        return name;
                    }
                }
            }
            catch
            {
                return name;
            }

            // The value's own name is hidden, so look for another name that shares the same value.
            if (GetValidNames<T>(false).TryGetValue(val, out string validName))
            {
                return validName;
            }

            return name;
        }

        /// <summary>
        /// Returns a name of the value that is browsable and not obsolete, if there is one.
        /// </summary>
        public static string ToString(object val)
        {
            string name = val.ToString();

            try
            {
                FieldInfo field = val.GetType().GetField(name);
                if (field == null)
                {
                    return name;
                }

                var browsable = field.GetCustomAttribute<BrowsableAttribute>();
                if (browsable == null || browsable.Browsable)
                {
                    if (field.GetCustomAttribute<ObsoleteAttribute>() == null)
                    {
                        return name;
                    }
                }
            }
            catch
            {
                return name;
            }

            var dict = GetValidNames(val.GetType(), false);
            // Indexing a Dictionary through IDictionary returns null for a missing key, so that
            // case falls through to the plain name.
            object validName = dict[val];

            if (validName != null)
            {
                return validName.ToString();
            }

            return name;
        }

        /// <summary>
        /// Gets all enum values that are not disabled with <see cref="BrowsableAttribute"/> and are not obsolete..
        /// </summary>
        public static List<T> GetValidValues<T>() where T : Enum
        {
            // Forced filtering drops every value whose names are all hidden or obsolete.
            return new List<T>(GetValidNames<T>(true).Keys);
        }

        /// <summary>
        /// Gets all enum values that are not disabled with <see cref="BrowsableAttribute"/> and are not obsolete.
        /// </summary>
        public static IList GetValidValues(Type t)
        {
            // Builds a List of the enum type from the dictionary keys, so the caller gets a typed
            // list behind IList.
            return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t), GetValidNames(t, true).Keys);

        }

        /// <summary>
        /// Gets all enum values that are not disabled with <see cref="BrowsableAttribute"/> and are not obsolete as dictionary with keys being enum values and display names.
        /// </summary>
        /// <param name="force">Filter every name; otherwise only names of already listed values are filtered.</param>
        public static Dictionary<T, string> GetValidNames<T>(bool force = false) where T : Enum
        {
            var dict = new Dictionary<T, string>();
            var names = Enum.GetNames(typeof(T));

            // iterate thru names so we don't franken-parse ordinal enums that waste space
            foreach (var name in names)
            {
                T val = (T)Enum.Parse(typeof(T), name);
                // Without force, the first name of a value is always taken; a later name of the
                // same value replaces it only if it is visible and not obsolete.
                if (force || dict.ContainsKey(val))
                {
                    var field = typeof(T).GetField(name);
                    var browsable = field.GetCustomAttribute<BrowsableAttribute>();
                    if (browsable == null || browsable.Browsable)
                    {
                        if (field.GetCustomAttribute<ObsoleteAttribute>() == null)
                        {
                            dict[val] = name;
                        }
                    }
                }
                else
                {
                    // First name seen for this value, kept unfiltered so the value is never lost.
                    dict[val] = name;
                }
            }
            return dict;
        }

        /// <summary>
        /// Gets all enum values that are not disabled with <see cref="BrowsableAttribute"/> and are not obsolete as dictionary with keys being enum values and display names.
        /// </summary>
        /// <param name="t">Type of enum.</param>
        /// <param name="force">Filter every name; otherwise only names of already listed values are filtered.</param>
        public static IDictionary GetValidNames(Type t, bool force = false)
        {
            IDictionary dict = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(t, typeof(string)));

            var names = Enum.GetNames(t);

            // iterate thru names so we don't franken-parse ordinal enums that waste space
            foreach (var name in names)
            {
                object val = Enum.Parse(t, name);
                // Same rule as the generic overload, using boxed enum values as keys.
                if (force || dict.Contains(val))
                {
                    FieldInfo field = t.GetField(name);
                    BrowsableAttribute browsable = field.GetCustomAttribute<BrowsableAttribute>();
                    if (browsable == null || browsable.Browsable)
                    {
                        if (field.GetCustomAttribute<ObsoleteAttribute>() == null)
                        {
                            dict[val] = name;
                        }
                    }
                }
                else
                {
                    dict[val] = name;
                }
            }
            return dict;
        }
    }
}
