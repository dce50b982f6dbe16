// Stand-in for the threshold types of netExtensionLib.Dataset: a threshold as the device keeps
// it, in a packed form of this stand-in's own (flags, group, address, reference, A, B).
using System;
using System.Collections.Generic;
using System.IO;

namespace netExtensionLib.Dataset
{
    public class MultipurposeDatasetThrehold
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

    public class MultipurposeDatasetThreholdCollection
    {
        public List<MultipurposeDatasetThrehold> Thresholds { get; } = new List<MultipurposeDatasetThrehold>();

        public object Tag { get; set; }
    }
}
