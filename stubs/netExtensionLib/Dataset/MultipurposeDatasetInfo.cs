// Stand-in for the parameter descriptions of netExtensionLib.Dataset: read from datasetinfo.xml
// in the program folder (none when it is missing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using netExtensionLib.Xml;

namespace netExtensionLib.Dataset
{
    public class MultipurposeDatasetInfo
    {
        public static MultipurposeDatasetInfo Default { get; } = Load();

        private static MultipurposeDatasetInfo Load()
        {
            try
            {
                return Path.Combine(AppContext.BaseDirectory, "datasetinfo.xml").FileDeserializeAs<MultipurposeDatasetInfo>();
            }
            catch
            {
                return new MultipurposeDatasetInfo();
            }
        }

        public List<MultipurposeDatasetParameterInfo> Parameters { get; set; } = new List<MultipurposeDatasetParameterInfo>();

        public MultipurposeDatasetParameterInfo InfoByName(string name) => Parameters.FirstOrDefault(p => p.Name == name);
    }

    public class MultipurposeDatasetParameterInfo
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        public List<MultipurposeDatasetEnumValue> Enum { get; set; } = new List<MultipurposeDatasetEnumValue>();

        public bool IsEnum => Enum.Count > 0;
    }

    public class MultipurposeDatasetEnumValue
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public long Value { get; set; }
    }
}
