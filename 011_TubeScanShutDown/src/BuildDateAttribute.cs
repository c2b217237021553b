/*
 * Turns a yyyyMMddHHmmss string, applied to an assembly as an attribute, into a DateTime that the
 * static helpers read back from a given assembly or the running one.
 */
using System;
using System.Reflection;

[AttributeUsage(AttributeTargets.Assembly)]
class BuildDateAttribute : Attribute
{
    public BuildDateAttribute(string value)
    {
        // ParseExact with invariant culture throws FormatException unless the text matches the
        // fourteen-digit pattern exactly.
        DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
    }
    
    public DateTime DateTime { get; }
    
    public static DateTime GetExecutingBuildDate()
    {
        return GetBuildDate(Assembly.GetExecutingAssembly());
    }
    
    public static DateTime GetBuildDate(Assembly assembly)
    {
        // An assembly without the attribute yields default(DateTime) instead of throwing.
        if (!(assembly.GetCustomAttribute<BuildDateAttribute>() is BuildDateAttribute attribute))
            return default(DateTime);

        return attribute.DateTime;
    }
}
