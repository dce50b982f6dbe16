using System.Collections.Generic;
using System.Text;
using netExtensionLib.Xml;

namespace JalvaRel.Data
{
    /// <summary>
    /// The event log a device keeps (dat_device_log.data): stored as the UTF-8 XML of this class.
    /// </summary>
    public class InternalDeviceLog
    {
        public long Id { get; set; }
        public string Version { get; set; }
        public string Serial { get; set; }
        public List<DeviceLogEntry> Entries { get; set; } = new List<DeviceLogEntry>();

        public static InternalDeviceLog FromByteArray(byte[] data) =>
            Encoding.UTF8.GetString(data).StringDeserializeAs<InternalDeviceLog>();
    }

    /// <summary>
    /// One event: its code, text, how often it repeated, and the first and last time
    /// (yyyy-MM-dd HH:mm:ss).
    /// </summary>
    public class DeviceLogEntry
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public string Desc { get; set; }
        public int Repeat { get; set; }
        public string Time { get; set; }
        public string LastTime { get; set; }
    }
}
