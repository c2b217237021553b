namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// assign the values of another settings object to this one
    /// </summary>
    public interface IAssignableSettings
    {
        /// <summary>
        /// Copies the values of other into this object.
        /// </summary>
        void Assign(object other);
    }
}
