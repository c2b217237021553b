namespace TubeContracts.IO
{
    /// <summary>
    /// Exposes an AssignFrom method responsible for shallow copying.
    /// </summary>
    public interface IAssignable
    {
        /// <summary>
        /// Shallow copies the contents of <paramref name="from"/> into the current object.
        /// </summary>
        /// <param name="from">Source of the copy.</param>
        void AssignFrom(IAssignable from);
    }
}
