// Stand-in for netExtensionLib.Dataset of the maker's general library: a dataset of channels
// (ushort keys) holding named parameters of raw bytes, written from its callers. The binary form
// is this stand-in's own: channel count, then per channel its key and parameters (name, length,
// bytes). A number is kept as a little-endian integer of the parameter's length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace netExtensionLib.Dataset
{
    public class MultipurposeDataset
    {
        public IDictionary<ushort, MultipurposeDatasetChannel> Channels { get; } = new SortedDictionary<ushort, MultipurposeDatasetChannel>();

        public int ParameterCount => Channels.Values.Sum(c => c.Parameters.Count);

        public long? GetLong(ushort channel, string name) =>
            Channels.TryGetValue(channel, out var c) && c.Parameters.TryGetValue(name, out var p) ? p.GetLong() : null;

        public double? GetDouble(ushort channel, string name) => GetLong(channel, name);

        /// <summary>
        /// Sets the parameter to the value rounded to an integer, keeping its length (4 bytes for a
        /// new one).
        /// </summary>
        public void UpdateDouble(ushort channel, string name, double value)
        {
            if (!Channels.TryGetValue(channel, out var c))
                Channels[channel] = c = new MultipurposeDatasetChannel();
            var length = c.Parameters.TryGetValue(name, out var p) ? p.Data.Length : 4;
            c.Parameters[name] = new MultipurposeDatasetParameter(BitConverter.GetBytes((long)Math.Round(value)).Take(length).ToArray());
        }

        /// <summary>
        /// The parameters of other that this dataset lacks or holds with other bytes.
        /// </summary>
        public MultipurposeDataset CreateDatasetsWithDistinctParameters(MultipurposeDataset other)
        {
            var result = new MultipurposeDataset();
            foreach (var channel in other.Channels)
            {
                foreach (var parameter in channel.Value.Parameters)
                {
                    if (GetParameter(channel.Key, parameter.Key)?.Data.SequenceEqual(parameter.Value.Data) == true)
                        continue;
                    if (!result.Channels.TryGetValue(channel.Key, out var c))
                        result.Channels[channel.Key] = c = new MultipurposeDatasetChannel();
                    c.Parameters[parameter.Key] = parameter.Value;
                }
            }
            return result;
        }

        private MultipurposeDatasetParameter GetParameter(ushort channel, string name) =>
            Channels.TryGetValue(channel, out var c) && c.Parameters.TryGetValue(name, out var p) ? p : null;

        /// <summary>
        /// The thresholds kept in the channel (UpdateThresholds).
        /// </summary>
        public MultipurposeDatasetThresholdCollection GetThresholds(ushort channel)
        {
            var result = new MultipurposeDatasetThresholdCollection();
            var data = GetParameter(channel, "Th")?.Data ?? new byte[0];
            for (int i = 0; i + 26 <= data.Length; i += 26)
                result.Thresholds.Add(MultipurposeDatasetThreshold.FromBytes(data, i));
            return result;
        }

        /// <summary>
        /// Stores the thresholds in the channel as one parameter "Th", 26 bytes each.
        /// </summary>
        public void UpdateThresholds(MultipurposeDatasetThresholdCollection thresholds, ushort channel)
        {
            if (!Channels.TryGetValue(channel, out var c))
                Channels[channel] = c = new MultipurposeDatasetChannel();
            c.Parameters["Th"] = new MultipurposeDatasetParameter(thresholds.Thresholds.SelectMany(t => t.ToBytes()).ToArray());
        }

        public byte[] ToByteArray()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Channels.Count);
                foreach (var channel in Channels)
                {
                    writer.Write(channel.Key);
                    writer.Write(channel.Value.Parameters.Count);
                    foreach (var parameter in channel.Value.Parameters)
                    {
                        writer.Write(parameter.Key);
                        writer.Write(parameter.Value.Data.Length);
                        writer.Write(parameter.Value.Data);
                    }
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        public static MultipurposeDataset Parse(byte[] data)
        {
            var result = new MultipurposeDataset();
            if (data.Length == 0)
                return result;
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                for (int c = reader.ReadInt32(); c > 0; c--)
                {
                    var channel = new MultipurposeDatasetChannel();
                    result.Channels[reader.ReadUInt16()] = channel;
                    for (int p = reader.ReadInt32(); p > 0; p--)
                    {
                        var name = reader.ReadString();
                        channel.Parameters[name] = new MultipurposeDatasetParameter(reader.ReadBytes(reader.ReadInt32()));
                    }
                }
            }
            return result;
        }
    }

    public class MultipurposeDatasetChannel
    {
        public IDictionary<string, MultipurposeDatasetParameter> Parameters { get; } = new SortedDictionary<string, MultipurposeDatasetParameter>();

        /// <summary>
        /// Kept by the device (parameter "P" = 1), not only seen by it.
        /// </summary>
        public bool IsPermanent
        {
            get => Parameters.TryGetValue("P", out var p) && p.GetLong() == 1;
            set => Parameters["P"] = new MultipurposeDatasetParameter(new[] { (byte)(value ? 1 : 0) });
        }
    }

    public class MultipurposeDatasetParameter
    {
        public MultipurposeDatasetParameter(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; set; }

        /// <summary>
        /// The little-endian integer of up to 8 bytes; null for no bytes or more than 8.
        /// </summary>
        public long? GetLong()
        {
            if (Data.Length == 0 || Data.Length > 8)
                return null;
            long value = 0;
            for (int i = Data.Length - 1; i >= 0; i--)
                value = value << 8 | Data[i];
            return value;
        }
    }
}
