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
    }
}
