/*
 * Holds a build timestamp in yyyyMMddHHmmss form at assembly level and parses it once in the
 * constructor. The static helpers read it back from an assembly through reflection.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Assembly)]
class BuildDateAttribute : Attribute
{
    public BuildDateAttribute(string value)
    {
        // The exact format and invariant culture mean any other layout throws here, e.g.
        // "20240101123000" parses but "2024-01-01" does not.
        DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None);
    }
    public DateTime DateTime { get; }

    /// <summary>
    /// Gets the build date of the executing assembly.
    /// </summary>
    public static DateTime GetExecutingBuildDate()
    {
        return GetBuildDate(Assembly.GetExecutingAssembly());
    }

    public static DateTime GetBuildDate(Assembly assembly)
    {
        var attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
        // An assembly without the attribute yields default(DateTime) instead of throwing.
        if (attribute == null)
            return new DateTime();

        return attribute.DateTime;
    }
}
