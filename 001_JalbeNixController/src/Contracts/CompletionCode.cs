namespace JalbeNix.Controller.Contracts
{
    /// <summary>
    /// Result code of a camera call; Success is the camera API's 0.
    /// </summary>
    public enum CompletionCode
    {
        Success = 0
    }
}
