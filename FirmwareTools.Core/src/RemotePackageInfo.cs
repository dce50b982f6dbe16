using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace FirmwareTools.Core
{
    /// <summary>
    /// The package server's index (fwinfo.xml), also kept as the local cache.
    /// </summary>
    public class RemotePackageInfoCollection
    {
        public List<RemotePackageInfo> Info { get; set; } = new List<RemotePackageInfo>();
    }

    /// <summary>
    /// One device of a group with its release notes and package versions.
    /// </summary>
    public class RemotePackageInfo
    {
        public string Group { get; set; }
        public string Device { get; set; }
        public string Log { get; set; }
        public List<RemotePackageVersion> Versions { get; set; } = new List<RemotePackageVersion>();

        /// <summary>
        /// Folder of the device's packages under the storage root.
        /// </summary>
        public string GetDevicePath(string root) => Path.Combine(root, Device);
    }

    public class RemotePackageVersion
    {
        public string Version { get; set; }
        public DateTime Time { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// The package file inside the device folder (RemotePackageInfo.GetDevicePath), named after
        /// the last segment of Url.
        /// </summary>
        public string GetPackagePath(string root, string device) =>
            Path.Combine(root, device, Path.GetFileName(new Uri(Url).LocalPath));
    }

    /// <summary>
    /// Downloads from the package server.
    /// </summary>
    public class RemotePackageInfoTools
    {
        private static readonly HttpClient Client = new HttpClient();

        public async Task<byte[]> DownloadData(string url) => await Client.GetByteArrayAsync(url);

        public async Task<T> DownloadXml<T>(string url)
        {
            using (var stream = await Client.GetStreamAsync(url))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Saves url to localPath and returns localPath.
        /// </summary>
        public async Task<string> Download(string url, string localPath)
        {
            await File.WriteAllBytesAsync(localPath, await DownloadData(url));
            return localPath;
        }
    }
}
