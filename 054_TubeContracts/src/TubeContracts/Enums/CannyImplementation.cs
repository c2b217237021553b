namespace TubeContracts.Enums
{

    public enum CannyImplementation
    {
        /// <summary>
        /// Three alternative implementations of the same Canny step; the member picks which one
        /// runs.
        /// </summary>
        original,                // original code
        optimized,               // optimized, but to some extent sequential code
        fastest                  // C++ AMP based optimization
    }
}
