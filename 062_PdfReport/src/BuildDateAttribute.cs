/*
 * Parses a build timestamp stored in an assembly-level attribute as yyyyMMddHHmmss text; the
 * lookups return default(DateTime) when the assembly carries no such attribute.
 */
using System;
using System.Globalization;
using System.Reflection;

[AttributeUsage(AttributeTargets.Assembly)]
class BuildDateAttribute: Attribute
{
    public BuildDateAttribute(string value)
    {
        // The exact invariant-culture format means text of any other shape throws FormatException
        // when the attribute is instantiated.
        DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None);
    }
    public DateTime DateTime { get; }

    public static DateTime GetExecutingBuildDate()
    {
        return GetBuildDate(Assembly.GetExecutingAssembly());
    }

    public static DateTime GetBuildDate(Assembly assembly)
    {
        var attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
        return attribute == null ? default : attribute.DateTime;
    }
}
