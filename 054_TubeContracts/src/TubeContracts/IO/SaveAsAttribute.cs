/*
 * Chooses the storage file name for a type. A name from the type's own SaveAsAttribute wins;
 * otherwise the name is built from the type name with an extension that depends on the storage
 * location.
 */
using System;
using System.Reflection;

namespace TubeContracts.IO
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class SaveAsAttribute : Attribute
    {
        public SaveAsAttribute(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; set; }

        public static string GetFileName(Type storeType, StoreIn storageType)
        {
            var defaultStorageName = storeType.Name + ".xml";
            if (storageType == StoreIn.Job)
            {
                // For a type named Foo, Job storage gives "Foo.User.xml" and any other StoreIn
                // value gives "Foo.xml".
                defaultStorageName = storeType.Name + ".User.xml";
            }

            // Passing false ignores attributes on base classes, so a subclass without its own
            // attribute falls back to the default name.
            var saveAttribute = storeType.GetCustomAttribute<SaveAsAttribute>(false);

            if (saveAttribute != null)
            {
                defaultStorageName = saveAttribute.FileName;
            }

            return defaultStorageName;
        }
    }
}
