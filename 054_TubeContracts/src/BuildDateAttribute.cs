/*
 * Stores a build timestamp on an assembly and reads it back through reflection. The constructor
 * parses the text, and the static helpers return default(DateTime) when the assembly has no such
 * attribute.
 */
using System;
using System.Globalization;
using System.Reflection;

[AttributeUsage(AttributeTargets.Assembly)]
    class BuildDateAttribute : Attribute
    {
    public BuildDateAttribute(string value)
        {
            // Throws FormatException unless the string is exactly fourteen digits in the year,
            // month, day, hour, minute, second pattern.
            DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public DateTime DateTime { get; }

    public static DateTime GetExecutingBuildDate()
        {
        return GetBuildDate(Assembly.GetExecutingAssembly());
        }

    public static DateTime GetBuildDate(Assembly assembly)
        {
        var attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
        return attribute?.DateTime ?? default(DateTime);
        }
    }
