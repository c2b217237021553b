using System.Reflection;

namespace JalbeNix.Vision.Data
{
    static class PropertyResolver
    {
        /// <summary>
        /// Looks only for a non-public instance bool property named propertyName + "Supported"; a
        /// public one is not found, and a non-bool one throws on the cast.
        /// </summary>
        public static bool PropertyIsSupported(object instance, string propertyName)
        {
            // determine whether the given property exists and is truly supported.
            // note: if the property does not exist, it is by default supported. This
            // allows the supportness flag to be omitted for classes that don't override.

            string supportedPropertyName = propertyName + "Supported";

            // get the support property.

            PropertyInfo propertyInfo = instance
                .GetType()
                .GetProperty(supportedPropertyName, BindingFlags.NonPublic | BindingFlags.Instance);

            // if the support property does not exist, get it out of the way: those are supported by default.

            if (propertyInfo == null) return true;

            // forward the question to the supportness property.

            bool result = (bool)propertyInfo.GetValue(instance, null);

            // For "FrameRate" the flag property read is "FrameRateSupported".
            return result;
        }
    }
}
