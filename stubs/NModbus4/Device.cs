// Stand-in for the third-party NModbus4 library, which no registry serves: only what GalveRen calls.
// A Modbus TCP slave: frames are an MBAP header (transaction id, protocol id, length, unit id) and a
// PDU. Function codes 3 (read holding registers) and 16 (write multiple registers) are served from
// DataStore; ModbusSlaveRequestReceived is raised for every well-formed request before it is served.
// Any other function code is answered with exception 1 (illegal function), a range outside the store
// with exception 2 (illegal data address), a bad quantity or byte count with exception 3 (illegal
// data value). Every unit id is answered; handlers see it as the request's SlaveAddress.
using Modbus.Data;
using Modbus.Message;
using Modbus.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Modbus.Device
{
    public class ModbusSlaveRequestEventArgs : EventArgs
    {
        internal ModbusSlaveRequestEventArgs(IModbusMessage message)
        {
            Message = message;
        }

        public IModbusMessage Message { get; }
    }

    public abstract class ModbusSlave : IDisposable
    {
        private const byte IllegalFunction = 1;
        private const byte IllegalDataAddress = 2;
        private const byte IllegalDataValue = 3;
        private readonly object _syncRoot = new object();

        public event EventHandler<ModbusSlaveRequestEventArgs> ModbusSlaveRequestReceived;

        public DataStore DataStore { get; set; } = DataStoreFactory.CreateDefaultDataStore();

        public abstract void Listen();

        public abstract void Dispose();

        /// <summary>
        /// Serves one request PDU and returns the reply PDU.
        /// </summary>
        internal byte[] ApplyRequest(ushort transactionId, byte unitId, byte[] pdu)
        {
            byte functionCode = pdu[0];
            IModbusMessage request;
            switch (functionCode)
            {
                case 3:
                    if (pdu.Length != 5 || Word(pdu, 3) < 1 || Word(pdu, 3) > 125)
                        return ExceptionReply(functionCode, IllegalDataValue);
                    request = new ReadHoldingInputRegistersRequest(unitId, Word(pdu, 1), Word(pdu, 3));
                    break;
                case 16:
                    if (pdu.Length < 6 || Word(pdu, 3) < 1 || Word(pdu, 3) > 123 || pdu[5] != 2 * Word(pdu, 3) || pdu.Length != 6 + pdu[5])
                        return ExceptionReply(functionCode, IllegalDataValue);
                    request = new WriteMultipleRegistersRequest(unitId, Word(pdu, 1), ModbusUtility.NetworkBytesToHostUInt16(pdu, 6, Word(pdu, 3)));
                    break;
                default:
                    request = new UnsupportedRequest(unitId, functionCode);
                    break;
            }
            request.TransactionId = transactionId;

            lock (_syncRoot)
            {
                ModbusSlaveRequestReceived?.Invoke(this, new ModbusSlaveRequestEventArgs(request));
                var registers = DataStore.HoldingRegisters;
                switch (request)
                {
                    case ReadHoldingInputRegistersRequest read:
                        if (read.StartAddress + 1 + read.NumberOfPoints > registers.Count)
                            return ExceptionReply(functionCode, IllegalDataAddress);
                        var reply = new byte[2 + 2 * read.NumberOfPoints];
                        reply[0] = functionCode;
                        reply[1] = (byte)(2 * read.NumberOfPoints);
                        for (int i = 0; i < read.NumberOfPoints; i++)
                        {
                            ushort value = registers[read.StartAddress + 1 + i];
                            reply[2 + 2 * i] = (byte)(value >> 8);
                            reply[3 + 2 * i] = (byte)value;
                        }
                        return reply;
                    case WriteMultipleRegistersRequest write:
                        if (write.StartAddress + 1 + write.NumberOfPoints > registers.Count)
                            return ExceptionReply(functionCode, IllegalDataAddress);
                        for (int i = 0; i < write.NumberOfPoints; i++)
                            registers[write.StartAddress + 1 + i] = write.Data[i];
                        return new[] { functionCode, pdu[1], pdu[2], pdu[3], pdu[4] };
                    default:
                        return ExceptionReply(functionCode, IllegalFunction);
                }
            }
        }

        private static ushort Word(byte[] bytes, int offset) => (ushort)(bytes[offset] << 8 | bytes[offset + 1]);

        private static byte[] ExceptionReply(byte functionCode, byte exceptionCode) => new[] { (byte)(functionCode | 0x80), exceptionCode };
    }

    public class ModbusTcpSlave : ModbusSlave
    {
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _masters = new List<TcpClient>();

        private ModbusTcpSlave(TcpListener listener)
        {
            _listener = listener;
        }

        public static ModbusTcpSlave CreateTcp(byte unitId, TcpListener tcpListener)
        {
            return new ModbusTcpSlave(tcpListener);
        }

        /// <summary>
        /// Starts the listener and accepts masters until it is stopped; each connection is served on
        /// its own thread.
        /// </summary>
        public override void Listen()
        {
            _listener.Start();
            try
            {
                while (true)
                {
                    TcpClient master = _listener.AcceptTcpClient();
                    lock (_masters)
                        _masters.Add(master);
                    new Thread(() => Serve(master)) { IsBackground = true, Name = "Modbus TCP master" }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Stops the listener and closes every master connection.
        /// </summary>
        public override void Dispose()
        {
            _listener.Stop();
            lock (_masters)
                foreach (TcpClient master in _masters.ToArray())
                    master.Close();
        }

        private void Serve(TcpClient master)
        {
            try
            {
                NetworkStream stream = master.GetStream();
                var header = new byte[7];
                while (ReadFully(stream, header))
                {
                    // The length field counts the unit id and the PDU.
                    int pduLength = (header[4] << 8 | header[5]) - 1;
                    if (pduLength < 1)
                        break;
                    var pdu = new byte[pduLength];
                    if (!ReadFully(stream, pdu))
                        break;
                    byte[] reply = ApplyRequest((ushort)(header[0] << 8 | header[1]), header[6], pdu);
                    var frame = new byte[7 + reply.Length];
                    Array.Copy(header, frame, 4);
                    frame[4] = (byte)((reply.Length + 1) >> 8);
                    frame[5] = (byte)(reply.Length + 1);
                    frame[6] = header[6];
                    reply.CopyTo(frame, 7);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            finally
            {
                lock (_masters)
                    _masters.Remove(master);
                master.Close();
            }
        }

        /// <summary>
        /// False when the master closed the connection before the buffer was filled.
        /// </summary>
        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            for (int offset = 0, read; offset < buffer.Length; offset += read)
            {
                read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read == 0)
                    return false;
            }
            return true;
        }
    }
}
