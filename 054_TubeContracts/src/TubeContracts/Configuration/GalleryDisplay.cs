/*
 * Gallery layout choice; Off comes first and is therefore the default.
 */
namespace TubeContracts.Configuration
{
    public enum GalleryDisplay
    {
        Off, Horizontal, Vertical
    }
}
