using System.ComponentModel;

namespace TubeContracts.Pattern
{
    public static class PropertyChangedEventArgsExtension
    {
        /// <summary>
        /// Checks whether this is a wildcard argument i.e. stating all properties can have changed
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public static bool IsWildcard(this PropertyChangedEventArgs arg)
        {
            // A null or empty name means every property may have changed, so listeners should
            // refresh everything.
            return string.IsNullOrEmpty(arg.PropertyName);
        }
    }
}
