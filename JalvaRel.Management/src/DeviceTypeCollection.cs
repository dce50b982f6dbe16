/*
 * Loads one shared list of device types, once per process, from devicetypes.xml in the entry
 * assembly's folder, and maps a type key to its title. Any failure while finding or reading the
 * file leaves an empty list instead of an exception.
 */
using netExtensionLib.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace JalvaRel.Management
{
    public class DeviceTypeCollection
    {
        private static readonly DeviceTypeCollection current = Init();

        static string GetBaseDir()
        {
            FileInfo info = new FileInfo(Assembly.GetEntryAssembly().Location);
            return info.Directory.FullName;
        }

        static DeviceTypeCollection Init()
        {
            try
            {
                string fileName = Path.Combine(GetBaseDir(), "devicetypes.xml");
                // A missing file and a read error both give an empty collection, so GetName then
                // returns null for every key.
                return File.Exists(fileName) ? fileName.FileDeserializeAs<DeviceTypeCollection>() : new DeviceTypeCollection();
            }
            catch
            {
                return new DeviceTypeCollection();
            }
        }

        public static DeviceTypeCollection Current => current;

        public string GetName(string type)
        {
            DeviceType info = Types.FirstOrDefault(t => t.Type == type);
            return info?.Title;
        }

        public string GetNameOrDefault(string type)
        {
            string info = Types.FirstOrDefault(t => t.Type == type)?.Title;
            // Falls back to the key itself, so an unknown "X", or one whose title is empty,
            // returns "X".
            return string.IsNullOrEmpty(info) ? type : info;
        }

        private List<DeviceType> _types = new List<DeviceType>();
        public List<DeviceType> Types { get => _types; set => _types = value; }
    }

}
