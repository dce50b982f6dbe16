/*
 * Collects configuration plugins into a dictionary keyed by software type and answers lookups by
 * software or hardware type. Plugins are gathered once, in the constructor. A static setting
 * decides whether they come from reflection over one assembly or from the plugin loader. A shared
 * instance is built when the class is first used, and callers can replace it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace JalvaRel.Configuration
{
    public static class DeviceConfigurationPluginManagerSettings
    {
        /// <summary>
        /// Read only when a manager is constructed, so change it before the class is first touched,
        /// or assign a new manager to Factory afterwards.
        /// </summary>
        public static bool UseGlobalPluginSearch { get; set; } = true;
    }

    /// <summary>
    /// Менеджер плагинов конфигурирования устройств.
    ///
    /// </summary>
    public class DeviceConfigurationPluginManager
    {
        /// <summary>
        /// Built by the static initializer, so it uses the setting's value at that moment.
        /// </summary>
        private static DeviceConfigurationPluginManager factory = new DeviceConfigurationPluginManager();

        private readonly Dictionary<string, IDeviceConfigurationPlugin> _plugins;

        private static Dictionary<string, IDeviceConfigurationPlugin> LoadPlugins()
        {
            try
            {
                var pluginsCrt = new Dictionary<string, IDeviceConfigurationPlugin>();
                if (!DeviceConfigurationPluginManagerSettings.UseGlobalPluginSearch)
                {
                    var type = typeof(IDeviceConfigurationPlugin);
                    var assemblyForSearch = type.Assembly;

                    // Takes only public, concrete types from the assembly that declares the
                    // interface. Each needs a public parameterless constructor, and a type that
                    // fails to build is skipped on its own.
                    foreach (var i in assemblyForSearch.GetTypes().Where(t => t.IsPublic && !t.IsAbstract).Where(p => type.IsAssignableFrom(p)))
                        try
                        {
                            var plugInst = Activator.CreateInstance(i) as IDeviceConfigurationPlugin;
                            // When two plugins share a software type, the first one created keeps
                            // the key.
                            if (plugInst != null && !pluginsCrt.ContainsKey(plugInst.TypeSoftware))
                                pluginsCrt.Add(plugInst.TypeSoftware, plugInst);
                        }
                        catch
                        {
                        }
                }
                else
                {
                    var loaded = netExtensionLib.Plugin.PluginLoader.Current.ActivateAll<IDeviceConfigurationPlugin>(SearchOption.TopDirectoryOnly);
                    foreach (var i in loaded)
                        if (!pluginsCrt.ContainsKey(i.TypeSoftware))
                            pluginsCrt.Add(i.TypeSoftware, i);
                }

                return pluginsCrt;
            }
            catch
            {
                // Any failure outside the per-type try, including one in the loader, yields an
                // empty set, and every lookup then finds nothing.
                return new Dictionary<string, IDeviceConfigurationPlugin>();
            }
        }

        public static DeviceConfigurationPluginManager Factory
        {
            get => factory;
            set => factory = value;
        }

        public DeviceConfigurationPluginManager()
        {
            _plugins = LoadPlugins();
        }

        /// <summary>
        /// Получить программный тип по аппаратному типу <see cref="JalvaRel.Data.Standard.InvaDeviceTypes.ErrorTyp" />
        /// </summary>
        public string GetSoftwareType(string typeHardware)
        {
            // Matches without regard to case and returns the first match in dictionary order.
            // Returns an empty string when nothing matches; a null argument throws.
            foreach (var i in _plugins)
                if (i.Value.TypeHardware.ToUpperInvariant() == typeHardware.ToUpperInvariant())
                    return i.Value.TypeSoftware;
            return string.Empty;
        }

        /// <summary>
        /// Если плагина с данным типом <see cref="JalvaRel.Data.Standard.InvaDeviceTypes.ErrorTyp" /> нет, будет возвращено false
        /// </summary>
        /// <param name="typeInternal"></param>
        /// <returns></returns>
        public bool NeedWindowSetup(string typeInternal)
        {
            var plugin = ByType(typeInternal);
            return plugin?.NeedWindowSetup ?? false;
        }

        public IDeviceConfigurationPlugin ByType(string typeInternal)
        {
            // The key match is case-sensitive; an absent type yields null, and a null key throws
            // ArgumentNullException.
            _plugins.TryGetValue(typeInternal, out var plugin);
            return plugin;
        }
    }
}
