/*
 * Marks an assembly with a build timestamp parsed from a fixed yyyyMMddHHmmss string and reads it
 * back from a given or the executing assembly, giving default(DateTime) when the attribute is
 * absent.
 */
using System;
using System.Globalization;
using System.Reflection;

[AttributeUsage(AttributeTargets.Assembly)]
class BuildDateAttribute : Attribute
{
    public BuildDateAttribute(string value)
    {
        // ParseExact throws a FormatException unless the string matches the pattern exactly.
        DateTime = DateTime.ParseExact
        (
            value, "yyyyMMddHHmmss",
            CultureInfo.InvariantCulture,
            DateTimeStyles.None
        );
    }
    public DateTime DateTime { get; }
    public static DateTime GetExecutingBuildDate()
    {
        var assembly = Assembly.GetExecutingAssembly();
        return GetBuildDate(assembly);
    }

    public static DateTime GetBuildDate(Assembly assembly)
    {
        var attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
        if (attribute == null)
            return default(DateTime);

        return attribute.DateTime;
    }
}
