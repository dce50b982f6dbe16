/*
 * Backs the connection dialog. The window edits a device object rebuilt from the serialized form
 * of the device passed in. It can test the link with a version query, and it can identify the
 * device type through a plugin lookup before setting its type and version.
 */
using System;
using System.Threading.Tasks;
using SyviVik.DataModel;
using JalvaRel.Wdm.Plugins;
using netExtensionLib.Xml;

namespace SyviVik.ViewModels
{
    public class ConnectionWindowViewModel : BaseViewModel
    {
        public ConnectionWindowViewModel(HostDevice device, bool newDevice)
        {
            SelectedDevice = device.StringSerializeAs<HostDevice>().StringDeserializeAs<HostDevice>();
            OriginalDevice = device;
            IsNewDevice = newDevice;
        }

        public bool Success { get; set; }
        public bool IsNewDevice { get; }
        public HostDevice SelectedDevice { get; }
        public HostDevice OriginalDevice { get; }

        public async Task GetDeviceInfo()
        {
            try
            {
                IsBusy = true;

                using (var master = await SelectedDevice.Connection.CreateMasterAsync())
                {
                    var type = await SelectedDevice.Connection.ConsoleAsync(master, "DEVICETYPE ?;");
                    // A reply such as "DEVICETYPE X;" loses the keyword, the surrounding spaces
                    // and the semicolons, leaving "X" as the plugin key; an empty reply or an
                    // unknown key aborts with the UnknownDevice message.
                    if (string.IsNullOrEmpty(type) || !HostDevicePluginManager.Get(type.Replace("DEVICETYPE", string.Empty).Trim().Trim(';'), out var plugin))
                        throw new Exception(Resx.Resources.UnknownDevice);

                    await SelectedDevice.GetVersionAsync(master);
                    SelectedDevice.Type = plugin.Type;
                }



            }
            finally { IsBusy = false; }
        }


        public async Task<bool> TestConnection()
        {
            try
            {
                IsBusy = true;
                if (SelectedDevice == null)
                    return false;
                // Any non-empty reply to the version query counts as a working connection.
                return !string.IsNullOrEmpty(await SelectedDevice.Connection.ConsoleAsync("VER ?;"));
            }
            finally { IsBusy = false; }
        }
    }
}
