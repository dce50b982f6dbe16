using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace FirmwareTools.Core
{
    public class UserInfo
    {
        public string name { get; set; }
    }

    /// <summary>
    /// A device as the factory service lists it; Status holds an ApiDeviceStatus value.
    /// </summary>
    public class DeviceInfoJson
    {
        public long Serial { get; set; }
        public int Status { get; set; }
    }

    public class DeviceListJson
    {
        public List<DeviceInfoJson> Items { get; set; } = new List<DeviceInfoJson>();
    }

    /// <summary>
    /// Client of the factory web service that keeps the users and the devices made.
    /// </summary>
    public class ApiManager
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public static ApiManager Current { get; } = new ApiManager();

        /// <summary>
        /// Base address of the service, set by the caller from its settings; an empty one turns
        /// the service off.
        /// </summary>
        public string Address { get; set; } = "http://127.0.0.1:5080/";

        public bool IsEnabled => !string.IsNullOrEmpty(Address);

        /// <summary>
        /// The factory user the reports are made in the name of.
        /// </summary>
        public string CurrentUser { get; set; }

        private string Url(string path) => new Uri(new Uri(Address), path).ToString();

        /// <summary>
        /// True when the service answers and knows CurrentUser; false on any error.
        /// </summary>
        public async Task<bool> CheckAvailableAsync()
        {
            try
            {
                if (!IsEnabled)
                    return false;
                return await Client.GetFromJsonAsync<bool>(Url("api/check?user=" + Uri.EscapeDataString(CurrentUser ?? "")));
            }
            catch
            {
                return false;
            }
        }

        public async Task<IEnumerable<UserInfo>> GetUsers() =>
            await Client.GetFromJsonAsync<List<UserInfo>>(Url("api/users"));

        public async Task<DeviceListJson> GetDeviceListByType(string type) =>
            await Client.GetFromJsonAsync<DeviceListJson>(Url("api/devices?type=" + Uri.EscapeDataString(type)));

        /// <summary>
        /// Stores the firmware version of the device with this serial and type.
        /// </summary>
        public async Task SetVer(long serial, string type, string version) =>
            (await Client.PostAsJsonAsync(Url($"api/devices/{serial}/version"), new { type, version, user = CurrentUser })).EnsureSuccessStatusCode();

        /// <summary>
        /// Stores the radio address (MAC) of the device with this serial and type.
        /// </summary>
        public async Task SetMac(long serial, string type, uint mac) =>
            (await Client.PostAsJsonAsync(Url($"api/devices/{serial}/mac"), new { type, mac, user = CurrentUser })).EnsureSuccessStatusCode();
    }
}
