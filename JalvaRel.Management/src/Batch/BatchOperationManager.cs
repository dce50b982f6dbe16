/*
 * Reads and writes device settings in batches, for enabled, non-virtual devices, through callbacks
 * the caller supplies. Operation can first load a saved-settings file and ask the operation for UI
 * settings. Then, for each device, it rolls the device back, reads its bytes with ReadCallback,
 * can send a console request, and lets the operation compute new bytes, which WriteCallback
 * writes. SaveToFile reads every device and serializes the results to a file. Both methods collect
 * failures per device instead of stopping, and report the finished fraction through
 * ProgressCallback after each device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using netExtensionLib.Xml;

namespace JalvaRel.Management.Batch
{
     public class BatchOperationManager : IDisposable
     {
          public BatchOperationManager(Func<ExportDevice, byte[]> readCallback, Action<ExportDevice, byte[]> writeCallback, Func<ExportDevice, string, string> consoleCallback)
          {
               ConsoleCallback = consoleCallback;
               ReadCallback = readCallback;
               WriteCallback = writeCallback;
          }

          /// <summary>
          /// Receives the finished fraction in the range 0 to 1 and may be null.
          /// </summary>
          public Action<double> ProgressCallback
          {
               get;
               set;
          }

          public Func<ExportDevice, byte[]> ReadCallback
          {
               get;
               private set;
          }

          public Action<ExportDevice, byte[]> WriteCallback
          {
               get;
               private set;
          }

          public Func<ExportDevice, string, string> ConsoleCallback
          {
               get;
               private set;
          }

          /// <summary>
          /// Returns null when the settings UI yields nothing; otherwise it returns the devices
          /// that failed with their exceptions, and the list is empty if all succeeded.
          /// </summary>
          public async Task<List<KeyValuePair<ExportDevice, Exception>>> Operation(string file, IEnumerable<ExportDevice> devices, IBatchConfigOperation operation)
          {
               SavedDeviceSettingsCollection config = null;
               if (operation.OldSettingsNeeded)
               {
                    // Deserialized on a thread-pool thread and only when old settings are needed,
                    // so config stays null otherwise and is only dereferenced under the same flag.
                    config = await Task.Run(() => file.FileDeserializeAs<SavedDeviceSettingsCollection>());
               }
               var errors = new List<KeyValuePair<ExportDevice, Exception>>();
               // The progress denominator is this filtered count, so with 4 enabled devices
               // progress goes 0.25, 0.5, 0.75, 1.0.
               var enabled = devices.Where((i) => (!i.IsVirtual) && i.IsEnabled).ToList();
               var count = 0;
               object settings = null;
               if (operation.UINeeded)
               {
                    settings = operation.CallSettingsUi();
                    // Returning before any device is touched makes a null settings object cancel
                    // the whole batch, which differs from returning an empty error list.
                    if (settings == null) return null;
               }
               foreach (var i in enabled)
               {
                    SavedDeviceSettings saved = null;
                    if (operation.OldSettingsNeeded)
                    {
                         saved = config.Items.FirstOrDefault((ii) => ii.UniqueAddress == i.UniqueDeviceNumber);
                         // Devices with no entry in the saved file are skipped; they still count
                         // for progress.
                         if (saved == null)
                         {
                              // A skipped device still counts here, because the continue happens
                              // before the try, and its finally never runs for that device.
                              ProgressCallback?.Invoke((double)++count / (double)enabled.Count);
                              continue;
                         }
                         // This throw sits outside the try, so a type mismatch aborts the whole
                         // batch and discards the errors collected so far instead of being
                         // recorded per device.
                         if (saved.DeviceType != i.Type) throw new Exception(i.Name + ": Wrong device type!");
                    }
                    try
                    {
                         await i.RollbackAsync();
                         var currentSettings = await Task.Run(() => ReadCallback(i));
                         string response = null;
                         // The console request runs only when the operation sets a non-empty
                         // request and a console callback exists; otherwise response stays null.
                         if (!string.IsNullOrEmpty(operation.PreProcessRequest) && ConsoleCallback != null)
                         {
                              response = await Task.Run(() => ConsoleCallback(i, operation.PreProcessRequest));
                         }
                         // saved?.Data is null when old settings are not needed.
                         var newSettings = await operation.ProcessSettings(i, currentSettings, saved?.Data, settings, response);
                         // A null result means nothing is written; the finally below still
                         // advances progress.
                         if (newSettings == null) continue;
                         await Task.Run(() => WriteCallback(i, newSettings));
                    }
                    catch (Exception ex)
                    {
                         // Failures in rollback, read, console, processing or write are recorded
                         // for this device, and the loop moves on to the next device.
                         errors.Add(new KeyValuePair<ExportDevice, Exception>(i, ex));
                         continue;
                    }
                    finally
                    {
                         // The finally runs on success, on the null-result skip and on error, so
                         // each device inside the try is counted once.
                         count++;
                         ProgressCallback?.Invoke((double)count / (double)enabled.Count);
                    }
               }
               return errors;
          }

          public async Task<List<KeyValuePair<ExportDevice, Exception>>> SaveToFile(IEnumerable<ExportDevice> devices, string path)
          {
               var result = new SavedDeviceSettingsCollection();
               var errors = new List<KeyValuePair<ExportDevice, Exception>>();
               var enabled = devices.Where((i) => (!i.IsVirtual) && i.IsEnabled).ToList();
               var count = 0;
               foreach (var i in enabled)
               {
                    // Here RollbackAsync sits outside the try, so its exception leaves SaveToFile
                    // before the file is written.
                    await i.RollbackAsync();
                    try
                    {
                         var currentSettings = await Task.Run(() => ReadCallback(i));
                         // Only devices that read successfully get an entry; SaveTime is local
                         // time.
                         result.Items.Add(new SavedDeviceSettings
                         {
                              DeviceType = i.Type,
                              UniqueAddress = i.UniqueDeviceNumber,
                              Data = currentSettings,
                              SaveTime = DateTime.Now,
                         });
                         continue;
                    }
                    catch (Exception ex)
                    {
                         errors.Add(new KeyValuePair<ExportDevice, Exception>(i, ex));
                         continue;
                    }
                    finally
                    {
                         count++;
                         ProgressCallback?.Invoke((double)count / (double)enabled.Count);
                    }
               }
               // The file is written even when some devices failed; those devices are missing from
               // the file and are listed in the returned errors.
               await Task.Run(() => result.FileSerializeAs(path));
               return errors;
          }

          /// <summary>
          /// Clears the callback references.
          /// </summary>
          public void Dispose()
          {
               ConsoleCallback = null;
               ProgressCallback = null;
               ReadCallback = null;
               WriteCallback = null;
          }
     }
}
