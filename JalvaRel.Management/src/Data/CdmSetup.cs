using System.Linq;
using System.Runtime.InteropServices;
using JalvaRel.Configuration;

namespace JalvaRel.Data.CDMv2
{
    /// <summary>
    /// The setup block of a CDM (v2) partial discharge monitor, as the device keeps it: its
    /// channels, its cable scheme and a CRC-16/Modbus over all bytes before it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stSetup
    {
        public const int CHANNELS = 6;

        public stPDSetupInfo PDSetupInfo;
        public stScheme Scheme;
        public ushort Crc;

        /// <summary>
        /// Sets Crc from the bytes before it.
        /// </summary>
        public void CalculateCrc()
        {
            var data = this.Serialize();
            var crc = Modbus.Utility.ModbusUtility.CalculateCrc(data.Take(data.Length - 2).ToArray());
            Crc = (ushort)(crc[0] | crc[1] << 8);
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stPDSetupInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = stSetup.CHANNELS)]
        public stChannelSetup[] ChannelSetup;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stChannelSetup
    {
        public byte On;

        /// <summary>
        /// 1-based index into Scheme.Elements; 0 for none.
        /// </summary>
        public byte SchemeElement;

        public byte EnableFreqFiltering;
        public stCableParameters CableParameters;
        public stFilterSetup FilterSetup;

        /// <summary>
        /// Filter band limits, in kHz.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public ushort[] FreqLimits;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stCableParameters
    {
        public float Ku;

        /// <summary>
        /// Cable length, in m.
        /// </summary>
        public ushort CableLength;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stFilterSetup
    {
        public byte DCGain;
        public byte FilterType;

        /// <summary>
        /// The first half of a symmetric 27-tap FIR, centre tap last.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        public short[] AFilterCoeff;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stScheme
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = stSetup.CHANNELS)]
        public stSchemeElement[] Elements;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stSchemeElement
    {
        public ushort LLen;
        public float Ku;
    }
}
