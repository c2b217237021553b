/*
 * Result window display states; Hidden is 0 and so the default.
 */
namespace TubeContracts.Enums
{
    public enum ResultWindowState
    {
        Hidden,
        Visible,
        Icon
    }
}
