/*
 * Contract for one batch settings operation driven by BatchOperationManager.Operation: its flags
 * ask for a saved-settings file, a settings UI and a console pre-request.
 */
using System.Threading.Tasks;

namespace JalvaRel.Management.Batch
{
     public interface IBatchConfigOperation
     {
          bool UINeeded
          {
               get;
          }

          string PreProcessRequest
          {
               get;
          }

          /// <summary>
          /// A null result cancels the whole batch before any device is processed.
          /// </summary>
          object CallSettingsUi();

          bool OldSettingsNeeded
          {
               get;
          }

          string DeviceType
          {
               get;
          }

          string Name
          {
               get;
               set;
          }

          /// <summary>
          /// savedSettings is null unless OldSettingsNeeded, and response is null when no
          /// pre-process request ran; returning null skips the write for that device.
          /// </summary>
          Task<byte[]> ProcessSettings(ExportDevice device, byte[] currentSettings, byte[] savedSettings, object settings, string response);
     }
}
