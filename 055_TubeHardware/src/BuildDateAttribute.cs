/*
 * Assembly-level attribute holding a build timestamp string, parsed once into a DateTime, with
 * static helpers reading it back from the executing or a given assembly.
 */
using System;
using System.Globalization;
using System.Reflection;

[AttributeUsage(AttributeTargets.Assembly)]
internal class BuildDateAttribute : Attribute
{
    public BuildDateAttribute(string value)
    {
        // The text must match yyyyMMddHHmmss exactly, or ParseExact throws FormatException.
        DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
    }

    public DateTime DateTime { get; }

    public static DateTime GetExecutingBuildDate()
    {
        return GetBuildDate(Assembly.GetExecutingAssembly());
    }
    
    public static DateTime GetBuildDate(Assembly assembly)
    {
        var attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
        // An assembly without the attribute yields default(DateTime) instead of throwing.
        return attribute == null ? default(DateTime) : attribute.DateTime;
    }
}
