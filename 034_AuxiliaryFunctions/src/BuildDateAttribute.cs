/*
 * Assembly-level attribute carrying a build timestamp in yyyyMMddHHmmss form, parsed with the
 * invariant culture. Text in any other form throws FormatException when the attribute is
 * instantiated.
 */
using System;
using System.Globalization;
using System.Reflection;

[AttributeUsage(AttributeTargets.Assembly)]
class BuildDateAttribute : Attribute
{
    const string dateFormat = "yyyyMMddHHmmss";

    public BuildDateAttribute(string value)
    {
        DateTime = DateTime.ParseExact(value, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    public DateTime DateTime { get; private set; }

    public static DateTime GetExecutingBuildDate()
    {
        return GetBuildDate(Assembly.GetExecutingAssembly());
    }
    public static DateTime GetBuildDate(Assembly assembly)
    {
        var attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
        // Assemblies without the attribute yield default(DateTime) instead of throwing.
        return attribute == null ? default(DateTime) : attribute.DateTime;
    }

}
