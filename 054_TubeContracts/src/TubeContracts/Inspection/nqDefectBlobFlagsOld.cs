/*
 * Older ushort blob flags. Unlike nqDefectBlobFlags, this enum has no Flags attribute, and the
 * primary type bit is 32, not 1.
 */
namespace TubeContracts.Inspection
{
    public enum nqDefectBlobFlagsOld : ushort
    {
        dbfHasPosition = 1,
        dbfHasDefectPixels = 2,
        dbfHasLivePixels = 4,
        dbfInBackground = 8,
        dbfInForeground = 16,

        dbfBlobDefectTypePrimary = 32,
        dbfBlobDefectTypeSecondary = 64,
        dbfBlobDefectTypeMatrix = 128,
    }
}
