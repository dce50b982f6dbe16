/*
 * Restores per-channel cable calibration from a saved setup into the device's current setup. Both
 * byte arrays are deserialized into stSetup, and each channel takes its Ku and CableLength from
 * the saved copy. Those values are mirrored into the linked scheme element, then the CRC is
 * recomputed and the setup is serialized. No settings UI or pre-process request is involved.
 */
using JalvaRel.Data;
using JalvaRel.Data.CDMv2;
using System;
using System.Threading.Tasks;

namespace JalvaRel.Management.Batch
{
    public class CDMCableSettingsImporter : IBatchConfigOperation
    {
        public string DeviceType => "CDM-6/15/30/45";
        public string Name { get; set; }
        public bool OldSettingsNeeded => true;
        public bool UINeeded => false;
        public string PreProcessRequest => null;
        public object CallSettingsUi()
        {
            return null;
        }
        public async Task<byte[]> ProcessSettings(ExportDevice device, byte[] currentSettings, byte[] savedSettings, object settings, string response)
        {
            stSetup current = await Task.Run(() =>
            {
                return currentSettings.Deserialize<stSetup>();
            });
            stSetup saved = await Task.Run(() =>
            {
                return savedSettings.Deserialize<stSetup>();
            });
            // Channels are matched by index, so the saved setup needs at least as many
            // ChannelSetup entries as the current one.
            for (uint i = 0; i < current.PDSetupInfo.ChannelSetup.Length; ++i)
            {
                current.PDSetupInfo.ChannelSetup[i].CableParameters.Ku = saved.PDSetupInfo.ChannelSetup[i].CableParameters.Ku;
                current.PDSetupInfo.ChannelSetup[i].CableParameters.CableLength = saved.PDSetupInfo.ChannelSetup[i].CableParameters.CableLength;
                // SchemeElement is one-based and 0 means no linked element, so a value of 3
                // updates Elements[2].
                if (current.PDSetupInfo.ChannelSetup[i].SchemeElement != 0)
                {
                    current.Scheme.Elements[current.PDSetupInfo.ChannelSetup[i].SchemeElement - 1].LLen = current.PDSetupInfo.ChannelSetup[i].CableParameters.CableLength;
                    current.Scheme.Elements[current.PDSetupInfo.ChannelSetup[i].SchemeElement - 1].Ku = current.PDSetupInfo.ChannelSetup[i].CableParameters.Ku;
                }
            }
            // The CRC is recomputed only after all edits, so it covers the final contents.
            await Task.Run(() =>
            {
                current.CalculateCrc();
            });
            return current.Serialize();
        }
    }
}
