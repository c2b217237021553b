namespace TubeContracts.Structs
{
    /// <summary>
    /// store the registration information
    /// </summary>
    public struct sRegistration
    {
        public int RegX;

        public int RegY;

        /// <summary>
        /// for some error reason we thought that we may have a wrong registration
        /// </summary>
        public bool MayBeWrong;

        /// <summary>
        /// The origin registration, not flagged as possibly wrong.
        /// </summary>
        public static readonly sRegistration Zero = new sRegistration { RegX = 0, RegY = 0, MayBeWrong = false };
    }
}
