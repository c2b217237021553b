/// <summary>
/// Assembly-level attribute that holds a build timestamp, parsed once in the constructor from a
/// fixed 14-digit yyyyMMddHHmmss string; the static helpers read it back from an assembly through
/// reflection.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Assembly)]
internal class BuildDateAttribute : System.Attribute {
    public BuildDateAttribute(string value) {
        DateTime = System.DateTime.ParseExact(value,
            "yyyyMMddHHmmss",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None);
    }

    public System.DateTime DateTime { get; }

    public static System.DateTime GetExecutingBuildDate() {
        return GetBuildDate(System.Reflection.Assembly.GetExecutingAssembly());
    }

    public static System.DateTime GetBuildDate(System.Reflection.Assembly assembly) {
        // Stays default(DateTime), which is DateTime.MinValue, when the assembly carries no
        // BuildDateAttribute.
        System.DateTime result = default;
        BuildDateAttribute attribute = System.Reflection.CustomAttributeExtensions.GetCustomAttribute<BuildDateAttribute>(assembly);
        if (attribute != null) {
            result = attribute.DateTime;
        }

        return result;
    }
}
