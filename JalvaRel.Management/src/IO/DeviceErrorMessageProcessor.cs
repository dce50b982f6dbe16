using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using netExtensionLib.Xml;

namespace JalvaRel.IO.Core
{
    public enum DeviceConditionMode
    {
        Disable,
        Enable
    }

    /// <summary>
    /// The error conditions of the device types, read from deviceerrors.xml in the program folder:
    /// per type its status register, the extra registers after it, and the bits that mean an error.
    /// </summary>
    public class DeviceErrorMessageProcessor
    {
        public static DeviceErrorMessageProcessor Current { get; } = Load();

        private static DeviceErrorMessageProcessor Load()
        {
            try
            {
                return Path.Combine(AppContext.BaseDirectory, "deviceerrors.xml").FileDeserializeAs<DeviceErrorMessageProcessor>();
            }
            catch
            {
                return new DeviceErrorMessageProcessor();
            }
        }

        public List<DeviceErrorCollection> Collections { get; set; } = new List<DeviceErrorCollection>();

        /// <summary>
        /// Null for a type without error registers.
        /// </summary>
        public DeviceErrorCollection GetCollection(string deviceType) => Collections.FirstOrDefault(c => c.DeviceType == deviceType);
    }

    public class DeviceErrorCollection
    {
        [XmlAttribute]
        public string DeviceType { get; set; }

        [XmlAttribute]
        public int Register { get; set; }

        public List<DeviceErrorExtra> Extra { get; set; } = new List<DeviceErrorExtra>();

        public List<DeviceCondition> Conditions { get; set; } = new List<DeviceCondition>();

        /// <summary>
        /// Every condition with its mode read from the register values (Register first, then
        /// Extra): Enable when its bit is set.
        /// </summary>
        public IEnumerable<DeviceCondition> GetCondition(List<ushort> data) =>
            Conditions.Select(c => new DeviceCondition
            {
                Index = c.Index,
                Bit = c.Bit,
                Description = c.Description,
                Mode = c.Index < data.Count && (data[c.Index] >> c.Bit & 1) != 0 ? DeviceConditionMode.Enable : DeviceConditionMode.Disable
            });
    }

    public class DeviceErrorExtra
    {
        [XmlAttribute]
        public int Address { get; set; }
    }

    public class DeviceCondition
    {
        /// <summary>
        /// Position of the register in the values: 0 is Register, 1 the first Extra.
        /// </summary>
        [XmlAttribute]
        public int Index { get; set; }

        [XmlAttribute]
        public int Bit { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlIgnore]
        public DeviceConditionMode Mode { get; set; }
    }
}
