using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using JalvaRel.Configuration;
using JalvaRel.Data;
using JalvaRel.Data.TDM.Config;
using netExtensionLib.Sql;

namespace JalvaRel.Management.MultipleConfig
{
    /// <summary>
    /// Copies one GIS-DM/CDR/PDAnalyzer/MDR setup to others: the setups are the newest stored in
    /// dat_signals (type above 65535), edited in the device's setup dialog.
    /// </summary>
    public class GisDmMultipleConfig : GISDMConfigSync, IMultipleConfig
    {
        private static (byte[] Data, uint Type) Newest(ExportDevice device)
        {
            var row = SqlExtensions.ExecuteTable("select * from dat_signals where id_device=@id_device and type>65535 order by savetime desc limit 1",
                new SimpleParameter("@id_device", device.Id)).Rows.OfType<DataRow>().FirstOrDefault();
            if (row == null)
                return (null, 0);
            var data = row["value"] as byte[];
            return (row.GetCellAs<int>("archived") > 0 ? CompressionUtils.DecompressDeflateStream(data) : data, row.GetCellAs<uint>("type"));
        }

        public Task<byte[]> GetConfig(ExportDevice source) => Task.Run(() => Newest(source).Data);

        /// <summary>
        /// True when the setup dialog of the device's type closed with OK (1).
        /// </summary>
        public Task<bool> EditConfig(ExportDevice source, object owner, byte[] configData) => Task.Run(() =>
            DeviceConfigurationPluginManager.Factory.ByType(source.Type)?.Show(configData, CultureInfo.CurrentCulture, AccessLevel.Engineer, owner, null).DialogResult == 1);

        /// <summary>
        /// Stores the source's settings merged into each device's newest setup; with
        /// ignoreAllConnectionSettings each device keeps its identity and its port and network
        /// settings. False when a device has no stored setup.
        /// </summary>
        public Task<bool> Configure(ExportDevice source, IEnumerable<ExportDevice> devicesToSetup, byte[] configData, bool ignoreAllConnectionSettings) => Task.Run(() =>
        {
            var result = true;
            foreach (var device in devicesToSetup)
            {
                var (existing, type) = Newest(device);
                if (existing == null)
                {
                    result = false;
                    continue;
                }
                var data = ModifySetup(existing, configData);
                if (ignoreAllConnectionSettings)
                {
                    var own = existing.Deserialize<stSetup>();
                    var merged = data.Deserialize<stSetup>();
                    merged.DeviceIDSetup = own.DeviceIDSetup;
                    merged.SetupInfo.DeviceID = own.SetupInfo.DeviceID;
                    merged.SetupInfo.DeviceNumber = own.SetupInfo.DeviceNumber;
                    merged.SetupInfo.BaudRate = own.SetupInfo.BaudRate;
                    merged.SetupInfo.ModBusProtocol = own.SetupInfo.ModBusProtocol;
                    merged.SetupInfo.PortParity = own.SetupInfo.PortParity;
                    merged.SetupInfo.IP1 = own.SetupInfo.IP1;
                    merged.SetupInfo.IP2 = own.SetupInfo.IP2;
                    merged.SetupInfo.IP3 = own.SetupInfo.IP3;
                    merged.SetupInfo.IP4 = own.SetupInfo.IP4;
                    merged.SetupInfo.Mac_Address = own.SetupInfo.Mac_Address;
                    merged.SetupInfo.GateWay = own.SetupInfo.GateWay;
                    merged.SetupInfo.NetMask = own.SetupInfo.NetMask;
                    // A setup merged onto itself only gets its CRC renewed.
                    data = ModifySetup(merged.Serialize(), merged.Serialize());
                }
                SqlExtensions.ExecuteNonQuery("insert into dat_signals (id_device, type, savetime, value, archived) values (@id_device, @type, @savetime, @value, 0)",
                    new SimpleParameter("@id_device", device.Id), new SimpleParameter("@type", type), new SimpleParameter("@savetime", DateTime.Now), new SimpleParameter("@value", data));
            }
            return result;
        });
    }
}
