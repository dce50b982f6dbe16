using System;
using System.Collections.Generic;
using System.Text;
using netExtensionLib.Dataset;

namespace JalvaRel.Data
{
    public static class DeviceValueList
    {
        /// <summary>
        /// Common channel of a dataset, holding the device type and the name and group given.
        /// </summary>
        public const ushort COMMON = 65535;

        /// <summary>
        /// One channel per register address holding its value ("V", float), plus the common
        /// channel ("Type", "Name", "Group").
        /// </summary>
        public static MultipurposeDataset CreateDataset<T>(IEnumerable<T> items, string deviceType, Func<T, float> value,
            Func<T, ushort> address, string name, string group)
        {
            var ds = new MultipurposeDataset();
            var common = new MultipurposeDatasetChannel();
            ds.Channels[COMMON] = common;
            foreach (var text in new[] { ("Type", deviceType), ("Name", name), ("Group", group) })
            {
                if (text.Item2 != null)
                    common.Parameters[text.Item1] = new MultipurposeDatasetParameter(Encoding.UTF8.GetBytes(text.Item2));
            }
            foreach (var item in items)
            {
                var channel = new MultipurposeDatasetChannel();
                channel.Parameters["V"] = new MultipurposeDatasetParameter(BitConverter.GetBytes(value(item)));
                ds.Channels[address(item)] = channel;
            }
            return ds;
        }
    }
}
