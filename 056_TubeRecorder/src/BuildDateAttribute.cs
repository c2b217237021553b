/*
 * Reads an assembly's build time from an attribute that carries it as a yyyyMMddHHmmss string,
 * parsed once with the invariant culture when the attribute is constructed.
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
        // An assembly without the attribute yields default(DateTime), not an exception.
        return attribute?.DateTime ?? new DateTime();
    }
}
