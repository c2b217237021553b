/*
 * A one-method contract for objects whose contents can be reset through Clear.
 */
namespace TubeContracts.Configuration
{
    public interface IClearable
    {
        void Clear();
    }
}
