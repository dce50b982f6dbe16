using System;
using System.Collections.Generic;
using System.IO;

namespace JalvaRel.Wdm
{
    /// <summary>
    /// The waveforms a hub recorded at one time.
    /// </summary>
    [Serializable]
    public class WaveformDataCollection
    {
        public List<WaveformData> Items { get; set; } = new List<WaveformData>();
        public DateTime Time { get; set; }

        /// <summary>
        /// The hub's form: time (ticks), count, then per waveform its register, sampling rate (Hz),
        /// sample count and the samples (float).
        /// </summary>
        public static WaveformDataCollection FromBytes(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                var result = new WaveformDataCollection { Time = new DateTime(reader.ReadInt64()) };
                for (int n = reader.ReadInt32(); n > 0; n--)
                {
                    var header = new WaveformHeader { AddressReference = reader.ReadInt32(), SamplingRate = reader.ReadDouble(), SampleCount = reader.ReadInt32() };
                    var samples = new double[header.SampleCount];
                    for (int i = 0; i < samples.Length; i++)
                        samples[i] = reader.ReadSingle();
                    result.Items.Add(new WaveformData { Header = header, Samples = samples });
                }
                return result;
            }
        }
    }

    [Serializable]
    public class WaveformData
    {
        public WaveformHeader Header { get; set; }
        public double[] Samples { get; set; }
    }

    [Serializable]
    public class WaveformHeader
    {
        /// <summary>
        /// The register the waveform belongs to (PlotInfo.Address).
        /// </summary>
        public int AddressReference { get; set; }

        /// <summary>
        /// Samples per second.
        /// </summary>
        public double SamplingRate { get; set; }

        public int SampleCount { get; set; }
    }
}
