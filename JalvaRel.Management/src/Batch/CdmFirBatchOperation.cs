/*
 * Applies a computed high-pass FIR filter to the enabled channels of a device setup during a batch
 * run. The caller sends PreProcessRequest and passes the device's reply as response, and
 * CallSettingsUi supplies the settings object through SettingsUiCallback. ProcessSettings
 * deserializes the current setup, checks the version in the reply, derives integer coefficients
 * and a gain from the chosen frequency, writes them into qualifying channels and returns the
 * reserialized setup.
 */
using JalvaRel.Data;
using JalvaRel.Data.CDMv2;
using JalvaRel.Filtering;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace JalvaRel.Management.Batch
{
    public class CdmFirBatchOperation : IBatchConfigOperation
    {
        /// <summary>
        /// Fixes "." as the decimal separator, so version parsing does not depend on the current
        /// culture.
        /// </summary>
        NumberFormatInfo nfi = new NumberFormatInfo() { NumberDecimalSeparator = "." };

        public bool UINeeded => true;

        public bool OldSettingsNeeded => false;

        public string DeviceType => "CDM-6/15/30/45";

        public string Name { get; set; }

        public Func<BatchFilterSettings> SettingsUiCallback { get; set; }

        public string PreProcessRequest =>"VER ?;";

        public object CallSettingsUi()
        {
            return SettingsUiCallback?.Invoke();
        }

        public async Task<byte[]> ProcessSettings(ExportDevice device, byte[] currentSettings, byte[] savedSettings, object settingsUi, string response)
        {
            stSetup current = await Task.Run(() => 
            {
                return currentSettings.Deserialize<stSetup>();
            });

            // Both a missing reply and a parsed version below 2 make the method return null
            // instead of setup bytes.
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            // After upper-casing, trimming ";", removing "VER" and trimming again, the second
            // space-separated token is parsed as the version.
            if (Convert.ToDouble(response.ToUpperInvariant().Trim(new char[] { ';' }).Replace("VER", string.Empty).Trim().Split(new char[] { ' ' })[1], nfi) < 2)
            {
                return null;
            }

            BatchFilterSettings firSettings = settingsUi as BatchFilterSettings;

            // Any other settings object leaves the setup unedited and reserialized without a CRC
            // recalculation.
            if (firSettings != null)
            {
                // The low and high cutoffs are both set to the single chosen frequency.
                var tcoeffs = await FirFilterToolsCDM.ComputeIntegerAsync(new FirFilterSettings()
                {
                    Type = JalvaRel.IO.F73.FirFilterType.Hipass,
                     CutoffLowMhz= firSettings.HighPassFilterFrequency,
                     CutoffHighMhz= firSettings.HighPassFilterFrequency
                });

                ushort dcGain = (ushort)(tcoeffs.Item2 - 15);

                // Channels are edited only when the derived gain is at most 3; for example, an
                // Item2 of 17 gives 2. Otherwise only the CRC is recomputed.
                if(dcGain <= 3)
                {
                    for (uint i = 0; i < current.PDSetupInfo.ChannelSetup.Length; ++i)
                    {
                        if (current.PDSetupInfo.ChannelSetup[i].On == 0)
                        {
                            continue;
                        }

                        // The threshold is truncated, so 200.7 compares as 200; channels with
                        // longer cables get frequency filtering switched off and keep their old
                        // filter.
                        if (current.PDSetupInfo.ChannelSetup[i].CableParameters.CableLength > (int)firSettings.CableLengthThreshold)
                        {
                            current.PDSetupInfo.ChannelSetup[i].EnableFreqFiltering = 0;
                            continue;
                        }

                        current.PDSetupInfo.ChannelSetup[i].FilterSetup.DCGain = (byte)dcGain;

                        current.PDSetupInfo.ChannelSetup[i].FilterSetup.FilterType = 3;

                        var tempCoeffs = current.PDSetupInfo.ChannelSetup[i].FilterSetup.AFilterCoeff;

                        // Copies all 14 coefficients.
                        Buffer.BlockCopy(tcoeffs.Item1, 0, tempCoeffs, 0, Buffer.ByteLength(tempCoeffs));

                        current.PDSetupInfo.ChannelSetup[i].FilterSetup.AFilterCoeff = tempCoeffs;

                        // The frequency is scaled by 1000 and truncated, so 1.5 is stored as 1500.
                        current.PDSetupInfo.ChannelSetup[i].FreqLimits[0] = (ushort)(firSettings.HighPassFilterFrequency * 1000);

                        current.PDSetupInfo.ChannelSetup[i].EnableFreqFiltering = 1;
                    }
                }

                current.CalculateCrc();
            }

            return current.Serialize();
        }

    }
}
