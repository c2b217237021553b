/*
 * Reads a build timestamp stored on the assembly as a yyyyMMddHHmmss string attribute and returns
 * it parsed, or DateTime's default value when the assembly has no such attribute.
 */
using System;
using System.Reflection;
using System.Globalization;

[AttributeUsage(AttributeTargets.Assembly)]
class BuildDateAttribute : Attribute
{
    public BuildDateAttribute(string value)
    {
        // ParseExact throws FormatException unless the string matches the fourteen-digit pattern
        // exactly.
        DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    public DateTime DateTime { get; }

    public static DateTime GetExecutingBuildDate()
    {
        return GetBuildDate(Assembly.GetExecutingAssembly());
    }

    public static DateTime GetBuildDate(Assembly assembly)
    {
        BuildDateAttribute attr = assembly.GetCustomAttribute<BuildDateAttribute>();
        if (attr == null)
            return default;
        return attr.DateTime;
    }
}
