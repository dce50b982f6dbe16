/*
 * Presents the hub's common-channel parameters as a name-keyed indexer of longs so a property grid
 * can show and edit them. CreateItems builds one grid row per parameter whose value reads as a
 * long. Each row carries a Provider that turns its key into a bracketed binding path and reads or
 * writes through one shared HostDeviceSettings. The indexer setter stores the value in the
 * device's current settings, flags unsaved changes and raises the indexer change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MonitorServer.Styles.PropertyGrid;
using netExtensionLib.Dataset;

namespace SyviVik.DataModel
{
    /// <summary>
    /// The hub's own settings (channel 65535) by name, for binding: "[Mb]" is parameter Mb. A
    /// write marks the hub's settings as changed.
    /// </summary>
    public class HostDeviceSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Keys shown in the grid but not editable, matched exactly.
        /// </summary>
        private static readonly string[] ReadOnly = { "S", "Mc" };

        public HostDeviceSettings(HostDevice device)
        {
            Device = device;
        }

        public HostDevice Device { get; }

        public long this[string name]
        {
            // Reads as 0 when no settings are loaded or GetLong yields null for the name.
            get => Device.CurrentSettings?.GetLong(HostDevice.COMMON, name) ?? 0;
            set
            {
                // Precondition: CurrentSettings must be loaded, as the getter's null guard is not
                // repeated here.
                Device.CurrentSettings.UpdateDouble(HostDevice.COMMON, name, value);
                Device.HasSettingsChanges = true;
                // "Item[]" is the usual name for an indexer change, so bindings to any "[name]"
                // path re-read, not only the one written.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            }
        }

        /// <summary>
        /// One row per number of the hub's channel, titled from datasetinfo.xml.
        /// </summary>
        public static List<PropertyGridBasicItem> CreateItems(HostDevice device)
        {
            // Every row shares this instance, so a write from one row also notifies the bindings
            // of the others.
            var settings = new HostDeviceSettings(device);
            var result = new List<PropertyGridBasicItem>();
            // Returns an empty list when nothing is loaded or there is no COMMON channel.
            if (device.CurrentSettings == null || !device.CurrentSettings.Channels.TryGetValue(HostDevice.COMMON, out var channel))
                return result;
            // Parameters whose value does not convert to a long get no row.
            foreach (var p in channel.Parameters.Where(p => p.Value.GetLong() != null))
            {
                // The title comes from the dataset info for the key, or is the raw key when no
                // info exists.
                result.Add(new PropertyGridBasicItem(settings, new Provider(p.Key))
                {
                    Name = MultipurposeDatasetInfo.Default.InfoByName(p.Key)?.Title ?? p.Key,
                    IsReadOnly = ReadOnly.Contains(p.Key)
                });
            }
            return result;
        }

        private class Provider : IPropertyGridBasicItemValueProvider
        {
            public Provider(string parameter)
            {
                ParameterName = parameter;
            }

            public string Name => $"[{ParameterName}]";
            public string ParameterName { get; }
            public System.Type PropertyType => typeof(long);
            public object GetValue(object selectedObject) => ((HostDeviceSettings)selectedObject)[ParameterName];
            /// <summary>
            /// The cast expects a boxed long from the grid, matching PropertyType.
            /// </summary>
            public void SetValue(object selectedObject, object value) => ((HostDeviceSettings)selectedObject)[ParameterName] = (long)value;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
