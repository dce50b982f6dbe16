// The Modbus links of the hub stand-in: Modbus TCP on 127.0.0.1 and Modbus RTU on a serial path
// (e.g. one end of a socat pty pair). Requests for another unit address get no answer.
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Modbus.Utility;

namespace DeviceSimulator
{
    public abstract class ModbusServer : IDisposable
    {
        protected ModbusServer(Hub hub)
        {
            Hub = hub;
        }

        public Hub Hub { get; }

        /// <summary>
        /// The reply PDU to a request PDU (03 read, 16 write; an exception reply otherwise).
        /// </summary>
        protected byte[] Answer(byte[] pdu)
        {
            ushort start = (ushort)(pdu[1] << 8 | pdu[2]), count = (ushort)(pdu[3] << 8 | pdu[4]);
            switch (pdu[0])
            {
                case 3:
                    // Read counts are not checked in this stub, so any count gets an answer,
                    // whereas the Modbus protocol limits a holding-register read to 1 to 125
                    // registers and answers other counts with exception code 3.
                    return new[] { (byte)3, (byte)(count * 2) }.Concat(Hub.Read(start, count).SelectMany(v => new[] { (byte)(v >> 8), (byte)v })).ToArray();
                case 16:
                    Hub.Write(start, Enumerable.Range(0, count).Select(i => (ushort)(pdu[6 + 2 * i] << 8 | pdu[7 + 2 * i])).ToArray());
                    return pdu.Take(5).ToArray();
                default:
                    return new[] { (byte)(pdu[0] | 0x80), (byte)1 };
            }
        }

        public abstract void Dispose();
    }

    public class ModbusTcpServer : ModbusServer
    {
        private readonly TcpListener _listener;

        public ModbusTcpServer(Hub hub, int port) : base(hub)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            // Own threads, not the thread pool, so the hub answers however busy its host process is.
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = _listener.AcceptTcpClient(); }
                    catch { return; }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public int Port { get; }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        var header = new byte[7];
                        stream.ReadExactly(header);
                        var pdu = new byte[(header[4] << 8 | header[5]) - 1];
                        stream.ReadExactly(pdu);
                        if (header[6] != Hub.Address)
                            continue;
                        var reply = Answer(pdu);
                        header[4] = (byte)((reply.Length + 1) >> 8);
                        header[5] = (byte)(reply.Length + 1);
                        stream.Write(header.Concat(reply).ToArray());
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
            }
        }

        public override void Dispose() => _listener.Stop();
    }

    public class ModbusRtuServer : ModbusServer
    {
        private readonly SerialPort _port;
        private volatile bool _disposed;

        public ModbusRtuServer(Hub hub, string path) : base(hub)
        {
            // Reads wake up now and then, so Dispose never waits on a read that has no end.
            _port = new SerialPort(path, 9600) { ReadTimeout = 200 };
            _port.Open();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private byte[] Read(int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                try
                {
                    read += _port.Read(buffer, read, count - read);
                }
                catch (TimeoutException) when (!_disposed)
                {
                }
            }
            return buffer;
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var head = Read(2);
                    var rest = head[1] == 16 ? Read(5) : Read(4);
                    if (head[1] == 16)
                        rest = rest.Concat(Read(rest[4])).ToArray();
                    var frame = head.Concat(rest).Concat(Read(2)).ToArray();
                    if (!ModbusUtility.CalculateCrc(frame[..^2]).SequenceEqual(frame[^2..]))
                    {
                        _port.DiscardInBuffer();
                        continue;
                    }
                    if (frame[0] != Hub.Address)
                        continue;
                    var reply = new[] { frame[0] }.Concat(Answer(frame[1..^2])).ToArray();
                    _port.Write(reply.Concat(ModbusUtility.CalculateCrc(reply)).ToArray(), 0, reply.Length + 2);
                }
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is OperationCanceledException || e is TimeoutException)
            {
            }
        }

        public override void Dispose()
        {
            _disposed = true;
            _port.Dispose();
        }
    }
}
