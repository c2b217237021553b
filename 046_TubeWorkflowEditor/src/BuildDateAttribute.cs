#nullable enable

using System;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Assembly trait associating a build date with the assembly.
/// </summary>
[AttributeUsage(System.AttributeTargets.Assembly)]
class BuildDateAttribute : Attribute
{
    /// <summary>
    /// Initializes a new <see cref="BuildDateAttribute"/> with the specified build date string.
    /// </summary>
    /// <param name="value">
    /// string that represents the build date.
    /// It must be in the format yyyyMMddHHmmss.
    /// </param>
    public BuildDateAttribute(string value)
    {
        // Throws FormatException if the string does not match the pattern exactly, so a malformed
        // attribute fails when the attribute is read, not at build time.
        DateTime = DateTime.ParseExact(
            value,
            "yyyyMMddHHmmss",
            CultureInfo.InvariantCulture,
            DateTimeStyles.None);
    }

    /// <summary>
    /// Gets the build date associated with the assembly.
    /// </summary>
    public DateTime DateTime { get; }

    public static DateTime GetExecutingBuildDate()
    {
        return GetBuildDate(Assembly.GetExecutingAssembly());
    }

    public static DateTime GetBuildDate(Assembly assembly)
    {
        var attrib = assembly.GetCustomAttribute<BuildDateAttribute>();
        // An assembly without the attribute yields default(DateTime), so callers must treat
        // DateTime.MinValue as "unknown".
        return attrib?.DateTime ?? default;
    }
}
