// Stand-in for NModbus4's master (Modbus.Device), which is not served: reads and writes holding
// registers over Modbus TCP (MBAP) and Modbus RTU (CRC-16) serial, written from its callers.
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using Modbus.Utility;

namespace Modbus.Device
{
    public interface IModbusMaster : IDisposable
    {
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    /// <summary>
    /// Function codes 03 and 16 over a transport that sends a request PDU and returns the reply
    /// PDU; an exception reply throws.
    /// </summary>
    public abstract class ModbusMaster : IModbusMaster
    {
        protected abstract byte[] Transact(byte slaveAddress, byte[] pdu);

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            // Unlike NModbus4, this stub sends numberOfPoints without checking it. NModbus4 throws
            // an ArgumentException for a count outside 1 to 125 before anything is sent.
            var reply = Request(slaveAddress, new byte[] { 3, (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints });
            return Enumerable.Range(0, reply[1] / 2).Select(i => (ushort)(reply[2 + 2 * i] << 8 | reply[3 + 2 * i])).ToArray();
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            // Nor is data checked here, whereas NModbus4 rejects a null array or one outside 1 to
            // 123 registers.
            var pdu = new byte[] { 16, (byte)(startAddress >> 8), (byte)startAddress, (byte)(data.Length >> 8), (byte)data.Length, (byte)(data.Length * 2) }
                .Concat(data.SelectMany(v => new[] { (byte)(v >> 8), (byte)v })).ToArray();
            Request(slaveAddress, pdu);
        }

        private byte[] Request(byte slaveAddress, byte[] pdu)
        {
            var reply = Transact(slaveAddress, pdu);
            // An exception reply throws IOException here, where NModbus4 throws its SlaveException
            // carrying the slave's exception code.
            if (reply[0] == (pdu[0] | 0x80))
                throw new IOException($"Modbus exception {reply[1]} from slave {slaveAddress}");
            return reply;
        }

        public abstract void Dispose();
    }

    public class ModbusIpMaster : ModbusMaster
    {
        private readonly TcpClient _client;
        private ushort _transaction;

        private ModbusIpMaster(TcpClient client)
        {
            _client = client;
        }

        public static ModbusIpMaster CreateIp(TcpClient client) => new ModbusIpMaster(client);

        protected override byte[] Transact(byte slaveAddress, byte[] pdu)
        {
            var stream = _client.GetStream();
            _transaction++;
            var length = pdu.Length + 1;
            var frame = new byte[] { (byte)(_transaction >> 8), (byte)_transaction, 0, 0, (byte)(length >> 8), (byte)length, slaveAddress }.Concat(pdu).ToArray();
            stream.Write(frame, 0, frame.Length);
            var header = ReadExactly(stream, 7);
            // This stub never compares the transaction identifier in the reply header with the one
            // sent, unlike NModbus4's TCP transport, which checks that they match.
            return ReadExactly(stream, (header[4] << 8 | header[5]) - 1);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        public override void Dispose() => _client.Dispose();
    }

    public class ModbusSerialMaster : ModbusMaster
    {
        private readonly SerialPort _port;

        private ModbusSerialMaster(SerialPort port)
        {
            _port = port;
        }

        /// <summary>
        /// RTU framing on an open port; its ReadTimeout bounds the wait for a reply.
        /// </summary>
        public static ModbusSerialMaster CreateRtu(SerialPort port) => new ModbusSerialMaster(port);

        protected override byte[] Transact(byte slaveAddress, byte[] pdu)
        {
            var frame = new[] { slaveAddress }.Concat(pdu).ToArray();
            frame = frame.Concat(ModbusUtility.CalculateCrc(frame)).ToArray();
            _port.DiscardInBuffer();
            _port.Write(frame, 0, frame.Length);
            var head = Read(2);
            var rest = (head[1] & 0x80) != 0 ? Read(3) : head[1] == 3 ? Read(1) : Read(6);
            if (head[1] == 3)
                rest = rest.Concat(Read(rest[0] + 2)).ToArray();
            var reply = head.Concat(rest).ToArray();
            if (!ModbusUtility.CalculateCrc(reply[..^2]).SequenceEqual(reply[^2..]))
                throw new IOException("Modbus RTU reply with a wrong CRC");
            return reply[1..^2];
        }

        private byte[] Read(int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
                read += _port.Read(buffer, read, count - read);
            return buffer;
        }

        public override void Dispose() => _port.Dispose();
    }
}

namespace Modbus.Utility
{
    public static class ModbusUtility
    {
        /// <summary>
        /// CRC-16/Modbus of the data, low byte first, as it goes on the wire.
        /// </summary>
        public static byte[] CalculateCrc(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
            }
            return new[] { (byte)crc, (byte)(crc >> 8) };
        }
    }
}
