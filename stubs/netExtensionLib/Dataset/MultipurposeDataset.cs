// Stand-in for netExtensionLib.Dataset of the maker's general library: a dataset of channels
// (ushort keys) holding named parameters of raw bytes, written from its callers. The binary form
// is this stand-in's own: channel count, then per channel its key and parameters (name, length,
// bytes).
using System.Collections.Generic;
using System.IO;

namespace netExtensionLib.Dataset
{
    public class MultipurposeDataset
    {
        public IDictionary<ushort, MultipurposeDatasetChannel> Channels { get; } = new SortedDictionary<ushort, MultipurposeDatasetChannel>();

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
    }

    public class MultipurposeDatasetParameter
    {
        public MultipurposeDatasetParameter(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; set; }
    }
}
