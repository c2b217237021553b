using System;
using System.Reflection;
using System.Globalization;

[AttributeUsage( AttributeTargets.Assembly)]
class BuildDateAttribute : System.Attribute
{
    // Constructs an instance of the BuildDateAttribute.
    // value = the date the build occurrs on.
   public BuildDateAttribute(string value)
   {
      // The value must be exactly fourteen digits, year through second, in that order. Any other
      // form makes ParseExact throw a FormatException when the attribute is read.
      DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
   }
   public DateTime DateTime {get; }

   /// <summary>
   /// Retrieves the build date of the executing assembly.
   /// </summary>
   /// <returns>The build date of the executing assembly.</returns>
   public static DateTime GetExecutingBuildDate()
   {
      return BuildDateAttribute.GetBuildDate(Assembly.GetExecutingAssembly());
   }

   /// <summary>
   /// Retrieves the build date of an assembly.
   /// </summary>
   /// <param name="assembly">The assembly to retrieve the build date from.</param>
   /// <returns>The build date, or the default date if the assembly has none.</returns>
   public static DateTime GetBuildDate(Assembly assembly)
   {
      BuildDateAttribute attrib = (
         BuildDateAttribute)assembly.GetCustomAttribute<BuildDateAttribute>();

      // An assembly without the attribute yields DateTime's default value instead of an exception,
      // so callers must treat that value as "no build date".
      if (attrib == null) return new DateTime();
      return attrib.DateTime;
   }
}
