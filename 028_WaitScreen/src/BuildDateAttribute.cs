/*
 * Parses a build timestamp stored on an assembly as a fourteen-digit yyyyMMddHHmmss string.
 * Parsing runs when GetCustomAttribute builds the attribute, so a malformed string throws there.
 * An assembly without the attribute yields default(DateTime).
 */
using System;
using System.Reflection;
using System.Globalization;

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
        return attribute == null ? default(DateTime) : attribute.DateTime;
    }
}
