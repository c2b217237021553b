// Stand-in for the third-party NModbus4 library, which no registry serves: only what GalveRen calls.
// The requests a Modbus TCP slave receives: read holding registers (function code 3), write multiple
// registers (function code 16) and, for any other function code, a bare message.
namespace Modbus.Message
{
    public interface IModbusMessage
    {
        byte FunctionCode { get; }
        byte SlaveAddress { get; }
        ushort TransactionId { get; set; }
    }

    public class ReadHoldingInputRegistersRequest : IModbusMessage
    {
        internal ReadHoldingInputRegistersRequest(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            SlaveAddress = slaveAddress;
            StartAddress = startAddress;
            NumberOfPoints = numberOfPoints;
        }

        public byte FunctionCode => 3;
        public byte SlaveAddress { get; }
        public ushort TransactionId { get; set; }
        public ushort StartAddress { get; }
        public ushort NumberOfPoints { get; }

        public override string ToString() => $"Read {NumberOfPoints} holding registers starting at address {StartAddress}.";
    }

    public class WriteMultipleRegistersRequest : IModbusMessage
    {
        internal WriteMultipleRegistersRequest(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            SlaveAddress = slaveAddress;
            StartAddress = startAddress;
            Data = data;
        }

        public byte FunctionCode => 16;
        public byte SlaveAddress { get; }
        public ushort TransactionId { get; set; }
        public ushort StartAddress { get; }
        public ushort NumberOfPoints => (ushort)Data.Length;
        /// <summary>
        /// Data is a plain ushort array here, whereas NModbus4 holds the written values in a
        /// RegisterCollection.
        /// </summary>
        public ushort[] Data { get; }

        public override string ToString() => $"Write {NumberOfPoints} holding registers starting at address {StartAddress}.";
    }

    internal class UnsupportedRequest : IModbusMessage
    {
        internal UnsupportedRequest(byte slaveAddress, byte functionCode)
        {
            SlaveAddress = slaveAddress;
            FunctionCode = functionCode;
        }

        public byte FunctionCode { get; }
        public byte SlaveAddress { get; }
        public ushort TransactionId { get; set; }

        public override string ToString() => $"Function code {FunctionCode}.";
    }
}
