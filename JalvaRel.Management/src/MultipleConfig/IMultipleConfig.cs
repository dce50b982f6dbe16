/*
 * Extends config sync with async steps to read a source device's config, edit it with an owner
 * object, and apply it to other devices. MultipleDeviceSetupWindowViewModel calls them in the
 * order GetConfig, EditConfig, Configure.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalvaRel.Management.MultipleConfig
{
     public interface IMultipleConfig : IDeviceConfigSync
     {
          Task<bool> Configure(ExportDevice source, IEnumerable<ExportDevice> devicesToSetup, byte[] configData, bool ignoreAllConnectionSettings);
          Task<byte[]> GetConfig(ExportDevice source);
          Task<bool> EditConfig(ExportDevice source, object owner, byte[] configData);
     }
}
