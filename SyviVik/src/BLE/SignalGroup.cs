using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using JalvaRel.Wdm.DataModel;
using netExtensionLib.Xml;

namespace JalvaRel.BLE.Mapping
{
    /// <summary>
    /// Data types of a signal's registers. The 32-bit integers take the low word first; the second
    /// set of names are the same types under the names the threshold editor uses.
    /// </summary>
    public enum SignalDataType
    {
        U16,
        Signed,
        I16mod1,
        Note,
        Float,
        U32I,
        I32I,
        Int16 = Signed,
        Float32 = Float,
        UInt32 = U32I,
        Int32 = I32I
    }

    /// <summary>
    /// One value of a device template: its register offset, name, scaling (A * raw + B) and
    /// units.
    /// </summary>
    public class Signal
    {
        [XmlAttribute]
        public ushort Address { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public SignalDataType DataType { get; set; }

        [XmlAttribute]
        public double A { get; set; } = 1;

        [XmlAttribute]
        public double B { get; set; }

        [XmlAttribute]
        public string Units { get; set; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// The register template of a device type (TemplateKey).
    /// </summary>
    public class SignalGroup
    {
        [XmlAttribute]
        public string TemplateKey { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        public List<Signal> Items { get; set; } = new List<Signal>();
    }

    public class SignalGroupCollection
    {
        public List<SignalGroup> Items { get; set; } = new List<SignalGroup>();
    }

    public static class TemplateHelper
    {
        /// <summary>
        /// The templates shipped with the program (templates.xml in the program folder).
        /// </summary>
        public static SignalGroupCollection Templates { get; } = Load();

        private static SignalGroupCollection Load()
        {
            try
            {
                return Path.Combine(AppContext.BaseDirectory, "templates.xml").FileDeserializeAs<SignalGroupCollection>();
            }
            catch
            {
                return new SignalGroupCollection();
            }
        }

        public static bool GetTemplateByType(this IDeviceBase device, out SignalGroup template)
        {
            template = Templates.Items.FirstOrDefault(t => t.TemplateKey == device.Type);
            return template != null;
        }
    }
}
