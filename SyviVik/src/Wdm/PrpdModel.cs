using System.IO;
using JalvaRel.Wdm.DataModel.Base;

namespace JalvaRel.Wdm.DataModel
{
    /// <summary>
    /// The PRPD of one channel of a hub.
    /// </summary>
    public class PrpdModel
    {
        public int Channel { get; set; }
        public MultipurposeDatasetPrpd Prpd { get; set; }
    }
}

namespace JalvaRel.Wdm.DataModel.Base
{
    /// <summary>
    /// A phase-resolved partial discharge map: pulse counts over Mx phase bins (0-360°) and My
    /// amplitude bins (Min-Max), with the channel's Q02 amplitude, the duration (s) and the mains
    /// frequency.
    /// </summary>
    public class MultipurposeDatasetPrpd
    {
        public ushort Channel { get; set; }
        public double Amplitude { get; set; }
        public double Duration { get; set; }
        public double Frequency { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public int Mx { get; set; }
        public int My { get; set; }
        public double[,] Data { get; set; }

        /// <summary>
        /// The hub's form of one map: channel, amplitude, duration, frequency, min, max, Mx, My,
        /// then the counts, one byte each, phase by phase.
        /// </summary>
        public static MultipurposeDatasetPrpd Read(BinaryReader reader)
        {
            var prpd = new MultipurposeDatasetPrpd
            {
                Channel = reader.ReadUInt16(),
                Amplitude = reader.ReadDouble(),
                Duration = reader.ReadDouble(),
                Frequency = reader.ReadDouble(),
                Min = reader.ReadDouble(),
                Max = reader.ReadDouble(),
                Mx = reader.ReadInt32(),
                My = reader.ReadInt32()
            };
            prpd.Data = new double[prpd.Mx, prpd.My];
            for (int i = 0; i < prpd.Mx; i++)
                for (int j = 0; j < prpd.My; j++)
                    prpd.Data[i, j] = reader.ReadByte();
            return prpd;
        }
    }
}
