/*
 * Holds two system-stored camera settings, the RS-232 baud rate and a flag for testing it, and
 * reports MVCameraSettings as its only settings type. Each setter raises PropertyChanged only when
 * the new value differs from the current one.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TubeContracts.Configuration;
using TubeContracts.IO;

namespace JalbeNix.MV
{
    /// <summary>
    /// Implements the IMVCameraSettings interface.
    /// </summary>

    [StoreIn(StoreIn.System)]
    public class MVCameraSettings : IMVCameraSettings, ISettings
    {
        /// <summary>
        /// A new single-element array is built on every read.
        /// </summary>
        public IEnumerable<SettingsType> Types => new SettingsType[]
        {
            SettingsType.MVCameraSettings
        };

        /// <summary>
        /// Gets or sets the baud rate on RS232 (Defaults to 115200 bps).
        /// </summary>
        /// <value>The baudrate on RS232.</value>
        [Description("Baudrate of the RS 232 interface (9600, 19200, 38400, 57600 or 115200 are supported). Defaults to 9600")]
        public int RS232BaudRate
        {
            get { return m_RS232BaudRate; }
            set
            {
                // Assigning the current value again raises no PropertyChanged event.
                if (m_RS232BaudRate != value)
                {
                    m_RS232BaudRate = value;
                    NotifyPropertyChanged(nameof(RS232BaudRate));
                }
            }
        }



        public bool TestBaudRateOnRS232
        {
            get => m_TestBaudRateOnRS232;
            set
            {
                if (m_TestBaudRateOnRS232 != value)
                {
                    m_TestBaudRateOnRS232 = value;
                    NotifyPropertyChanged(nameof(TestBaudRateOnRS232));
                }
            }
        }

        /// <summary>
        /// The empty default handler lets NotifyPropertyChanged invoke the event without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };

        /// <summary>
        /// The setters pass nameof explicitly, so the CallerMemberName default is not used by them.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// These initial values, 115200 and true, apply to any instance until its setters assign
        /// other values.
        /// </summary>
        private int m_RS232BaudRate = 115200;
        private bool m_TestBaudRateOnRS232 = true;
    }
}
