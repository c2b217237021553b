using System;
using System.Xml.Serialization;

namespace TubeContracts.Inspection
{
    /// <summary>
    /// Bit values must match the algorithm's defect flags. Bits marked XmlIgnore are left out of
    /// XML serialization, and ANY_DEFECT excludes those status bits so they never count as a
    /// defect.
    /// </summary>
    [Flags]
    [Serializable]
    public enum nqDefectBlobFlags : int
    {
        dbfBlobDefectTypePrimary = 1,
        dbfBlobDefectTypeSecondary = 2,
        dbfBlobDefectTypeMatrix = 4,
        dbfStreak = 8,
        dbfRepeat = 16,
        dbfBlobDefectSmall = 512,
        dbfBlobDefectMedium = 1024,
        dbfBlobDefectLarge = 2048,
        dbfSplash = 4096,
        dbfStructure = 8192,
        [XmlIgnore]
        dbfHasLivePixels = 16384,
        [XmlIgnore]
        dbfHeaderNotV0 = 32768,
        SEVERITY_MINOR = 1 << 25, //see the definition in algorithm DefectFlags.h
        SEVERITY_MAJOR = 1 << 26, //see the definition in algorithm DefectFlags.h
        SEVERITY_CRITICAL = 1 << 27, //see the definition in algorithm DefectFlags.h
        [XmlIgnore]
        ANY_DEFECT = SEVERITY_CRITICAL | SEVERITY_MAJOR | SEVERITY_MINOR | dbfBlobDefectSmall | dbfBlobDefectMedium | dbfBlobDefectLarge
            | dbfBlobDefectTypePrimary | dbfBlobDefectTypeSecondary | dbfBlobDefectTypeMatrix | dbfStreak | dbfRepeat | dbfSplash | dbfStructure,
        /// <summary>
        /// Status bit: the blob has unstructured pixels on the feature map.
        /// </summary>
        [XmlIgnore]
        NoPixelData = 1 << 16,
        Bright = 1 << 17,
        Faint = 1 << 18,
    }
}
