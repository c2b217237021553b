/*
 * Sets and reads left-right and up-down mirroring as independent flags.
 */
namespace JalbeNix.Vision.Contracts
{
    public interface IMirroringControl
    {
        void SetLeftRight(bool isMirrored);
        void SetUpDown(bool isMirrored);
        bool GetLeftRight();
        bool GetUpDown();
    }
}
