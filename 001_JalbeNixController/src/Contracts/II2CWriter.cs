namespace JalbeNix.Controller.Contracts
{
    /// <summary>
    /// Raw byte transport to a serial-bus device.
    /// </summary>
    public interface II2CWriter
    {
        void Write(byte[] data);

        bool Read(byte[] request, out byte[] response);

        /// <summary>
        /// With no length given, a read returns 2 bytes, one 16-bit word.
        /// </summary>
        bool Read(out byte[] response, int len = 2);

        /// <summary>
        /// Drops what the device has pending.
        /// </summary>
        void Reset();

        /// <summary>
        /// Users of the bus lock this object around their calls.
        /// </summary>
        object SyncObject { get; }

        /// <summary>
        /// Most bytes one write or read may carry.
        /// </summary>
        int MaxPackageLen { get; }
    }
}
