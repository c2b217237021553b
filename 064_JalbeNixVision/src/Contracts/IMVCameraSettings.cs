using TubeContracts.Configuration;

namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// This interface is to identify attempts to set baud because for most camera the 
    /// setting takes effect when the line is increased.
    /// </summary>
    public interface IMVCameraSettings
    {
        /// <summary>
        /// Serial line speed in bits per second.
        /// </summary>
        int RS232BaudRate { get; set; }
        /// <summary>
        /// When true, the new baud rate is tested on the line before being kept.
        /// </summary>
        bool TestBaudRateOnRS232 { get; set; }
    }
}
