/*
 * Supplies the application window icon; each read of Icon builds a new WindowIcon from the WDM.ico
 * asset through Avalonia's asset loader.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using System;
using SyviVik.Resx;

namespace SyviVik.ViewModels
{
    public static class AppInfo
    {
        private static WindowIcon GetIcon(string resource)
            => new WindowIcon(AssetLoader.Open(new Uri(resource)));

        public static WindowIcon Icon => GetIcon("avares://SyviVik/Assets/WDM.ico");
    }
}
