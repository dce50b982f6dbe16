/*
 * Contract for merging source config bytes into a device's existing config bytes, for the listed
 * device types.
 */
namespace JalvaRel.Management.MultipleConfig
{
     public interface IDeviceConfigSync
     {
          string[] SupportedDevices
          {
               get;
          }

          byte[] ModifySetup(byte[] existingConfigData, byte[] sourceConfigData);
     }
}
