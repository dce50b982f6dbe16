/*
 * Merges chosen settings from a source device configuration into an existing one and returns the
 * new bytes with a fresh checksum. Both byte arrays are deserialized into stSetup. A fixed set of
 * fields is copied from source onto existing: DeviceIDSetup, a list of SetupInfo fields, the PD
 * filters, and each channel's on flag and sensitivity. Every other field keeps its existing value.
 * The merged structure is serialized again, and its last two bytes are overwritten with a Modbus
 * CRC of the bytes before them. SupportedDevices lists the device codes this merge applies to.
 */
using JalvaRel.Data;
using JalvaRel.Data.TDM.Config;
using JalvaRel.Management.Plugins;
using JalvaRel.Management.Standard.Resx;
using netExtensionLib.Plugin;
using System;

namespace JalvaRel.Management.MultipleConfig
{
    /// <summary>
    /// Позволяет синронизировать конфигурации УСИП
    /// </summary>
    public abstract class GISDMConfigSync : IDeviceConfigSync
    {
        /// <summary>
        /// Выполняет модификацию конфигурации
        /// </summary>
        public byte[] ModifySetup(byte[] existingConfigData, byte[] sourceConfigData)
        {
            // The existing configuration is the base that gets modified and returned. The source
            // only supplies the values that are copied.
            var existed = existingConfigData.Deserialize<stSetup>();
            var source = sourceConfigData.Deserialize<stSetup>();

            //Копирование настроек
            existed.DeviceIDSetup = source.DeviceIDSetup;
            existed.SetupInfo.DeviceID = source.SetupInfo.DeviceID;
            existed.SetupInfo.DeviceNumber = source.SetupInfo.DeviceNumber;
            existed.SetupInfo.BaudRate = source.SetupInfo.BaudRate;
            existed.SetupInfo.ModBusProtocol = source.SetupInfo.ModBusProtocol;
            existed.SetupInfo.ClientServer = source.SetupInfo.ClientServer;
            existed.SetupInfo.PortParity = source.SetupInfo.PortParity;
            existed.SetupInfo.NameEnterprise = source.SetupInfo.NameEnterprise;
            existed.SetupInfo.NameObject = source.SetupInfo.NameObject;
            existed.SetupInfo.NameScheme = source.SetupInfo.NameScheme;
            existed.SetupInfo.IP1 = source.SetupInfo.IP1;
            existed.SetupInfo.IP2 = source.SetupInfo.IP2;
            existed.SetupInfo.IP3 = source.SetupInfo.IP3;
            existed.SetupInfo.IP4 = source.SetupInfo.IP4;
            existed.SetupInfo.Mac_Address = source.SetupInfo.Mac_Address;
            existed.SetupInfo.GateWay = source.SetupInfo.GateWay;
            existed.SetupInfo.NetMask = source.SetupInfo.NetMask;
            existed.SetupInfo.TranslationStartAddr = source.SetupInfo.TranslationStartAddr;
            existed.SetupInfo.TranslationEndAddr = source.SetupInfo.TranslationEndAddr;
            existed.SetupInfo.FiberOpticCountDev = source.SetupInfo.FiberOpticCountDev;

            // Channels are matched by index up to the existing array's length, so the source's
            // channel array must be at least that long.
            existed.PDSetupInfo.Filters = source.PDSetupInfo.Filters;
            for (int i = 0; i < existed.PDSetupInfo.ChannelInfo.Length; i++)
            {
                existed.PDSetupInfo.ChannelInfo[i].On = source.PDSetupInfo.ChannelInfo[i].On;
                existed.PDSetupInfo.ChannelInfo[i].ChannelSensitivity = source.PDSetupInfo.ChannelInfo[i].ChannelSensitivity;
            }
            //Пересчет контрольной сумму
            var data = existed.Serialize();
            // The serialized form ends in a two-byte checksum, which is stale after the copy. For
            // a 100-byte result, the CRC is computed over bytes 0..97 and written into bytes 98
            // and 99.
            var buffer = new byte[data.Length - 2];
            Buffer.BlockCopy(data, 0, buffer, 0, buffer.Length);
            var crc = Modbus.Utility.ModbusUtility.CalculateCrc(buffer);
            // The two CRC bytes are stored in the order CalculateCrc returns them.
            data[data.Length - 2] = crc[0];
            data[data.Length - 1] = crc[1];
            return data;
        }

        /// <summary>
        /// Перечисляет поддерживаемые устройства (их код)
        /// </summary>
        public string[] SupportedDevices { get; } = new string[] { "GIS-DM", "CDR", "PDAnalyzer", "MDR" };
    }
}
