/*
 * Lays out, byte for byte, the setup block of a TDM-family device as sequential structs with Pack
 * = 1, so no padding sits between fields and the structs can be marshalled to and from the
 * device's raw bytes. stSetup nests the identity block, the port and network info and the PD
 * channel info in that order, with Crc last. Field order and array sizes fix every offset, so
 * reordering or resizing any field shifts everything after it, including where Crc lands.
 */
using System.Runtime.InteropServices;
using JalvaRel.Configuration;

namespace JalvaRel.Data.TDM.Config
{
    /// <summary>
    /// The setup block of a TDM-family device (GIS-DM, CDR, PDAnalyzer, MDR): identity, port and
    /// network settings, PD channels, and a CRC-16/Modbus in its last two bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stSetup
    {
        public stDeviceIDSetup DeviceIDSetup;
        public stSetupInfo SetupInfo;
        public stPDSetupInfo PDSetupInfo;
        public ushort Crc;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stSetupInfo
    {
        /// <summary>
        /// DeviceID and DeviceNumber are separate from DeviceIDSetup.DeviceNumber; nothing here
        /// keeps them in step.
        /// </summary>
        public ushort DeviceID;
        public uint DeviceNumber;
        public byte BaudRate;
        public byte ModBusProtocol;

        /// <summary>
        /// Fibre-optic role per link; 1 is Master.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] ClientServer;

        public byte PortParity;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] NameEnterprise;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] NameObject;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] NameScheme;

        public byte IP1;
        public byte IP2;
        public byte IP3;
        public byte IP4;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] Mac_Address;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] GateWay;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] NetMask;

        public ushort TranslationStartAddr;
        public ushort TranslationEndAddr;
        public byte FiberOpticCountDev;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stPDSetupInfo
    {
        public byte Filters;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public stChannelInfo[] ChannelInfo;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stChannelInfo
    {
        /// <summary>
        /// With Pack = 1, ChannelSensitivity starts right after the one-byte On, so each entry
        /// takes 5 bytes and the four-entry array takes 20.
        /// </summary>
        public byte On;
        public float ChannelSensitivity;
    }
}
