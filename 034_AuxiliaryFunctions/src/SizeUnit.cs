using System.ComponentModel;

namespace AuxiliaryFunctions
{
    /// <summary>
    /// Defines the possible size units
    /// </summary>
    public enum SizeUnit
    {
        /// <summary>
        /// Automatically select unit.
        /// </summary>
        Auto,
        /// <summary>
        /// Size in bytes.
        /// </summary>
        Bytes,
        /// <summary>
        /// Size in kilobytes.
        /// </summary>
        [Description("Kilobytes")]
        KB,
        /// <summary>
        /// Size in megabytes.
        /// </summary>
        [Description("Megabytes")]
        MB,
        /// <summary>
        /// Size in gigabytes.
        /// </summary>
        [Description("Gigabytes")]
        GB,
        /// <summary>
        /// Size in terabytes.
        /// </summary>
        [Description("Terabytes")]
        TB,
        /// <summary>
        /// Size in petabytes.
        /// </summary>
        [Description("Petabytes")]
        PB,
        /// <summary>
        /// Size in exabytes.
        /// </summary>
        [Description("Exabytes")]
        EB,
        /// <summary>
        /// Size in zettabytes.
        /// </summary>
        [Description("Zettabytes")]
        ZB,
        /// <summary>
        /// Size in yottabytes.
        /// </summary>
        [Description("Yottabytes")]
        YB
    }
}
