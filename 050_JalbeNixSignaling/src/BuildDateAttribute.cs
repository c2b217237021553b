using System;
using System.Globalization;
using System.Reflection;

[AttributeUsage(AttributeTargets.Assembly)]
internal class BuildDateAttribute : Attribute
{
    /// <summary>
    /// This constructor is called by the CLR when building the metadata for the target
    /// assembly. The parameter to the constructor becomes the value returned by the Value
    /// property accessed via reflection.
    /// </summary>
    public BuildDateAttribute(string value)
    {
        // Throws FormatException unless the value is exactly fourteen digits in yyyyMMddHHmmss;
        // parsing is culture-independent so the same string gives the same date on any machine.
        DateTime = DateTime.ParseExact(value, @"yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    /// <summary>
    /// Gets the build datetime for the calling assembly. The value is stored in metadata
    /// as a string in the format yyyyMMddHHmmss and parsed back to a DateTime.
    /// </summary>
    public DateTime DateTime { get; }

    public static DateTime GetExecutingBuildDate()
    {
        return GetBuildDate(Assembly.GetExecutingAssembly());
    }

    public static DateTime GetBuildDate(Assembly assembly)
    {
        var attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
        // An assembly without the attribute yields default(DateTime), not an exception, so callers
        // must treat DateTime.MinValue as "unknown".
        return attribute == null
            ? default
            : attribute.DateTime;
    }
}
