using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using JalvaRel.Wdm.DataModel;
using netExtensionLib.Dataset;
using netExtensionLib.Xml;

namespace JalvaRel.Wdm.Plugins
{
    /// <summary>
    /// A hub type: what it holds and how its slaves go into its settings. Each slave is a channel
    /// with S (serial), T (type), Mc (radio address), Ma (Modbus start address), E (encryption),
    /// K (AES key), G (group) and P (kept by the hub); St is the status the hub reports.
    /// </summary>
    public class HostDeviceInfo
    {
        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int MaxSlaveCount { get; set; }

        public bool SlavesAvailable => MaxSlaveCount > 0;

        [XmlAttribute]
        public bool HasThresholds { get; set; }

        /// <summary>
        /// Slave types that thresholds may refer to, separated by ';'.
        /// </summary>
        [XmlAttribute]
        public string ThresholdTypes { get; set; }

        public List<PlotInfo> Plot { get; set; } = new List<PlotInfo>();

        public List<SlaveThresholdTemplate> ThresholdTemplates { get; set; } = new List<SlaveThresholdTemplate>();

        public IEnumerable<string> EnumerateTypesThreshold() => (ThresholdTypes ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// Writes the kept slaves into their channels.
        /// </summary>
        public void SetSlaves(MultipurposeDataset settings, IEnumerable<SlaveDevice> slaves)
        {
            foreach (var slave in slaves.Where(s => !s.IsPending))
            {
                if (!settings.Channels.TryGetValue(slave.Channel, out var channel))
                    settings.Channels[slave.Channel] = channel = new MultipurposeDatasetChannel();
                channel.Parameters["S"] = new MultipurposeDatasetParameter(BitConverter.GetBytes(slave.Serial));
                channel.Parameters["T"] = new MultipurposeDatasetParameter(Encoding.ASCII.GetBytes(slave.Type ?? ""));
                channel.Parameters["Mc"] = new MultipurposeDatasetParameter(BitConverter.GetBytes(slave.Address.Address));
                channel.Parameters["Ma"] = new MultipurposeDatasetParameter(BitConverter.GetBytes(slave.StartAddressModbus));
                channel.Parameters["E"] = new MultipurposeDatasetParameter(new[] { (byte)slave.EncryptionStatus });
                channel.Parameters["K"] = new MultipurposeDatasetParameter(slave.AesKey ?? new byte[16]);
                channel.Parameters["G"] = new MultipurposeDatasetParameter(BitConverter.GetBytes(slave.Group));
                channel.IsPermanent = true;
            }
        }

        /// <summary>
        /// Tells the hub to drop the slave on the next upload.
        /// </summary>
        public void RemoveSlave(SlaveDevice slave, MultipurposeDataset settings)
        {
            if (settings.Channels.TryGetValue(slave.Channel, out var channel))
                channel.IsPermanent = false;
        }
    }

    /// <summary>
    /// A waveform the hub records: the register it refers to, its place and colour (#AARRGGBB).
    /// </summary>
    public class PlotInfo
    {
        [XmlAttribute]
        public int Address { get; set; }

        [XmlAttribute]
        public int Order { get; set; }

        [XmlAttribute]
        public string Color { get; set; }

        [XmlAttribute]
        public string Units { get; set; }

        [XmlAttribute]
        public string Title { get; set; }
    }

    public class HostDeviceInfoCollection
    {
        public List<HostDeviceInfo> Items { get; set; } = new List<HostDeviceInfo>();
    }

    /// <summary>
    /// The hub types the program knows (hosttypes.xml in the program folder).
    /// </summary>
    public static class HostDevicePluginManager
    {
        private static readonly HostDeviceInfoCollection Types = Load();

        private static HostDeviceInfoCollection Load()
        {
            try
            {
                return Path.Combine(AppContext.BaseDirectory, "hosttypes.xml").FileDeserializeAs<HostDeviceInfoCollection>();
            }
            catch
            {
                return new HostDeviceInfoCollection();
            }
        }

        public static bool Get(string type, out HostDeviceInfo info)
        {
            info = Types.Items.FirstOrDefault(i => i.Type == type);
            return info != null;
        }

        /// <summary>
        /// The type of a hub that has thresholds, with its threshold templates.
        /// </summary>
        public static bool GetTemplate(HostDeviceBase device, out HostDeviceInfo info) => Get(device.Type, out info) && info.HasThresholds;
    }
}
