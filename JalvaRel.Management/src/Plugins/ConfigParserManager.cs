using JalvaRel.Management.Standard;
using netExtensionLib.Plugin;
using System.Collections.Generic;
using System.IO;

namespace JalvaRel.Management.Plugins
{
    /// <summary>
    /// Предоставляет функции для разбора для конфигурации устройства
    /// </summary>
    public class ConfigParserManager
    {
        /// <summary>
        /// Единая точка доступа для разбора конфигурации устройств
        /// </summary>
        public static ConfigParserManager Current { get; } = new ConfigParserManager();

        /// <summary>
        /// Инициализирует все доступные модели 
        /// </summary>
        public ConfigParserManager()
        {
            // A failure during loading keeps whatever parsers were added before it.
            try
            {
                // Only plugins in the top directory are activated. Subdirectories are not
                // searched.
                foreach (var item in PluginLoader.Current.ActivateAll<IConfigParser>(SearchOption.TopDirectoryOnly))
                {
                    if (this._items.ContainsKey(item.DeviceType))
                        // Существует первый с таким же системным кодом
                        continue;

                    this._items.Add(item.DeviceType, item);
                }
            }
            catch { }
        }

        /// <summary>
        /// Возвращает плагин подходящий для разбора конфигурации по коду устройства. В случае отсутствия плагина возвращает null.
        /// </summary>
        public IConfigParser GetParser(string deviceType)
        {
            IConfigParser configParser = null;
            // A null deviceType makes TryGetValue throw. An unknown type leaves configParser null.
            this._items.TryGetValue(deviceType, out configParser);
            return configParser;
        }

        /// <summary>
        /// Перечисляет все имеющиеся плагины в соответствии с кодами устройств
        /// </summary>
        public Dictionary<string, IConfigParser> Items { get => _items; set => _items = value; }

        /// <summary>
        /// Keys use default string equality, so device codes are case-sensitive.
        /// </summary>
        private Dictionary<string, IConfigParser> _items = new Dictionary<string, IConfigParser>();
    }
}
