/*
 * Reads a build timestamp from an assembly-level attribute, parsing it from a fixed-format string
 * and returning it for the given or executing assembly.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Ict.Tube.TubeUtilities
{
    [AttributeUsage(AttributeTargets.Assembly)]
    class BuildDateAttribute : Attribute
    {
        public BuildDateAttribute(string value)
        {
            // ParseExact throws FormatException unless the text is exactly yyyyMMddHHmmss.
            DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        public DateTime DateTime { get; }

        static public DateTime GetExecutingBuildDate()
        {
            return GetBuildDate(Assembly.GetExecutingAssembly());
        }

        static public DateTime GetBuildDate(Assembly assembly)
        {
            var attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
            // A missing attribute returns DateTime.MinValue instead of throwing.
            if (attribute == null)
                return default(DateTime);

            return attribute.DateTime;
        }
    }
}
