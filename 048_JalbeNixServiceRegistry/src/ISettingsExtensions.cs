/*
 * Extension methods for settings objects: registering them with the shared settings service,
 * working out which store each class and property belongs to, and copying values between settings
 * objects and collections. AssignAs copies by name only the properties that GetStorableProperties
 * assigns to the requested store, based on the class's StoreInAttribute. FillClone copies every
 * matching public property and clones arrays of value types and ICloneable values, so the copy
 * shares no mutable state with the source. IsClonableUsingItself checks the same type rules up
 * front. AssignCollection and AssignOrdered bring a destination collection in line with a source
 * and report whether anything changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.IO;

namespace JalbeNix.ServiceRegistry
{
    public static class ISettingsExtensions
    {

        #region Registration

        /// <summary>
        /// Adds the settings object to the process-wide SettingsService; UnRegister removes it
        /// again.
        /// </summary>
        public static void Register(this ISettings me)
        {
            SettingsService.Instance.Add(me);
        }

        public static void UnRegister(this ISettings me)
        {
            SettingsService.Instance.Remove(me);
        }


        #endregion

        #region Misc

        /// <summary>
        /// The settings object itself is not used; the result is null when the registry holds no
        /// initialized storage service or the registered service is not an IStorageService.
        /// </summary>
        public static IStorageService GetStorageService(this ISettings me)
        {
            return ServiceRegistry.Instance[ServiceType.Storage] as IStorageService;
        }

        /// <summary>
        /// Settings that do not implement IInitializableSettings always count as initialized.
        /// </summary>
        public static bool IsInitialized(this ISettings me)
        {
            var x = me as IInitializableSettings;
            return x == null || x.Initialized;
        }

        /// <summary>
        /// First() throws InvalidOperationException when Types is empty.
        /// </summary>
        public static SettingsType GetMainType(this ISettings me)
        {
            return me.Types.First();
        }

        /// <summary>
        /// Types A and B give "[A;B]".
        /// </summary>
        public static string GetTypeString(this ISettings me)
        {
            return "[" + String.Join(";", me.Types) + "]";
        }

        #endregion

        #region Adoption-Cloning

        /// <summary>
        /// Null src or dst returns without copying. dst properties are skipped when their name is
        /// in ignore, when src has no readable property of that name, when they are read-only, or
        /// when they carry XmlIgnore. Values are assigned as they are, so reference values end up
        /// shared between src and dst.
        /// </summary>
        public static void AssignAs(this ISettings dst, object src, StoreIn destinationType, params string[] ignore)
        {
            if (src == null || dst == null) return;

            var ignrore = new List<string>(ignore);
            // Empty when the class's store does not match destinationType, which makes the whole
            // call a no-op.
            var properties = GetStorableProperties(dst, destinationType);

            foreach (var el in properties)
            {
                if (ignrore.Contains(el.Name)) continue;

                var property = src.GetType().GetProperty(el.Name);

                if (property == null || !property.CanRead || !el.CanWrite || el.GetCustomAttribute<System.Xml.Serialization.XmlIgnoreAttribute>() != null) continue;

                var value = property.GetValue(src);

                el.SetValue(dst, value);
            }
        }

        /// <summary>
        /// Throws NullReferenceException on null arguments. On a property type that cannot be
        /// cloned it throws ArgumentException naming the main settings type, and any properties
        /// handled before it stay copied.
        /// </summary>
        public static void FillClone(this object dst, ISettings src)
        {
            if (src == null || dst == null) throw new NullReferenceException("can't fill clone");

            // Marks dst as deserializing while its setters run; the finally block clears the flag
            // even when a property is not cloneable.
            if (dst is JalbeNix.Serialization.Xml.ICustomDeserializable dl) dl.IsDeserializing = true;

            try {
                var dp = dst.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);
                foreach (var prop1 in dp)
                {
                    var prop2 = src.GetType().GetProperty(prop1.Name);

                    if (prop2 == null || !prop2.CanRead || !prop1.CanWrite) continue;

                    var value = prop2.GetValue(src);

                    // Boxed value types and strings are assigned directly.
                    if (value == null || value.GetType().IsValueType || value is string) prop1.SetValue(dst, value);
                    else if (value.GetType().IsArray)
                    {
                        // Array.Clone is shallow, so only arrays with value-type elements end up
                        // with an independent copy; arrays of reference elements are rejected.
                        if (value.GetType().GetElementType().IsValueType) prop1.SetValue(dst, (value as ICloneable).Clone());
                        else throw new ArgumentException($"Setting {src.GetMainType()} is not cloneable!");
                    }
                    else if (value is ICloneable valCloneable) prop1.SetValue(dst, valCloneable.Clone());
                    else throw new ArgumentException($"Setting {src.GetMainType()} is not cloneable!");
                }
            }
            finally
            {
                if (dst is JalbeNix.Serialization.Xml.ICustomDeserializable dl2) dl2.IsDeserializing = false;
            }
        }

        #endregion

        #region StoreType/FilePath

        /// <summary>
        /// Reads the attribute from the runtime type, so a StoreIn on a derived class takes effect.
        /// </summary>
        public static StoreIn GetStoreType(this ISettings me)
        {
            var att = me.GetType().GetCustomAttribute<StoreInAttribute>();
            if (att != null) return att.StoreIn;
            // in ISettings there is no other way to define "StoreIn"
            else return StoreIn.None;
        }

        /// <summary>
        /// Uses the owner's runtime type, or the declaring type when owner is null. Returns None
        /// when the class has no StoreIn. It also returns None for XmlIgnore properties, unless
        /// ForceLogging is present too, because &amp;&amp; binds tighter than ||. Example: in a
        /// System class, a property with XmlIgnore, ForceLogging and StoreAsUser gives Job.
        /// </summary>
        public static StoreIn GetStoreType(this PropertyInfo property, object owner)
        {
            var cl = owner == null ? property.DeclaringType : owner.GetType();
            var att = cl.GetCustomAttribute<StoreInAttribute>();
            if (att == null || property.GetCustomAttribute<System.Xml.Serialization.XmlIgnoreAttribute>() != null && property.GetCustomAttribute<TubeContracts.Infrastructure.ForceLoggingAttribute>() == null)
                return StoreIn.None;

            if (att.StoreIn == StoreIn.System)
            {
                // Within a System class, StoreAsUser moves a single property into the job
                // store.
                if (property.GetCustomAttribute<JalbeNix.Serialization.Xml.StoreAsUserAttribute>() != null) return StoreIn.Job;
                else return StoreIn.System;
            }
            return att.StoreIn;
        }

        public static string GetFileName(this PropertyInfo property, object owner)
        {
            var placeAs = GetStoreType(property, owner);
            return SaveAsAttribute.GetFileName(property.ReflectedType, placeAs);
        }

        /// <summary>
        /// Strips the extension, then a trailing ".user" (case-insensitive) as well, so
        /// "Main.user.xml" becomes "Main".
        /// </summary>
        public static string GetFileNameWithoutExt(this PropertyInfo property, object owner)
        {
            var placeAs = GetStoreType(property, owner);
            var fileName = Path.GetFileNameWithoutExtension(SaveAsAttribute.GetFileName(property.ReflectedType, placeAs));
            if (fileName.ToLower().EndsWith(".user")) fileName = Path.GetFileNameWithoutExtension(fileName);
            return fileName;
        }

        /// <summary>
        /// Returns an empty string when no DescriptionAttribute is present.
        /// </summary>
        public static string GetDescription(this PropertyInfo property)
        {
            var attr = property.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
            if (attr != null) return attr.Description;
            else return string.Empty;
        }


        #endregion

        #region privates

        /// <summary>
        /// A class whose store is Program, None or Job gives all its public instance properties,
        /// but only when that store is the one requested. A System class is split by StoreAsUser
        /// between Job and System. Properties named "Item" (indexers) are always left out. Example:
        /// a Job class asked for System gives nothing.
        /// </summary>
        static IEnumerable<PropertyInfo> GetStorableProperties(ISettings o, StoreIn store)
        {
            var type = GetStoreType(o);
            switch (type)
            {
                case StoreIn.Program:
                case StoreIn.None:
                case StoreIn.Job:
                    if (type == store)
                        return o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty).Where(prop => prop.Name != "Item");
                    break;
                case StoreIn.System:
                    // A System class is split: StoreAsUser properties go to Job, all the rest
                    // to System.
                    if (store == StoreIn.Job)
                        return o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty).Where(prop => prop.GetCustomAttribute<JalbeNix.Serialization.Xml.StoreAsUserAttribute>() != null && prop.Name != "Item");
                    if (store == StoreIn.System)
                        return o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty).Where(prop => prop.GetCustomAttribute<JalbeNix.Serialization.Xml.StoreAsUserAttribute>() == null && prop.Name != "Item");
                    break;
            }
            // Reached on any store mismatch and for StoreIn values not listed above.
            return Array.Empty<PropertyInfo>();
        }

        #endregion

        #region public

        /// <summary>
        /// adminregistry and ftprule
        /// </summary>
        public static bool IsClonableUsingItself(this ISettings set)
        {
            if (set is IInitializableSettings) return false; // paradox: otherwise the clone would start initializing the cloned original object

            // Returns false as soon as one property cannot be copied by FillClone's rules.
            // Properties that pass are value types, arrays of value types, and non-array
            // ICloneable types such as string. Properties that fail are other arrays and
            // non-ICloneable reference types: int[] passes, while string[] or List<T> fail. Types
            // and Item are exempt.
            var props = set.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);
            // when all are cloned by themselves (especially multidimensional arrays are not cloned by themselves)
            return !props.Any(xFact => !xFact.PropertyType.IsValueType
                && (!xFact.PropertyType.IsArray || !xFact.PropertyType.GetElementType().IsValueType)
                && (
                    !typeof(ICloneable).IsAssignableFrom(xFact.PropertyType) || // settings of type  ICloneable
                    xFact.PropertyType.IsArray
                )
                && xFact.Name != "Types"
                && xFact.Name != "Item"
            );
        }

        /// <summary>
        /// Makes dest hold the same elements as src, ignoring order and matching by Contains. A
        /// null or empty src clears dest. Example: dest {1,2}, src {2,3} removes 1, adds 3 and
        /// returns true. Newly added ICloneable elements are cloned.
        /// </summary>
        public static bool AssignCollection<T>(this ISettings me, ICollection<T> dest, ICollection<T> src)
        {
            if (src == null || src.Count == 0)
            {
                if (dest.Count > 0)
                {
                    dest.Clear();
                    return true;
                }
                else return false;
            }

            // Both lists are built before dest is changed, so dest is not modified while it is
            // being enumerated.
            var newEls = src.Where(@new => !dest.Contains(@new)).ToList();
            var oldEls = dest.Where(old => !src.Contains(old)).ToList();

            foreach (var el in oldEls) dest.Remove(el);

            foreach (var el in newEls) dest.Add(el is ICloneable clone ? (T)clone.Clone() : el);

            return newEls.Count + oldEls.Count > 0;
        }

        /// <summary>
        /// Like AssignCollection, but dest also ends in src's order. Reordering uses Move and
        /// Insert instead of clearing, so existing items stay in place and change notifications
        /// stay fine-grained. Example: dest [A,B,C], src [C,A]: B is removed, giving [A,C]; at i=0,
        /// C is found at 1 and moved to 0, giving [C,A]; at i=1, A is already in place; the result
        /// is true.
        /// </summary>
        public static bool AssignOrdered<T>(this ISettings me, System.Collections.ObjectModel.ObservableCollection<T> dest, System.Collections.ObjectModel.ObservableCollection<T> src)
        {
            if (src == null || src.Count == 0)
            {
                if (dest.Count > 0)
                {
                    dest.Clear();
                    return true;
                }
                else return false;
            }

            var newEls = src.Where(@new => !dest.Contains(@new)).ToList();
            var oldEls = dest.Where(old => !src.Contains(old)).ToList();

            foreach (var el in oldEls) dest.Remove(el);

            bool ret = false;
            for (int i = 0, to = src.Count; i < to; i++)
            {
                var el = src[i];
                if (newEls.Contains(el)) dest.Insert(i, el is ICloneable clone ? (T)clone.Clone() : el);
                else
                {
                    var oldIndex = -1;
                    // The search starts at i because positions before i already match src.
                    for (int j = i; j < dest.Count && oldIndex < 0; j++) if (EqualityComparer<T>.Default.Equals(dest[j], el)) oldIndex = j;
                    // Happens when src holds an element more often than dest, for example a
                    // duplicate, so another copy is inserted.
                    if (oldIndex < 0)
                    {
                        dest.Insert(i, el is ICloneable copy ? (T)copy.Clone() : el);
                        ret = true;
                    }
                    else if (oldIndex != i)
                    {
                        dest.Move(oldIndex, i);
                        ret = true;
                    }
                }
            }

            return ret || newEls.Count + oldEls.Count > 0;
        }


        #endregion

    }


    /// <summary>
    /// Attribute for the Settingsclassas to define where the settings should be stored by default
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class StoreInAttribute : Attribute
    {
        /// <summary>
        /// Without an argument the class defaults to System.
        /// </summary>
        public StoreInAttribute(StoreIn storeIn = StoreIn.System)
        {
            // The parameterless form gives StoreIn.System.
            this.StoreIn = storeIn;
        }

        /// <summary>
        /// Storing Type
        /// </summary>
        public StoreIn StoreIn { get; set; }
    }
}
