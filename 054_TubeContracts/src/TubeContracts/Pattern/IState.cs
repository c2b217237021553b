/*
 * Defines a named state that points to a Next state of reference type T and has a CanChange flag.
 */
namespace TubeContracts.Pattern
{
    public interface IState<T> where T : class 
    {

        string Name { get; }

        T Next { get; }

        bool CanChange { get; }
    }
}
