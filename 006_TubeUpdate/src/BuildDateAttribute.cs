/*
 * Parses a build timestamp stored as an assembly-level attribute in the fixed form yyyyMMddHHmmss
 * with the invariant culture, and returns it for a given assembly or for the executing one.
 */
using System;
using System.Globalization;
using System.Reflection;

[AttributeUsage(AttributeTargets.Assembly)]
class BuildDateAttribute : Attribute
{
    public BuildDateAttribute(string value)
    {
        DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    public DateTime DateTime { get; }

    public static DateTime GetExecutingBuildDate() => GetBuildDate(Assembly.GetExecutingAssembly());

    public static DateTime GetBuildDate(Assembly assembly)
    {
        var attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
        // An assembly without the attribute yields default(DateTime) rather than an exception.
        return attribute == null ? default : attribute.DateTime;
    }
}
