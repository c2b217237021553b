using System;
using System.Globalization;
using System.Reflection;

[AttributeUsage(AttributeTargets.Assembly)]
class BuildDateAttribute : Attribute
{
	public BuildDateAttribute(string value)
	{
		// The string must be exactly fourteen digits in this layout, for example "20240131174502";
		// any other format makes ParseExact throw, which stops the attribute from being read.
		DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None);
	}

	public DateTime DateTime { get; }

	/// <summary>
	/// Method returns the build date of the executing assembly. Assemblies without an embedded build date return the default value.
	/// </summary>
	public static DateTime GetExecutingBuildDate()
	{
		return GetBuildDate(Assembly.GetExecutingAssembly());
	}

	/// <summary>
	/// Method returns the build date of the given assembly. Assemblies without an embedded build date return the default value.
	/// </summary>
	public static DateTime GetBuildDate(Assembly assembly)
	{
		BuildDateAttribute attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
		// An assembly that carries no BuildDate attribute yields default(DateTime) instead of
		// throwing, so callers should treat that value as "unknown".
		return attribute == null ? default(DateTime) : attribute.DateTime;
	}
}
