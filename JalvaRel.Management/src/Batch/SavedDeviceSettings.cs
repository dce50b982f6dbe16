/*
 * Containers for saved device setups: a collection of entries, each pairing a device type and
 * unique address with a save time and raw setup bytes.
 */
using System;
using System.Collections.Generic;

namespace JalvaRel.Management.Batch
{
    public class SavedDeviceSettingsCollection
    {
        public List<SavedDeviceSettings> Items { get; set; } = new List<SavedDeviceSettings>();
    }

    public class SavedDeviceSettings
    {
        public string DeviceType { get; set; }

        public uint UniqueAddress { get; set; }

        public DateTime SaveTime { get; set; }

        public byte[] Data { get; set; }
    }
}
