/*
 * View model that copies one device's configuration to other devices of the same type. The
 * constructor looks up the plugin for the source type and lists every enabled, non-virtual device
 * of that type across all objects; the filter does not exclude the source device itself.
 * LoadConfig rolls back the listed devices, reads the source config through the plugin, lets the
 * plugin edit it, and then writes it to the checked devices. Any false result ends the chain
 * early. SelectAll and CanOnSelectAllChanged work together so that a bulk check change raises one
 * notification instead of one per item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JalvaRel.Management.Standard.MultipleConfig
{
     public class MultipleDeviceSetupWindowViewModel : BaseViewModel
     {
          public List<MultipleConfigDevice> Devices
          {
               get;
          } = new List<MultipleConfigDevice>();

          /// <summary>
          /// While false, item check changes do not raise SelectAll notifications; the SelectAll
          /// setter clears it for the duration of its loop.
          /// </summary>
          public bool CanOnSelectAllChanged
          {
               get;
               set;
          } = true;

          public MultipleDeviceSetupWindowViewModel(ExportDevice source, IEnumerable<InvaObject> all, object window)
          {
               Window = window;
               Source = source;
               Plugin = JalvaRel.Management.MultipleConfig.MultipleConfigManager.GetConfig(source.Type);
               // A device type without a plugin cannot open this view model.
               if (Plugin == null) throw new NotImplementedException();
               Devices.AddRange(all.SelectMany((o) => o.GetAllDevices()).Where((d) => (!d.IsVirtual) && d.Type == source.Type && d.IsEnabled).Select((d) => new MultipleConfigDevice(this) { Title = d.Name, Source = d }));
          }

          public object Window
          {
               get;
          }
          public JalvaRel.Management.MultipleConfig.IMultipleConfig Plugin
          {
               get;
          }

          public ExportDevice Source
          {
               get;
          }

          public void OnSelectAllChanged()
          {
               if (CanOnSelectAllChanged)
                    OnPropertyChanged(nameof(SelectAll));
          }

          public bool SelectAll
          {
               get
               {
                    // An empty device list reads as all selected, because All on an empty sequence
                    // is true.
                    return Devices.All((d) => d.IsChecked);
               }
               set
               {
                    try
                    {
                         // Each item setter calls OnSelectAllChanged; muting it here and restoring
                         // it in finally, even if a handler throws, leaves one notification at the
                         // end.
                         CanOnSelectAllChanged = false;
                         foreach (var d in Devices)
                         {
                              d.IsChecked = value;
                         }
                    }
                    finally
                    {
                         CanOnSelectAllChanged = true;
                    }
                    OnPropertyChanged(nameof(SelectAll));
               }
          }

          public async Task<bool> LoadConfig()
          {
               try
               {
                    IsBusy = true;
                    foreach (var i in Devices)
                    {
                         // Every listed device is rolled back, checked or not, before the source
                         // config is read.
                         await i.Source.RollbackAsync();
                    }
                    var result = await Task.Run(() => Plugin.GetConfig(Source));
                    // A null config from the plugin returns false without opening the editor.
                    if (result == null) return false;
                    return await SyncConfig(result);
               }
               finally
               {
                    // The nested SyncConfig also clears IsBusy in its own finally, so IsBusy is
                    // false when either method returns.
                    IsBusy = false;
               }
          }

          private async Task<bool> SyncConfig(byte[] config)
          {
               try
               {
                    IsBusy = true;
                    // Window is passed as the owner; a false result from EditConfig stops before
                    // anything is written.
                    if (!(await Plugin.EditConfig(Source, Window, config))) return false;
                    return await WriteConfig(config);
               }
               finally
               {
                    IsBusy = false;
               }
          }

          private async Task<bool> WriteConfig(byte[] config)
          {
               // Only checked devices receive the config, and IgnoreConnection is passed through
               // as the plugin's flag for ignoring connection settings.
               if (!await Plugin.Configure(Source, Devices.Where((d) => d.IsChecked).Select((i) => i.Source), config, IgnoreConnection)) return false;
               return true;
          }

          /// <summary>
          /// Defaults to true, so connection settings are ignored unless the user changes it.
          /// </summary>
          private bool _ignoreConnection = true;

          public bool IgnoreConnection
          {
               get
               {
                    return _ignoreConnection;
               }
               set
               {
                    _ignoreConnection = value;
                    OnPropertyChanged(nameof(IgnoreConnection));
               }
          }
     }
}
