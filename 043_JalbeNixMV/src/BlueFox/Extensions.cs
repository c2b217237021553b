using System;
using mv.impact.acquire;

namespace JalbeNix.MV.BlueFox;

internal static class Extensions
{
    /// <summary>
    /// Writes a value within the range of minimum and maximum value of the property.
    /// </summary>
    /// <param name="prop">The property.</param>
    /// <param name="value">The value to be written to the property.</param>
    public static void WriteValueInRange(this PropertyF prop, double value)
        => prop.write(Math.Max(prop.minValue, Math.Min(prop.maxValue, value)));
}
