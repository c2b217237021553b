using System.Collections.Generic;

namespace TubeHardware
{
    /// <summary>
    /// Strobe mode of the stripe cameras; each mode runs the sensor with its own shutter mode.
    /// </summary>
    public class nqStrobeMode
    {
        public nqStrobeMode(uint shutterMode)
        {
            ShutterMode = shutterMode;
        }

        private nqStrobeMode(uint shutterMode, string guiName) : this(shutterMode)
        {
            m_GuiName = guiName;
        }

        private readonly string m_GuiName;

        /// <summary>
        /// Rolling shutter (IS_DEVICE_FEATURE_CAP_SHUTTER_MODE_ROLLING); strobe mode index 0.
        /// </summary>
        public static readonly nqStrobeMode Classic = new nqStrobeMode(0x1, "Classic");

        /// <summary>
        /// Global shutter (IS_DEVICE_FEATURE_CAP_SHUTTER_MODE_GLOBAL); strobe mode index 1.
        /// </summary>
        public static readonly nqStrobeMode Expert = new nqStrobeMode(0x2, "Expert");

        public static nqStrobeMode Default => Classic;

        /// <summary>
        /// The uEye shutter mode (IS_DEVICE_FEATURE_CAP_SHUTTER_MODE_*).
        /// </summary>
        public uint ShutterMode { get; }

        /// <summary>
        /// The names shown for the strobe modes, in the order of the strobe mode index.
        /// </summary>
        public static IEnumerable<string> GUINames()
        {
            return new[] { Classic.m_GuiName, Expert.m_GuiName };
        }

        public string ToGuiString()
        {
            return m_GuiName;
        }

        /// <summary>
        /// The strobe mode shown under this name; any other name gives the default mode.
        /// </summary>
        public static explicit operator nqStrobeMode(string guiName)
        {
            return guiName == Expert.m_GuiName ? Expert : Default;
        }
    }
}
