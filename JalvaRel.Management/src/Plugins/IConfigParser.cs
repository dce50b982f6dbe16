using System.Collections.Generic;

namespace JalvaRel.Management.Plugins
{
     /// <summary>
     /// Plugin that applies a device's raw configuration to cached objects.
     /// </summary>
     public interface IConfigParser
     {
          /// <summary>
          /// Тип устройства на котором работает данный плагин
          /// </summary>
          string DeviceType
          {
               get;
          }
          /// <summary>
          /// Разобрать набор данных
          /// </summary>
          /// <param name="config">Конфигурация устройства</param>
          /// <param name="device">Устройство</param>
          /// <param name="objects">Кэш объекта</param>
          bool ParseConfig(object caller, byte[] config, ExportDevice device, IEnumerable<InvaObject> objects);
     }
}
