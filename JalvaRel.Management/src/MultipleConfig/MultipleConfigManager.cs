/*
 * Loads every IMultipleConfig plugin from the top-level plugin directory once, into a static
 * array, and finds the first one that supports a given device code.
 */
using netExtensionLib.Plugin;
using System;
using System.IO;
using System.Linq;

namespace JalvaRel.Management.MultipleConfig
{
    public static class MultipleConfigManager
    {
        public static int Count()
        {
            return Items.Length;
        }
        static IMultipleConfig[] Init()
        {
            try
            {
                return PluginLoader.Current.ActivateAll<IMultipleConfig>(SearchOption.TopDirectoryOnly).ToArray();
            }
            catch
            {
                // Any failure while loading gives an empty array, so Count returns 0 and GetConfig
                // returns null.
                return new IMultipleConfig[0];
            }
        }
        public static IMultipleConfig GetConfig(string deviceType)
        {
            // When several plugins list the same code, the one loaded first wins.
            return Items.FirstOrDefault(i=>i.SupportedDevices.Contains(deviceType));
        }

        public static IMultipleConfig[] Items { get; } = Init();

    }
}
