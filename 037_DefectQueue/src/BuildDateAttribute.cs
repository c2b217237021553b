/*
 * Reads a build timestamp stored as an assembly attribute: the constructor parses a fourteen-digit
 * invariant-culture string, and the static helpers fetch it from an assembly.
 */
using System;
using System.Globalization;
using System.Reflection;

[AttributeUsage(AttributeTargets.Assembly)]
internal class BuildDateAttribute : Attribute
{
    public BuildDateAttribute(string value)
    {
        DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss",
                                       CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    public DateTime DateTime { get; }

    public static DateTime GetExecutingBuildDate()
    {
        return GetBuildDate(Assembly.GetExecutingAssembly());
    }

    public static DateTime GetBuildDate(Assembly assembly)
    {
        var attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
        // Without the attribute, DateTime's default value is returned.
        return attribute == null ?
            default :
            attribute.DateTime;
    }
}
