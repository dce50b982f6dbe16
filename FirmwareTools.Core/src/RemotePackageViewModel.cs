/*
 * Browses and caches firmware packages listed in a remote XML index. The constructor creates a
 * per-user application-data folder with dev storage and temp subfolders. Reload fetches the index
 * either from Address or from the copy cached in storage, and turns it into the Groups tree of
 * FWTreeGroup, FWTreeDevice and FWTreePackage nodes. Get then downloads a chosen package into
 * storage only when no local copy exists, and Log downloads a file into temp. Each async method
 * sets IsBusy for its duration and clears it in finally, also when an exception escapes.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using netExtensionLib.Xml;

namespace FirmwareTools.Core
{
    public class RemotePackageViewModel:BaseViewModel
    {
        public RemotePackageInfoTools Tools { get; } = new  RemotePackageInfoTools();
        public ObservableCollection<FWTreeGroup> Groups { get; } = new ObservableCollection<FWTreeGroup>();

        private string _address;
        /// <summary>
        /// Name of the cached index file inside Storage; remote reloads overwrite it and local
        /// reloads require it.
        /// </summary>
        private const string LOCALINDEX="fwinfo.xml";

        public RemotePackageViewModel()
        {
            var appData=Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var appFolder=Path.Combine(appData, "dr-fwt-st");
            if (!Directory.Exists(appFolder))
            {
                Directory.CreateDirectory(appFolder);
            }
            Storage = Path.Combine(appFolder, "dev");
            if (!Directory.Exists(Storage))
            {
                Directory.CreateDirectory(Storage);
            }
            Temp = Path.Combine(appFolder, "temp");
            if (!Directory.Exists(Temp))
            {
                Directory.CreateDirectory(Temp);
            }
        }

        public string Storage { get; }
        public string Temp { get; }

        public string Address
        {
            get => _address;
            set
            {
                _address = value;
                OnPropertyChanged("Address");
            }
        }

        public async Task<string>  Log(string uri)
        {
            try
            {
                IsBusy = true;
                var data = await Tools.DownloadData(uri);
                // The name comes from the last segment of the URI path, so two URIs ending in the
                // same file name share one temp file; any existing file is deleted before the new
                // bytes are written.
                var filename = Path.Combine(Temp, Path.GetFileName(new Uri(uri).LocalPath));
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                await Task.Run(() =>
                {
                    File.WriteAllBytes(filename, data);
                });
                return filename;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task Reload(bool remote)
        {
            try
            {
                IsBusy = true;
                // Cleared before the address check, so an empty Address leaves an empty tree
                // rather than the previous one.
                Groups.Clear();
                if (string.IsNullOrEmpty(Address))
                {
                    return;
                }
                RemotePackageInfoCollection info=null;
                var localpath = Path.Combine(Storage, LOCALINDEX);
                if (remote)
                {
                    info = await Tools.DownloadXml<RemotePackageInfoCollection>(Address);
                }
                else
                {
                    if (!File.Exists(localpath))
                    {
                        throw new Exception("Can't find local storage index file!");
                    }
                    info = await Task.Run(() => localpath.FileDeserializeAs<RemotePackageInfoCollection>());
                }

                if (info == null)
                {
                    return;
                }
                // Only a freshly downloaded index is written back, which makes it available to a
                // later Reload(false).
                if (remote)
                {
                    await Task.Run(() => { info.FileSerializeAs(localpath);});
                }
                foreach (var group in info.Info.GroupBy(i => i.Group))
                {
                    var groupNode = new FWTreeGroup() { Name = group.Key };
                    foreach (var device in group.GroupBy(j=>j.Device))
                    {
                        var deviceNode = new FWTreeDevice() { Name = device.Key };
                        foreach (var item in device)
                        {
                            // Each item overwrites the log, so the device keeps the Log of its
                            // last item in index order.
                            deviceNode.Log = item.Log;
                            // Packages are listed newest first, ordered by Time.
                            foreach (var version in item.Versions.OrderByDescending(k=>k.Time))
                            {
                                deviceNode.Items.Add(new FWTreePackage() { Source = item, Version = version });
                            }
                        }

                        groupNode.Items.Add(deviceNode);
                    }
                    // If every device that has a log shares one distinct value, that log moves to
                    // the group and all device logs are cleared; for example device logs "a", "a"
                    // and none give group log "a". Two different logs leave every log on its
                    // device.
                    var logs = groupNode.Items.Where(i => i.LogVisible).Select(i => i.Log).Distinct().ToArray();
                    if (logs.Length == 1)
                    {
                        foreach (var deviceNode in groupNode.Items)
                        {
                            deviceNode.Log = null;
                        }
                        groupNode.Log = logs[0];
                    }
                    Groups.Add(groupNode);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task<string> Get(FWTreePackage info)
        {
            try
            {
                IsBusy = true;
                var dev = info.Source.GetDevicePath(Storage);
                if (!Directory.Exists(dev))
                {
                    Directory.CreateDirectory(dev);
                }

                // The package path is built from Storage and the device name; an existing file
                // there is returned without downloading again.
                var localpath = info.Version.GetPackagePath(Storage, info.Source.Device);
                if (File.Exists(localpath))
                {
                    return localpath;
                }

                return await Tools.Download(info.Version.Url, localpath);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public string Result { get; set; }
    }
}
