/*
 * Assembly-level attribute holding a build timestamp parsed from a compact string, with helpers
 * that read it back from an assembly.
 */
using System;
using System.Reflection;
using System.Globalization;

// ReSharper disable once CheckNamespace
[AttributeUsage(AttributeTargets.Assembly)]
class BuildDateAttribute : Attribute
{
    public BuildDateAttribute(string value)
    {
        // The string must match the fixed-width digit pattern exactly under invariant culture;
        // anything else makes ParseExact throw FormatException.
        DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    public DateTime DateTime { get; }

    public static DateTime GetExecutingBuildDate() => GetBuildDate(Assembly.GetExecutingAssembly());

    public static DateTime GetBuildDate(Assembly assembly)
    {
        BuildDateAttribute attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
        // An assembly without the attribute yields default(DateTime) instead of an exception.
        return attribute != null ? attribute.DateTime : new DateTime();
    }
}
