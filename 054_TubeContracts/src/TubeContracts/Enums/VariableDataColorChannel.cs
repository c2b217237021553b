/*
 * No gray member here, so Red is 0, unlike GrayValueProfileChannelIndex.
 */
namespace TubeContracts.Enums
{
    public enum VariableDataColorChannel
    {
        Red,
        Green,
        Blue,
    }
}
