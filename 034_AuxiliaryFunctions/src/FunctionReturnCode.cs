namespace AuxiliaryFunctions
{
    /// <summary>
    /// Return codes of helper functions. TubeUpdate imports it with 'using static' and calls no
    /// member of it yet, so it holds none.
    /// </summary>
    public static class FunctionReturnCode
    {
    }
}
