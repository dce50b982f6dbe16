// Stand-in for a WDM hub (a device, not rebuilt): a plain simulation that answers the program the
// way a hub does. Its registers: the hub's data at 0 (status, temperature x10, supply voltage as
// a float, slaves online), each kept slave's values from its Modbus start address ("Ma") with a
// data-valid register after them, and the mailbox of SyviVik's HostConnection (request at
// 0xC000, reply at 0xE000: console text 'C', read settings 'R', write settings 'W', waveforms 'F',
// PRPD maps 'P'; the waveforms and maps change over time).
// The settings are a MultipurposeDataset: channel 65535 for the hub, one channel per slave.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using netExtensionLib.Dataset;

namespace DeviceSimulator
{
    public class Hub
    {
        public const ushort COMMON = 65535, REQUEST = 0xC000, REPLY = 0xE000;
        private const int STATUS_DISCOVERED = 2, STATUS_OK = 0, STATUS_ACTIVE = 5;
        private readonly object _lock = new object();
        private readonly DateTime _start = DateTime.Now;
        private readonly ushort[] _request = new ushort[REPLY - REQUEST];
        private ushort[] _reply = new ushort[2];

        public Hub(string type = "WDM", byte address = 1)
        {
            Type = type;
            Address = address;
            Settings = Defaults();
        }

        public string Type { get; }
        public byte Address { get; }
        public string Version { get; set; } = "1.3.0";
        public MultipurposeDataset Settings { get; private set; }

        /// <summary>
        /// Every parameter written, as "channel/name=value".
        /// </summary>
        public List<string> Writes { get; } = new List<string>();

        private static MultipurposeDatasetParameter Number(long value, int length) => new MultipurposeDatasetParameter(BitConverter.GetBytes(value).Take(length).ToArray());

        private MultipurposeDataset Defaults()
        {
            var ds = new MultipurposeDataset();
            var hub = new MultipurposeDatasetChannel();
            foreach (var (name, value, length) in new[] { ("S", 1003L, 4), ("Ma", Address, 1), ("Mb", 0L, 1), ("Md", 1L, 1), ("Mp", 0L, 1), ("Ms", 0L, 1), ("Mm", 0L, 1), ("Bs", 1L, 1), ("Mc", 0x00A1B200L, 4) })
                hub.Parameters[name] = Number(value, length);
            ds.Channels[COMMON] = hub;
            if (Type != "WDM")
                return ds;
            var thresholds = new MultipurposeDatasetThresholdCollection();
            thresholds.Thresholds.Add(new MultipurposeDatasetThreshold { IsReferenceValue = true, Reference = 30, Warning = true, More = true, Group = 1, Address = 10000, A = 0.01, IsSigned = true });
            ds.UpdateThresholds(thresholds, COMMON);
            foreach (var (channel, serial, type, start, kept) in new[] { (0, 1L, "WS-T", 10000L, true), (1, 2L, "WS-H", 10100L, true), (2, 3L, "WS-T", 10200L, false) })
            {
                var c = new MultipurposeDatasetChannel();
                c.Parameters["S"] = Number(serial, 4);
                c.Parameters["T"] = new MultipurposeDatasetParameter(Encoding.ASCII.GetBytes(type));
                c.Parameters["Mc"] = Number(0x00A1B200 + serial, 4);
                c.Parameters["Ma"] = Number(start, 2);
                c.Parameters["E"] = Number(1, 1);
                c.Parameters["K"] = new MultipurposeDatasetParameter(Enumerable.Range(0, 16).Select(i => (byte)(serial * 16 + i)).ToArray());
                c.Parameters["G"] = Number(1, 2);
                c.Parameters["St"] = Number(kept ? STATUS_ACTIVE : STATUS_DISCOVERED, 1);
                c.IsPermanent = kept;
                ds.Channels[(ushort)channel] = c;
            }
            return ds;
        }

        /// <summary>
        /// Holding registers; unknown ones read 0.
        /// </summary>
        public ushort[] Read(ushort start, ushort count)
        {
            lock (_lock)
            {
                var values = new Dictionary<int, ushort>();
                var t = (DateTime.Now - _start).TotalSeconds;
                void Float(int address, float value)
                {
                    var bits = BitConverter.SingleToInt32Bits(value);
                    values[address] = (ushort)(bits >> 16);
                    values[address + 1] = (ushort)bits;
                }
                var kept = Settings.Channels.Where(c => c.Key != COMMON && c.Value.IsPermanent).ToList();
                values[0] = 1;
                values[1] = (ushort)(short)(10 * (30 + 5 * Math.Sin(t / 10)));
                Float(2, (float)(24 + Math.Sin(t / 7)));
                values[4] = (ushort)kept.Count;
                foreach (var slave in kept)
                {
                    var ma = (int)slave.Value.Parameters["Ma"].GetLong();
                    var wst = Encoding.ASCII.GetString(slave.Value.Parameters["T"].Data) == "WS-T";
                    values[ma] = wst ? (ushort)(short)(100 * (21 + 3 * Math.Sin(t / 5 + slave.Key))) : (ushort)(10 * (45 + 10 * Math.Sin(t / 9)));
                    values[ma + 1] = wst ? (ushort)3000 : (ushort)(short)(100 * (19 + Math.Cos(t / 8)));
                    if (wst)
                        values[ma + 2] = unchecked((ushort)(short)-60);
                    else
                        Float(ma + 2, 1013.25f);
                    values[ma + (wst ? 3 : 4)] = 1;
                }
                for (int i = 0; i < _reply.Length; i++)
                    values[REPLY + i] = _reply[i];
                return Enumerable.Range(start, count).Select(a => values.TryGetValue(a, out var v) ? v : (ushort)0).ToArray();
            }
        }

        /// <summary>
        /// Writes into the request area; writing the request's length runs it.
        /// </summary>
        public void Write(ushort start, ushort[] data)
        {
            lock (_lock)
            {
                if (start < REQUEST || start + data.Length > REPLY)
                    return;
                Array.Copy(data, 0, _request, start - REQUEST, data.Length);
                if (start != REQUEST)
                    return;
                var length = _request[0] << 16 | _request[1];
                var bytes = _request.Skip(2).Take((length + 1) / 2).SelectMany(w => new[] { (byte)(w >> 8), (byte)w }).Take(length).ToArray();
                var reply = Run((char)bytes[0], bytes.Skip(1).ToArray());
                _reply = new[] { (ushort)(reply.Length >> 16), (ushort)reply.Length }
                    .Concat(Enumerable.Range(0, (reply.Length + 1) / 2).Select(i => (ushort)(reply[2 * i] << 8 | (2 * i + 1 < reply.Length ? reply[2 * i + 1] : 0)))).ToArray();
            }
        }

        private byte[] Run(char kind, byte[] data)
        {
            switch (kind)
            {
                case 'C':
                    return Encoding.ASCII.GetBytes(Console(Encoding.ASCII.GetString(data)));
                case 'R':
                    return Settings.ToByteArray();
                case 'W':
                    Apply(MultipurposeDataset.Parse(data));
                    return Encoding.ASCII.GetBytes("OK");
                case 'F':
                    return Waveforms();
                case 'P':
                    return Prpd();
                default:
                    return Encoding.ASCII.GetBytes("ERROR;");
            }
        }

        /// <summary>
        /// Supply voltage (register 2) and temperature (register 1) at 5 kHz for 0.05 s: time,
        /// count, then per waveform register, rate, count, float samples.
        /// </summary>
        private byte[] Waveforms()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                var t = (DateTime.Now - _start).TotalSeconds;
                var waves = Type == "WDM" ? new[] { (2, 5000.0, 250, 24.0, 2.0), (1, 5000.0, 250, 30.0, 0.5) } : new (int, double, int, double, double)[0];
                writer.Write(DateTime.Now.Ticks);
                writer.Write(waves.Length);
                foreach (var (register, rate, count, mean, swing) in waves)
                {
                    writer.Write(register);
                    writer.Write(rate);
                    writer.Write(count);
                    for (int i = 0; i < count; i++)
                        writer.Write((float)(mean + swing * Math.Sin(2 * Math.PI * 50 * i / rate + t)));
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Two channels of 72 phase by 32 amplitude bins, with discharges near 45° and 225° that
        /// grow over time.
        /// </summary>
        private byte[] Prpd()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                var t = (DateTime.Now - _start).TotalSeconds;
                var channels = Type == "WDM" ? 2 : 0;
                writer.Write(channels);
                for (ushort channel = 0; channel < channels; channel++)
                {
                    writer.Write(channel);
                    writer.Write(-40.0 + 5 * channel + Math.Sin(t / 10));
                    writer.Write(t);
                    writer.Write(50.0);
                    writer.Write(-80.0);
                    writer.Write(-20.0);
                    writer.Write(72);
                    writer.Write(32);
                    for (int i = 0; i < 72; i++)
                        for (int j = 0; j < 32; j++)
                        {
                            var phase = Math.Min(Math.Abs(i - 9), Math.Abs(i - 45));
                            var level = 8 + 6 * channel - j;
                            writer.Write((byte)(phase < 6 && level >= 0 ? Math.Min(255, (10 + t) * (6 - phase) * (level + 1) / 10) : 0));
                        }
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        public string Console(string text)
        {
            switch (text.Trim())
            {
                case "VER ?;":
                    return $"VER {Version};";
                case "DEVICETYPE ?;":
                    return $"DEVICETYPE {Type};";
                case "DEFAULT;":
                    Settings = Defaults();
                    return "DEFAULT OK;";
                default:
                    return "ERROR;";
            }
        }

        /// <summary>
        /// Takes the parameters written; a slave channel written with P = 0 is dropped, a new kept
        /// one starts as Ok.
        /// </summary>
        private void Apply(MultipurposeDataset changes)
        {
            foreach (var channel in changes.Channels)
            {
                foreach (var p in channel.Value.Parameters)
                    Writes.Add($"{channel.Key}/{p.Key}={p.Value.GetLong()}");
                if (channel.Key != COMMON && channel.Value.Parameters.ContainsKey("P") && !channel.Value.IsPermanent)
                {
                    Settings.Channels.Remove(channel.Key);
                    continue;
                }
                if (!Settings.Channels.TryGetValue(channel.Key, out var target))
                {
                    Settings.Channels[channel.Key] = target = new MultipurposeDatasetChannel();
                    target.Parameters["St"] = Number(STATUS_OK, 1);
                }
                foreach (var p in channel.Value.Parameters)
                    target.Parameters[p.Key] = p.Value;
            }
        }
    }
}
