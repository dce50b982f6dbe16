/*
 * Three-level display tree of groups, devices and firmware packages, each level holding its
 * children in an observable collection. ToString returns the group or device name, and for a
 * package it returns the Version text, so Version must be set. LogVisible is true only when Log is
 * non-empty.
 */
using System.Collections.ObjectModel;

namespace FirmwareTools.Core
{
    public class FWTreeGroup
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public string Log { get; set; }
        public bool LogVisible => !string.IsNullOrEmpty(Log);

        public ObservableCollection<FWTreeDevice> Items { get; } = new ObservableCollection<FWTreeDevice>();
    }

    public class FWTreeDevice
    {
        public string Name { get; set; }

        public override string ToString() => Name;

        public string Log { get; set; }
        public bool LogVisible => !string.IsNullOrEmpty(Log);

        public ObservableCollection<FWTreePackage> Items { get; } = new ObservableCollection<FWTreePackage>();
    }

    public class FWTreePackage
    {
        public RemotePackageInfo Source { get; set; }
        public RemotePackageVersion Version { get; set; }

        public override string ToString() => Version.Version;
    }
}
