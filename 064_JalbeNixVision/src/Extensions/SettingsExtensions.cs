/*
 * Gives four settings and statistics interfaces a PropertyIsSupported extension; each overload
 * passes its arguments unchanged to PropertyResolver.PropertyIsSupported.
 */
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;

namespace JalbeNix.Vision.Extensions
{
    public static class SettingsExtensions
    {
        /// <summary>
        /// Overloads bind by the receiver's static type, so a variable typed as one of these four
        /// interfaces picks its matching overload at compile time.
        /// </summary>
        public static bool PropertyIsSupported(this ICameraSettings settings, string propertyName)
        {
            return PropertyResolver.PropertyIsSupported(settings, propertyName);
        }

        public static bool PropertyIsSupported(this IGainSettings settings, string propertyName)
        {
            return PropertyResolver.PropertyIsSupported(settings, propertyName);
        }

        public static bool PropertyIsSupported(this IBlackLevelSettings settings, string propertyName)
        {
            return PropertyResolver.PropertyIsSupported(settings, propertyName);
        }

        public static bool PropertyIsSupported(this IAcquisitionStatistics settings, string propertyName)
        {
            return PropertyResolver.PropertyIsSupported(settings, propertyName);
        }
    }
}
