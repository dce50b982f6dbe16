// Stand-in for the threshold types of netExtensionLib.Dataset: a threshold as the device keeps
// it, in a packed form of this stand-in's own (flags, group, address, reference, A, B).
using System;
using System.Collections.Generic;
using System.IO;

namespace netExtensionLib.Dataset
{
    public class MultipurposeDatasetThreshold
    {
        public float Reference { get; set; }
        public bool IsReferenceAddress { get; set; }
        public bool IsReferenceGroup { get; set; }
        public bool IsReferenceValue { get; set; }
        public bool Alarm { get; set; }
        public bool Warning { get; set; }
        public bool Delta { get; set; }
        public bool More { get; set; }
        public bool Less { get; set; }
        public bool IsGroup { get; set; }
        public bool IsSigned { get; set; }
        public bool IsFloat { get; set; }
        public bool Is32Bit { get; set; }
        public ushort Group { get; set; }
        public ushort Address { get; set; }
        public double A { get; set; } = 1;
        public double B { get; set; }

        private bool[] Flags => new[] { IsReferenceAddress, IsReferenceGroup, IsReferenceValue, Alarm, Warning, Delta, More, Less, IsGroup, IsSigned, IsFloat, Is32Bit };

        internal static MultipurposeDatasetThreshold FromBytes(byte[] data, int offset)
        {
            using (var reader = new BinaryReader(new MemoryStream(data, offset, 26)))
            {
                var flags = reader.ReadUInt16();
                bool Flag(int i) => (flags & 1 << i) != 0;
                return new MultipurposeDatasetThreshold
                {
                    IsReferenceAddress = Flag(0), IsReferenceGroup = Flag(1), IsReferenceValue = Flag(2), Alarm = Flag(3), Warning = Flag(4), Delta = Flag(5),
                    More = Flag(6), Less = Flag(7), IsGroup = Flag(8), IsSigned = Flag(9), IsFloat = Flag(10), Is32Bit = Flag(11),
                    Group = reader.ReadUInt16(),
                    Address = reader.ReadUInt16(),
                    Reference = reader.ReadSingle(),
                    A = reader.ReadDouble(),
                    B = reader.ReadDouble()
                };
            }
        }

        internal byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                ushort flags = 0;
                for (int i = 0; i < Flags.Length; i++)
                    flags |= (ushort)(Flags[i] ? 1 << i : 0);
                writer.Write(flags);
                writer.Write(Group);
                writer.Write(Address);
                writer.Write(Reference);
                writer.Write(A);
                writer.Write(B);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }

    public class MultipurposeDatasetThresholdCollection
    {
        public List<MultipurposeDatasetThreshold> Thresholds { get; } = new List<MultipurposeDatasetThreshold>();

        public object Tag { get; set; }
    }
}
