/*
 * Drives a serial-to-I2C bridge chip through a camera's serial port, framing each I2C transfer as
 * an 'S' start byte, device address, length, payload and a closing byte, and reading the chip's
 * status register after each DirectWrite. The constructor configures the port once per camera: it
 * forces the port to the chip's expected start rate, probes the chip, then moves both chip and
 * port to the configured rate. Public writes go through a DelayedWriter into DirectWrite, which
 * retries and records the result in the IO controller's LastI2CStatus. Port access runs under one
 * lock, exposed as SyncObject, and WriteBuffer and ReadBuffer send their data zero-padded to a
 * multiple of four bytes.
 */
using mv.impact.acquire;
using mv.impact.acquire.GenICam;
using NLog;
using JalbeNix.Controller.Contracts;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using Error = mv.impact.acquire.TDMR_ERROR;
using Register = JalbeNix.MV.BlueCougar.SC18IM700_Register;

namespace JalbeNix.MV.BlueCougar {
    /// <summary>
    /// This is the driver class for SC18IM700 serial IO bridge chip.
    /// </summary>
    public class RS232 : II2C, II2CWriter {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Tried in this order by TestBaudRate when the chip does not answer at the port's current
        /// rate; the port is switched to each rate in turn.
        /// </summary>
        private static readonly int[] SC18IM700_SUPPORTED_BAUD_RATES = {
            9600,
            19200,
            38400,
            57600,
            115200
        };

        /// <summary>
        /// Looked up on every access, so ConfigureForI2C reads the current frequency setting each
        /// time it runs.
        /// </summary>
        private static IHardwareSettings HardwareSettings => ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;

        /// <summary>
        /// Alignment size of the data buffer used when writing via RS232. This alignment is mandatory.
        /// </summary>
        private class AlignedByteBuffer {
            /// <summary>
            /// Keeps the caller's array when its length is already a multiple of four; otherwise it
            /// copies it into a larger zero-filled array. TransferSize stays the unpadded length,
            /// so the port sends only the real bytes, e.g. the 3-byte LED command gets a 4-byte
            /// Data array but a TransferSize of 3.
            /// </summary>
            private AlignedByteBuffer( byte[] bytes ) {
                TransferSize = bytes.Length;
                int alignedSize = AlignSize( bytes.Length );
                if ( alignedSize != bytes.Length ) {
                    Data = new byte[alignedSize];
                    bytes.CopyTo( Data, 0 );
                } else {
                    Data = bytes;
                }
            }

            public int TransferSize { get; }
            public byte[] Data { get; }

            /// <summary>
            /// Rounds up to the next multiple of four: 7 gives remainder 3 and 4 - 3 + 7 = 8, while
            /// 8 stays 8 and 0 stays 0.
            /// </summary>
            private static int AlignSize( int size ) {
                int reminder = size % 4;
                if ( reminder == 0 ) {
                    return size;
                }

                return 4 - reminder + size;
            }

            /// <summary>
            /// Lets the framing methods return or pass plain byte arrays where an AlignedByteBuffer
            /// is expected, so padding happens at that conversion without extra code.
            /// </summary>
            public static implicit operator AlignedByteBuffer( byte[] data ) {
                return new AlignedByteBuffer( data );
            }
        }

        public IAcquisitionDevice Camera { get; }
        const Int32 I2C_MASTER_ADDRESS = 0x20; // master address for I2C baud rate configuration.

        /// <summary>
        /// DirectWrite stores each transfer's result in this service's LastI2CStatus, and
        /// TestBaudRate reads it back to decide whether the chip answered.
        /// </summary>
        readonly IIOControlService m_Controller = ServiceExtensions.Services[ServiceType.IOControl] as IIOControlService;
        /// <summary>
        /// Supplies the target baud rate and whether the start-up probe runs.
        /// </summary>
        readonly IMVCameraSettings m_MVCameraSettings = ServiceExtensions.Settings[SettingsType.MVCameraSettings] as IMVCameraSettings;
        private readonly byte m_I2cDeviceAddress;

        /// <summary>
        /// Returns the same object the methods here lock, so a caller can hold it across several
        /// calls; C# locks are reentrant, so the methods still work on the thread holding it.
        /// </summary>
        public object SyncObject => m_Lock;

        /// <summary>
        /// Built in the constructor around DirectWrite; public Write hands data to it instead of
        /// writing to the port.
        /// </summary>
        readonly DelayedWriter m_DelayedWriter;
        readonly mvSerialInterfaceControl m_SerialInterface;
        const int SC18IM700_INITIAL_BAUD_RATE = 9600;
        /// <summary>
        /// Set at the end of the constructor; on an I2C time-out, DirectWrite throws once more than
        /// 20 seconds have passed since then.
        /// </summary>
        readonly DateTime m_StartTime;
        /// <summary>
        /// True only while TestBaudRate probes. It makes DirectWrite stop after the first failed
        /// attempt instead of retrying, and DirectWrite clears it when the chip answers OK, which
        /// ends the probe loop.
        /// </summary>
        bool m_InTestMode;
        const int INIT_SLEEP_TIME = 100;
        object m_Lock = new object();

        /// <summary>
        /// Only the first bridge object created for a camera configures the serial port; later ones
        /// go straight to creating the writer and draining stale input. Configuration enables the
        /// port, forces it to 9600 baud, probes the chip and then moves chip and port to the
        /// configured rate.
        /// </summary>
        public RS232( IAcquisitionDevice cam, byte i2cDeviceAddress ) {
            Camera = cam;
            Camera camera = cam as Camera;
            m_SerialInterface = camera.SerialInterfaceControl;

            m_I2cDeviceAddress = i2cDeviceAddress;
            if ( !camera.IsSerialInterfaceConfigured ) {
                m_SerialInterface.mvSerialInterfaceEnable.write( TBoolean.bTrue );
                var baudRate = (int)m_SerialInterface.mvSerialInterfaceBaudRate.read();
                // A different stored rate is only warned about; the port is switched back so its
                // rate matches the chip before the first command.
                if ( baudRate != SC18IM700_INITIAL_BAUD_RATE ) {
                    log.Warn( $"Baud rate of {baudRate} loaded from camera settings, although {SC18IM700_INITIAL_BAUD_RATE} baud were expected." );
                    // set to initial value of SC18IM700 chip
                    m_SerialInterface.mvSerialInterfaceBaudRate.write( (long)SC18IM700_INITIAL_BAUD_RATE );
                }

                // Must run before SetBaudRate, because the rate change is sent to the chip at
                // whatever port rate the probe left in place.
                TestBaudRate();
                SetBaudRate( m_MVCameraSettings.RS232BaudRate );
                // Marks the camera so bridges created for it later skip this sequence.
                camera.IsSerialInterfaceConfigured = true;
            }

            m_DelayedWriter = new DelayedWriter( DirectWrite );
            m_StartTime = DateTime.Now;

            // Drops any bytes left in the receive buffer so the first read does not see replies to
            // earlier commands.
            ClearRXBuffers();
        }

        /// <summary>
        /// Resets the RS232 bridge chip. Only to be used in emergency cases in which datagrams became out of sync between client and server,
        /// e.g. when a client crashed during a transfer.
        /// </summary>
        public void Reset() {
            // Sends 32 zero bytes, then drains the receive side; each step takes the shared lock
            // on its own, not both together.
            ClearTXBuffer();
            ClearRXBuffers();
        }

        /// <summary>
        /// Configures the GPIO ports on the RS232 bridge for use with I2C. Necessary e.g. after a server restart, in which the client is re-started, but has no way to
        /// synchronize its state with the server.
        /// </summary>
        public void ConfigureGPIOForI2C() {
            // The whole sequence holds the lock so no I2C transfer can slip in while the ports are
            // switched to GPIO and back.
            lock ( m_Lock ) {
                ConfigureForGpio();
                // Writes 0 and then 0xff through the 'O' command, 50 ms apart, before the ports
                // are returned to I2C use.
                SetLedStatus( false );
                Thread.Sleep( 50 ); // make sure GPIOs are properly configured
                SetLedStatus( true ); // restore LED state
                ConfigureForI2C();
                ClearRXBuffers();
            }
        }

        public void Write( byte[] data ) {
            // No status comes back here; the DelayedWriter decides when DirectWrite sends the
            // data.
            m_DelayedWriter.Write( data );
        }

        /// <summary>
        /// Writes the request as an I2C write frame, then reads exactly 2 bytes back with a read
        /// frame. Returns false, with response null or empty, when the write or read fails or the
        /// driver throws EInvalidListID; other exceptions pass to the caller. Unlike DirectWrite,
        /// it neither checks the chip's status register nor retries.
        /// </summary>
        public bool Read( byte[] request, out byte[] response ) {
            response = null;
            try {
                var sendData = GetWriteBytes( request );
                mv.impact.acquire.TDMR_ERROR ret = WriteBuffer( sendData );
                if ( ret == mv.impact.acquire.TDMR_ERROR.DMR_NO_ERROR ) {
                    ret = ReadI2CBuffer( 2, out response );
                    if ( ret == mv.impact.acquire.TDMR_ERROR.DMR_NO_ERROR ) {
                        return true;
                    } 

                    log.Info( "Reading Serial not possible: {0} ({1})", ret, (int)ret );
                } else
                    log.Info( "Write before Reading Serial not possible: {0} ({1})", ret, (int)ret );

            } catch ( EInvalidListID x )  // thrown in PropType.get_value()
                {
                log.Warn( x, "Error reading Serial: {0} ({1})", x.errorString, x.errorCode );
            }

            return false;
        }

        /// <summary>
        /// Sends only a read frame, with no preceding write, asking for len bytes; len goes into
        /// the frame as a single byte.
        /// </summary>
        public bool Read( out byte[] response, int len = 2 ) {
            response = null;
            try {
                mv.impact.acquire.TDMR_ERROR ret = ReadI2CBuffer( len, out response );
                if ( ret == mv.impact.acquire.TDMR_ERROR.DMR_NO_ERROR ) {
                    return true;
                }
                log.Info( "Reading Serial not possible: {0} ({1})", ret, (int)ret );
            } catch (EInvalidListID x) { // thrown in PropType.get_value()
                log.Warn( x, "Error reading Serial: {0} ({1})", x.errorString, x.errorCode );
            }
            return false;
        }
        /// <summary>
        /// Used when the camera exits, so the chip is back at 9600 baud, the rate the constructor
        /// expects on the next start.
        /// </summary>
        internal void ResetBaudRate() {
            SetBaudRate( SC18IM700_INITIAL_BAUD_RATE );
        }
 
        /// <summary>
        /// The chip is told the new rate while the port still runs at the old one, and only then is
        /// the port switched; the reverse order would send the command at a rate the chip is not
        /// using. Both steps share one lock so no other transfer falls between them.
        /// </summary>
        private void SetBaudRate( int baudRate ) {
            var (high, low) = CalculateBaudRate( baudRate );
            lock ( m_Lock ) {
                SendBaudRate( high, low );
                m_SerialInterface.mvSerialInterfaceBaudRate.write( baudRate );
            }
            log.Info( $"Sent baud rate of {baudRate} to RS232 bridge." );
        }

        /// <summary>
        /// If the chip answers at the port's current rate, DirectWrite clears m_InTestMode and the
        /// loop is skipped. Otherwise each supported rate is set on the port and the probe is
        /// resent until one gets an OK status. If none does, the saved rate is restored and probed
        /// once more, and a failure then throws MVCameraException.
        /// </summary>
        private void TestBaudRate() {
            if ( !m_MVCameraSettings.TestBaudRateOnRS232 ) {
                log.Warn( "Initial test of RS232 bridge is disabled." );
                return;
            }
            var currentBaudRate = (int)m_SerialInterface.mvSerialInterfaceBaudRate.read();

            m_InTestMode = true;
            DisableGlobalTriggerForTest();

            if ( m_InTestMode ) {
                foreach ( var baudRate in SC18IM700_SUPPORTED_BAUD_RATES ) {
                    log.Warn( $"Testing with a baud rate of {baudRate}..." );
                    m_SerialInterface.mvSerialInterfaceBaudRate.write( baudRate );
                    // The 2 ms waits give the port time to switch rate and the chip time to answer
                    // before the status is checked.
                    Thread.Sleep( 2 ); // Wait for changes become effective
                    DisableGlobalTriggerForTest();
                    Thread.Sleep( 2 ); // Wait for response
                    if ( !m_InTestMode ) {
                        break;
                    }
                }
            }

            m_InTestMode = false;

            // LastI2CStatus holds the result of the last probe sent, which is the last rate tried
            // when the loop ran to its end.
            if ( m_Controller.LastI2CStatus != I2cStatus.I2C_OK ) {
                m_SerialInterface.mvSerialInterfaceBaudRate.write( currentBaudRate );
                DisableGlobalTriggerForTest();

                if ( m_Controller.LastI2CStatus != I2cStatus.I2C_OK ) {
                    throw new MVCameraException( "Testing I2C communication failed." );
                }
            }


            log.Info( "Initial test of RS232 bridge has been running successfully." );
        }

        private void DisableGlobalTriggerForTest() {
            // The fixed two-byte payload goes through DirectWrite; its status result is what the
            // probe checks.
            byte[] cmd = { 0, 4 };
            DirectWrite( cmd );
        }

        /// <summary>
        /// Makes up to three attempts, each writing an I2C write frame and then reading the chip's
        /// status register; an OK status ends the loop. LastI2CStatus is reset first so a caller
        /// never sees a result from an earlier transfer. Exceptions inside an attempt are logged
        /// and the next attempt follows.
        /// </summary>
        private void DirectWrite( byte[] data ) {
            m_Controller.LastI2CStatus = I2cStatus.NO_STATUS_AVAILABLE;
            int maxRetries = 3;
            for ( var attempt = 0; attempt < maxRetries; attempt++ ) {
                try {
                    var sendData = GetWriteBytes( data );
                    Error ret = WriteBuffer( sendData );
                    var status = I2cStatus.NO_STATUS_AVAILABLE;
                    if ( ret != mv.impact.acquire.TDMR_ERROR.DMR_NO_ERROR ) {
                        log.Warn( "Error writing I2C command: {0}", ret );
                    } else {
                        ReadI2CStatus( out status );
                    }

                    // The chip's I2C status register decides; a failed write or an unanswered
                    // status read leaves NO_STATUS_AVAILABLE, so the attempt counts as failed.
                    m_Controller.LastI2CStatus = status;
                    if ( m_Controller.LastI2CStatus != I2cStatus.I2C_OK ) {
                        // During the baud-rate probe a failure ends the loop at once, so the probe
                        // moves to the next rate without retries.
                        if ( m_InTestMode )
                            break;
                        if ( m_Controller.LastI2CStatus == I2cStatus.I2C_TIME_OUT ) {
                            throw new MVCameraException( "I2C communication failed on camera '" + Camera.SerialNumber + "'" );
                        }

                        log.Error( $"I2C command failed with status '{m_Controller.LastI2CStatus}' (try {attempt + 1} of {maxRetries})" );
                    } else {
                        // Clearing the flag is how TestBaudRate learns that the current rate
                        // works.
                        m_InTestMode = false;
                        break;
                    }


                } catch ( Exception e ) {
                    log.Error( e, "I2C command failed." );
                }

                // A time-out within the first 20 seconds after construction calls the camera's
                // driver error handling and tries again. After that it throws, and this throw lies
                // outside the try, so it reaches the caller.
                if ( m_Controller.LastI2CStatus == I2cStatus.I2C_TIME_OUT ) {
                    if ( ( DateTime.Now - m_StartTime ).TotalSeconds > 20.0 ) {
                        throw new MVCameraException( "I2C communication failed." );
                    }

                    ( Camera as BlueFox.Camera )?.HandleDriverError( Error.DMR_EXECUTION_FAILED );
                }
            }
        }

        /// <summary>
        /// Two 4-byte register frames, low byte to BRG0 and high byte to BRG1, go out in one 8-byte
        /// write after 32 zero bytes have been sent and 100 ms have passed.
        /// </summary>
        private void SendBaudRate( byte high, byte low ) {
            lock ( m_Lock ) {
                ClearTXBuffer();
                Thread.Sleep( 100 );
                var data = new List<byte>();
                data.AddRange( CreateConfigBuffer( (byte)Register.BRG0, low ) );
                data.AddRange( CreateConfigBuffer( (byte)Register.BRG1, high ) );
                WriteBuffer( data.ToArray() );
                Thread.Sleep( 100 ); // readback requires some time to become ready
            }
        }

        /// <summary>
        /// Maps a rate to the chip's two register bytes; any rate not listed, 9600 included, gets
        /// the 9600 pair.
        /// </summary>
        private (byte high, byte low) CalculateBaudRate( int baudRate ) {
            switch ( baudRate ) {
                case 19200:
                    return (1, 0x70);
                case 38400:
                    return (0, 0xb0);
                case 57600:
                    return (0, 0x70);
                case 115200:
                    return (0, 0x30);
                default: // 9600
                    return (2, 0xf0);
            }
        }

        /// <summary>
        /// Writes the same value to both port configuration registers in one 8-byte transfer, with
        /// the same flush and 100 ms waits as the other register writes.
        /// </summary>
        private void ConfigureForGpio() {
            lock ( m_Lock ) {
                ClearTXBuffer();
                Thread.Sleep( 100 );
                var data = new List<byte>();
                data.AddRange( CreateConfigBuffer( (byte)Register.PortConf1, 0xaa ) ); // PIO0-PIO3 configured as GPIO outputs
                data.AddRange( CreateConfigBuffer( (byte)Register.PortConf2, 0xaa ) ); // PIO4-PIO7 configured as GPIO outputs
                WriteBuffer( data.ToArray() );
                Thread.Sleep( 100 ); // readback requires some time to become ready
            }
        }
        /// <summary>
        /// Each register write is 'W', register, value and 'P', exactly four bytes, so any number
        /// of them joined together needs no padding.
        /// </summary>
        private byte[] CreateConfigBuffer( byte byte1, byte byte2) {
            return new byte[] { (byte)'W', byte1, byte2, (byte)'P' };
        }

        private void ConfigureForI2C() {
            // A frequency setting of exactly 400 picks one clock value for both the low and high
            // period; every other setting picks the other. The four register frames then make one
            // 16-byte transfer.
            byte i2cFreq = ( HardwareSettings.I2CFrequencyKHz == 400 ) ? (byte)0x5 : (byte)0x12;
            lock ( m_Lock ) {
                ClearTXBuffer();
                Thread.Sleep( 100 );
                var data = new List<byte>();
                data.AddRange( CreateConfigBuffer( (byte)Register.I2CAdr, 0x20 ) ); // I2C address
                data.AddRange( CreateConfigBuffer( (byte)Register.I2CClkL, i2cFreq ) ); // clk low
                data.AddRange( CreateConfigBuffer( (byte)Register.I2CClkH, i2cFreq ) ); // clk high
                data.AddRange( CreateConfigBuffer( (byte)Register.I2CTO, 0x37 ) ); // timeout
                WriteBuffer( data.ToArray() );
                Thread.Sleep( 100 ); // readback requires some time to become ready
            }
        }

        private void ClearTXBuffer() {
            // 32 zero bytes are already a multiple of four; the lock is taken only inside
            // WriteBuffer.
            var data = new byte[0x20];
            WriteBuffer( data );
        }

        /// <summary>
        /// Reads and discards data in blocks of at most MaxPackageLen bytes until the port reports
        /// none left, e.g. 30 waiting bytes take reads of 12, 12 and 6. It does not return while
        /// bytes keep arriving.
        /// </summary>
        private void ClearRXBuffers() {
            lock ( m_Lock ) {
                while ( true ) {
                    long rxAvailable = m_SerialInterface.mvSerialInterfaceBytesAvailableForRead.read();
                    if ( rxAvailable <= 0 ) {
                        break;
                    }

                    m_SerialInterface.mvSerialInterfaceBytesToRead.write( Math.Min( rxAvailable, MaxPackageLen ) );
                    m_SerialInterface.mvSerialInterfaceRead.call();
                    m_SerialInterface.mvSerialInterfaceBinaryBuffer.readBinary();
                }
            }
        }

        private void SetLedStatus( bool isOn ) {
            lock ( m_Lock ) {
                ClearTXBuffer();
                Thread.Sleep( 100 );
                // The 3-byte 'O' command is padded to 4 bytes but sent with a transfer size of 3.
                var data = new byte[] { (byte)'O', isOn ? (byte)0xff : (byte)0x0, (byte)'P' };
                WriteBuffer( data );
                Thread.Sleep( 100 ); // readback requires some time to become ready
            }
        }

        /// <summary>
        /// Caps each drain read in ClearRXBuffers at 12 bytes.
        /// </summary>
        public int MaxPackageLen => 12;

        /// <summary>
        /// The transfer length is written only when it differs from the port's, which every bridge
        /// object on the same camera sets.
        /// </summary>
        private Error WriteBuffer( AlignedByteBuffer buffer ) {

            lock ( m_Lock ) {
                if ( buffer.TransferSize != m_SerialInterface.mvSerialInterfaceBytesToWrite.read() ) {
                    m_SerialInterface.mvSerialInterfaceBytesToWrite.write( buffer.TransferSize );
                }
                m_SerialInterface.mvSerialInterfaceBinaryBuffer.writeBinary( buffer.Data );
                return (Error)m_SerialInterface.mvSerialInterfaceWrite.call();
            }
        }
        private Error ReadI2CBuffer(int count, out byte[] data ) {
            // Sends a read frame for count bytes and collects exactly that many reply bytes.
            return ReadBuffer( GetReadBytes( count ), count, out data );
        }

        /// <summary>
        /// Reads one byte from the chip's status register and casts it to I2cStatus. On a write or
        /// read failure the status stays NO_STATUS_AVAILABLE, which DirectWrite counts as a failed
        /// attempt. A reply of the wrong length also yields DMR_EXECUTION_FAILED.
        /// </summary>
        private Error ReadI2CStatus( out I2cStatus status ) {
            status = I2cStatus.NO_STATUS_AVAILABLE;
            byte[] statusReadCmd =
           {
                (byte)'R', // block read
                (byte)Register.I2CStat,
                (byte)'P'
            };

            var ret = ReadBuffer( statusReadCmd, 1, out byte[] statusData );
            if ( ret == mv.impact.acquire.TDMR_ERROR.DMR_NO_ERROR ) {
                if ( statusData.Length == 1 ) {
                    status = (I2cStatus)statusData[0];
                }
                else {
                    return mv.impact.acquire.TDMR_ERROR.DMR_EXECUTION_FAILED;
                }
            }

            return ret;
        }

        /// <summary>
        /// Drains stale input first so only the reply to this command is counted, then writes the
        /// command and waits 30 ms. It polls up to ten times, 30 ms apart, taking at most count
        /// bytes per poll, so a reply gets about 330 ms in all. Fewer than count bytes gives
        /// DMR_EXECUTION_FAILED with data empty, and bytes beyond count are dropped. A failed write
        /// returns the write error with data empty.
        /// </summary>
        private Error ReadBuffer( AlignedByteBuffer buffer, int count, out byte[] data ) {
            data = Array.Empty<byte>();
            lock ( m_Lock ) {
                ClearRXBuffers();
                if ( buffer.TransferSize != m_SerialInterface.mvSerialInterfaceBytesToWrite.read() ) {
                    m_SerialInterface.mvSerialInterfaceBytesToWrite.write( buffer.TransferSize );
                }
                m_SerialInterface.mvSerialInterfaceBinaryBuffer.writeBinary( buffer.Data );
                var ret = (Error)m_SerialInterface.mvSerialInterfaceWrite.call();

                Thread.Sleep( 30 );
                if ( ret == mv.impact.acquire.TDMR_ERROR.DMR_NO_ERROR ) {
                    var received = new List<byte>();
                    int isAvailableForReadCount = 0;
                    while ( received.Count < count && isAvailableForReadCount < 10 ) {
                        isAvailableForReadCount++;
                        var rxAvailable = Math.Min( count, m_SerialInterface.mvSerialInterfaceBytesAvailableForRead.read() );
                        if ( rxAvailable > 0 ) {
                            m_SerialInterface.mvSerialInterfaceBytesToRead.write( rxAvailable );
                            m_SerialInterface.mvSerialInterfaceRead.call();
                            var readData = m_SerialInterface.mvSerialInterfaceBinaryBuffer.readBinary();

                            for ( var i = 0; i < rxAvailable; ++i ) {
                                received.Add( readData[i] );
                            }
                        }

                        if ( received.Count < count ) {
                            Thread.Sleep( 30 );
                        }
                    }
                    if ( received.Count < count ) {
                        return mv.impact.acquire.TDMR_ERROR.DMR_EXECUTION_FAILED;
                    } else {
                        data = received.GetRange( 0, count ).ToArray();
                    }
                }

                return ret;
            }
        }
        /// <summary>
        /// Builds the write frame 'S', device address, payload length, payload, then 0x50. Two
        /// payload bytes give a 6-byte frame, padded to 8 with a transfer size of 6.
        /// </summary>
        private AlignedByteBuffer GetWriteBytes( byte[] data ) {
            var toWrite = new byte[data.Length + 4];
            toWrite[0] = (byte)'S';
            toWrite[1] = m_I2cDeviceAddress;
            toWrite[2] = (byte)data.Length;
            for ( int i = 0; i < data.Length; i++ ) {
                toWrite[i + 3] = data[i];
            }
            toWrite[toWrite.Length - 1] = 0x50;

            return toWrite;
        }

        private AlignedByteBuffer GetReadBytes( int count ) {

            // Read frames carry the device address plus one and the wanted byte count, four bytes
            // in all, so they need no padding.
            byte[] read = { (byte)'S', (byte)( m_I2cDeviceAddress + 1 ), (byte)count, (byte)'P' };
            return read;
        }
    }

    /// <summary>
    /// This and only this defines the offsets in the write buffer
    /// These exact values are given by the design. Do NOT change without consulting the design.
    /// </summary>
    public enum SC18IM700_Register {
        BRG0 = 0,          // baud rate byte 0
        BRG1 = 1,          // baud rate byte 1
        PortConf1 = 2,     // GPIO config 1 
        PortConf2 = 3,     // GPIO config 2
        IOState = 4,       // GPIO state
        reserved = 5,      // reserved
        I2CAdr = 6,        // I2C master address
        I2CClkL = 7,       // I2C clock -- period of low part
        I2CClkH = 8,       // New: i2c clock period for the high part
        I2CTO = 9,         // I2C timeout
        I2CStat = 10       // I2C status
    }
}
