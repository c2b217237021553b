using System;
using System.Reflection;

/// <summary>
/// /// Specifies the generic Build Date of an assembly
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
internal class BuildDateAttribute : Attribute
{
    /// <summary>
    /// The value must match yyyyMMddHHmmss exactly under the invariant culture, e.g.
    /// "20240131235900"; any other shape throws FormatException while the attribute is read.
    /// </summary>
    public BuildDateAttribute(string value)
    {
        this.DateTime = DateTime.ParseExact(
            value,
            "yyyyMMddHHmmss",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None);
    }

    /// <summary>
    /// /// The Build Date in readable format
    /// </summary>
    public DateTime DateTime { get; }

    /// <summary>
    /// /// Get the current assembly build date
    /// </summary>
    public static DateTime GetExecutingBuildDate()
    {
        return GetBuildDate(Assembly.GetExecutingAssembly());
    }

    /// <summary>
    /// /// Get the build date of a specific assembly. usually used like this:
    /// BuildDateAttribute.GetBuildDate(Assembly.GetAssembly(typeof(ClassInAssembely))
    /// </summary>
    public static DateTime GetBuildDate(Assembly assembly)
    {
        var attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
        if (attribute == null)
        {
            // An assembly without the attribute yields DateTime.MinValue instead of throwing, so
            // callers must treat that value as unknown.
            return default(DateTime);
        }

        return attribute.DateTime;
    }
}
