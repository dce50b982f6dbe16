using System.Collections.Generic;
using System.Threading.Tasks;
using MonitorServer;
using SyviVik.DataModel;

namespace Settings
{
    /// <summary>
    /// The program's settings, kept by 004's settings manager in the user's application data
    /// (SyviVik/Settings/settings.xml).
    /// </summary>
    public class AppSettings : AppSettingsBase
    {
        public HostDeviceCollection Devices { get; set; } = new HostDeviceCollection();

        /// <summary>
        /// Folder of the last keystore opened.
        /// </summary>
        public string KeystorePath { get; set; }

        /// <summary>
        /// The factory user the factory database reports are made in the name of.
        /// </summary>
        public string DlmUser { get; set; }

        /// <summary>
        /// Slave types reported to the factory database; all when empty.
        /// </summary>
        public List<string> DlmTypeFilter { get; set; } = new List<string>();

        /// <summary>
        /// The user's threshold templates.
        /// </summary>
        public List<JalvaRel.Wdm.Plugins.SlaveThresholdTemplate> ThresholdTemplates { get; set; } = new List<JalvaRel.Wdm.Plugins.SlaveThresholdTemplate>();

        /// <summary>
        /// Serial ports the RS-485 search tries besides those the system lists.
        /// </summary>
        public List<string> SerialPorts { get; set; } = new List<string>();

        /// <summary>
        /// Base address of the factory web service.
        /// </summary>
        public string ApiAddress { get; set; } = "http://127.0.0.1:5080/";
    }

    public static class Manager
    {
        private static readonly AppSettingsManager<AppSettings> Settings = AppSettingsManager<AppSettings>.Create("SyviVik", "Settings", "settings.xml");

        public static AppSettings Default => Settings.Default;

        public static void Save() => Settings.Save();

        public static Task SaveAsync() => Settings.SaveAsync();
    }
}
