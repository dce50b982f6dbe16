using System;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using FirmwareTools.Core;
using Modbus.Device;

namespace JalvaRel.Wdm.DataModel
{
    /// <summary>
    /// How a hub is reached: Ip is Modbus TCP; Usb (the hub's virtual COM port), Serial and RTUM
    /// (found on the RS-485 bus) are Modbus RTU on the port named by Serial.
    /// </summary>
    public enum HostConnectionType
    {
        Usb,
        Ip,
        Serial,
        RTUM
    }

    /// <summary>
    /// The link to a hub. Besides its data registers the hub has a mailbox: a request (its length
    /// in two registers at REQUEST, the bytes from REQUEST + 2) is taken when its length is
    /// written, and the reply is read the same way from REPLY. The first byte of a request is its
    /// kind: 'C' console text, 'R' read the settings, 'W' write settings, 'F' waveforms.
    /// </summary>
    public class HostConnection
    {
        public const ushort REQUEST = 0xC000;
        public const ushort REPLY = 0xE000;
        private const int CHUNK = 120;

        public HostConnectionType Type { get; set; } = HostConnectionType.Ip;
        public string Ip { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 502;
        public string Serial { get; set; }
        public int Baudrate { get; set; } = 9600;
        public byte ModbusAddress { get; set; } = 1;
        public HostConnectionParity Parity { get; set; } = HostConnectionParity.None;
        public HostConnectionStopBits StopBits { get; set; } = HostConnectionStopBits.One;

        /// <summary>
        /// How long a reply is waited for, in milliseconds.
        /// </summary>
        [XmlIgnore]
        public int Timeout { get; set; } = 2000;

        public async Task<IModbusMaster> CreateMasterAsync()
        {
            if (Type == HostConnectionType.Ip)
            {
                var client = new TcpClient { ReceiveTimeout = Timeout, SendTimeout = Timeout };
                try
                {
                    await client.ConnectAsync(Ip, Port).WaitAsync(TimeSpan.FromMilliseconds(Timeout * 3));
                }
                catch
                {
                    client.Dispose();
                    throw;
                }
                return ModbusIpMaster.CreateIp(client);
            }
            var port = new SerialPort(Serial, Baudrate, (System.IO.Ports.Parity)Parity, 8, (System.IO.Ports.StopBits)StopBits)
            {
                ReadTimeout = Timeout,
                WriteTimeout = Timeout
            };
            await Task.Run(port.Open);
            return ModbusSerialMaster.CreateRtu(port);
        }

        public async Task<string> ConsoleAsync(string text)
        {
            using (var master = await CreateMasterAsync())
            {
                return await ConsoleAsync(master, text);
            }
        }

        public async Task<string> ConsoleAsync(IModbusMaster master, string text) =>
            Encoding.ASCII.GetString(await TransferAsync(master, 'C', Encoding.ASCII.GetBytes(text)));

        /// <summary>
        /// One request through the hub's mailbox and its reply.
        /// </summary>
        public Task<byte[]> TransferAsync(IModbusMaster master, char kind, byte[] data) => Task.Run(() =>
        {
            var request = new[] { (byte)kind }.Concat(data).ToArray();
            var words = Enumerable.Range(0, (request.Length + 1) / 2)
                .Select(i => (ushort)(request[2 * i] << 8 | (2 * i + 1 < request.Length ? request[2 * i + 1] : 0))).ToArray();
            for (int i = 0; i < words.Length; i += CHUNK)
                master.WriteMultipleRegisters(ModbusAddress, (ushort)(REQUEST + 2 + i), words.Skip(i).Take(CHUNK).ToArray());
            master.WriteMultipleRegisters(ModbusAddress, REQUEST, new[] { (ushort)(request.Length >> 16), (ushort)request.Length });

            var header = master.ReadHoldingRegisters(ModbusAddress, REPLY, 2);
            var length = header[0] << 16 | header[1];
            var reply = new byte[length + 1];
            for (int i = 0; i < (length + 1) / 2; i += CHUNK)
            {
                var part = master.ReadHoldingRegisters(ModbusAddress, (ushort)(REPLY + 2 + i), (ushort)Math.Min(CHUNK, (length + 1) / 2 - i));
                for (int j = 0; j < part.Length; j++)
                {
                    reply[2 * (i + j)] = (byte)(part[j] >> 8);
                    reply[2 * (i + j) + 1] = (byte)part[j];
                }
            }
            return reply.Take(length).ToArray();
        });
    }
}
