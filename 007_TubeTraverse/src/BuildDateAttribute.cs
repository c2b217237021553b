/*
 * Records a build timestamp on an assembly and reads it back. The constructor parses a 14-digit
 * yyyyMMddHHmmss string with the invariant culture and throws FormatException on any other shape.
 * GetBuildDate returns default(DateTime) when the assembly carries no such attribute.
 */
using System;
using System.Globalization;
using System.Reflection;

[AttributeUsage(AttributeTargets.Assembly)]
internal class BuildDateAttribute : Attribute
{
    public BuildDateAttribute(string value)
    {
        DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    public DateTime DateTime { get; }

    public static DateTime GetExecutingBuildDate()
    {
        return GetBuildDate(Assembly.GetExecutingAssembly());
    }

    public static DateTime GetBuildDate(Assembly assembly)
    {
        BuildDateAttribute attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
        return attribute != null
            ? attribute.DateTime
            : default;
    }
}
