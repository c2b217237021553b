/*
 * Reflection helpers that copy public property values by name between objects, take a snapshot of
 * them and restore it, and compare two objects property by property. Properties can be excluded by
 * name lists or, in one comparison overload, by an attribute type. Property lookups use the
 * runtime type, except in the comparisons, which use the static type T.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace AuxiliaryFunctions
{
    public static class Reflection
    {
        /// <summary>
        /// Assign values of all public settable properties of source that are not ignored from the destination
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="ignore"></param>
        public static void AssignFromOther(this object src, object dst, params string[] ignore)
        {
            if (src == null || dst == null)
            {
                return;
            }

            List<string> ignoreList = new List<string>(ignore);
            PropertyInfo[] properties = dst.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);
            foreach (PropertyInfo p in properties)
            {
                // Names in the ignore list are compared by exact, case-sensitive string equality.
                if (!ignoreList.Contains(p.Name))
                {
                    PropertyInfo srcProp = src.GetType().GetProperty(p.Name);
                    PropertyInfo dstProp = dst.GetType().GetProperty(p.Name);
                    var xmlIgnoreAttr = p.GetCustomAttributes(typeof(XmlIgnoreAttribute), false);
                    // The XmlIgnore check looks at the destination's property; a destination
                    // property with no same-named property on the source is skipped. SetValue
                    // throws if the source value's type can't be assigned to the destination
                    // property.
                    if (dstProp.GetSetMethod() != null && xmlIgnoreAttr.Length == 0 && srcProp != null)
                    {
                        object value = srcProp.GetValue(src);
                        dstProp.SetValue(dst, value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a dictionary containing property names and their current value
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="ignore"></param>
        /// <returns></returns>
        public static Dictionary<string, object> StoreMemberState(object obj, params string[] ignore)
        {
            Dictionary<string, object> memberValues = new Dictionary<string, object>();
            if (obj == null)
            {
                return memberValues;
            }

            List<string> ignoreList = new List<string>(ignore);
            PropertyInfo[] properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);
            foreach (PropertyInfo p in properties)
            {
                if (!ignoreList.Contains(p.Name))
                {
                    PropertyInfo srcProp = obj.GetType().GetProperty(p.Name);
                    // Only properties with both a public getter and a public setter are captured,
                    // so the snapshot holds only values that RestoreMemberState can write back.
                    if (srcProp.GetSetMethod() != null && srcProp.GetGetMethod() != null)
                    {
                        memberValues.Add(p.Name, srcProp.GetValue(obj));
                    }
                }
            }

            return memberValues;
        }

        /// <summary>
        /// Restores the values stored by <see cref="StoreMemberState"/>
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="toRestore"></param>
        public static void RestoreMemberState(object obj, Dictionary<string, object> toRestore)
        {
            if (obj == null || toRestore == null)
            {
                return;
            }

            // Keys are resolved by name on obj's runtime type, so a snapshot restored into a
            // different type needs properties of the same names.
            foreach (string key in toRestore.Keys)
            {
                PropertyInfo srcProp = obj.GetType().GetProperty(key);
                if (srcProp.GetSetMethod() != null)
                {
                    srcProp.SetValue(obj, toRestore[key]);
                }
            }
        }

        /// <summary>
        /// Assigns one property if getter and setter exist
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="propertyName"></param>
        public static void AssignProperty(object src, object dst, string propertyName)
        {
            if (src == null || dst == null)
            {
                return;
            }

            PropertyInfo srcProp = src.GetType().GetProperty(propertyName);
            PropertyInfo dstProp = dst.GetType().GetProperty(propertyName);
            // Returns quietly when either property is missing, the source has no public getter or
            // the destination has no public setter.
            if (srcProp?.GetGetMethod() != null && dstProp?.GetSetMethod() != null)
            {
                object value = srcProp.GetValue(src);
                dstProp.SetValue(dst, value);
            }
        }

        public static bool PublicInstancePropertiesEqual<T>(T self, T to, params string[] ignore) where T : class
        {
            if (self == null || to == null)
            {
                return self == to;
            }

            // Properties come from the static type T, so properties added by a derived runtime
            // type are not compared.
            Type type = typeof(T);
            List<string> ignoreList = new List<string>(ignore);
            foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (ignoreList.Contains(pi.Name))
                {
                    continue;
                }

                object selfValue = type.GetProperty(pi.Name).GetValue(self, null);
                object toValue = type.GetProperty(pi.Name).GetValue(to, null);
                // A value is equal when it is the same reference, including both null, or when
                // Equals says so. Two boxed ints of 5 are different references but Equals returns
                // true. A null on only the self side counts as different.
                if (selfValue != toValue && (selfValue == null || !selfValue.Equals(toValue)))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool PublicInstancePropertiesEqual<T, A>(T self, T to) where T : class where A : class
        {
            if (self == null || to == null)
            {
                return self == to;
            }

            Type type = typeof(T);
            foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Properties carrying attribute A directly are skipped; the false argument means
                // an attribute that is only inherited is not seen.
                var attrs = pi.GetCustomAttributes(typeof(A), false);
                if (attrs.Count() > 0)
                {
                    continue;
                }

                object selfValue = type.GetProperty(pi.Name).GetValue(self, null);
                object toValue = type.GetProperty(pi.Name).GetValue(to, null);
                if (selfValue != toValue && (selfValue == null || !selfValue.Equals(toValue)))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
