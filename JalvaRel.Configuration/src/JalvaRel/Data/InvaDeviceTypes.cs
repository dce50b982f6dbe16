using System.Collections.Generic;

namespace JalvaRel.Data.Standard
{
    /// <summary>
    /// Device types: the software type of a setup and the hardware type the device reports.
    /// </summary>
    public static class InvaDeviceTypes
    {
        /// <summary>
        /// The hardware type of a software type no device has.
        /// </summary>
        public const string ErrorTyp = "ERROR";

        private static readonly Dictionary<string, string> Hardware = new Dictionary<string, string>
        {
            { "TDMM0MAIN", "TDM" }, { "TDMM1TM", "TDM-M1" }, { "TDMM2FR", "TDM-M2" }, { "TDMM2FRv2", "TDM-M2V2" }, { "TDMM3BM", "TDM-M3" },
            { "TDMM3F", "TDM-M3F" }, { "TDMM4PD", "TDM-M4" }, { "TDMM4PDv2", "TDM-M4V2" }, { "TDMM5LTC", "TDM-M5" }, { "TDMM6LOC", "TDM-M6" },
            { "VIBRATION MONITOR", "TDM-M7" }, { "TDMM8OVM", "TDM-M8" }, { "TDMM9", "TDM-M9" }, { "TDMM10Zk", "TDM-M10" },
            { "ADM9", "ADM-9" }, { "AR700", "AR-700" }, { "BDM_CB", "BDM-CB" }, { "BLE", "BLE" }, { "CDM-15", "CDM-15" }, { "CDM-30", "CDM-30" },
            { "CDM-45", "CDM-45" }, { "CDM-6/15/30/45", "CDM-6" }, { "FILTERPD", "FILTER-PD" }, { "CDR", "CDR" }, { "GIS-DM", "GIS-DM" },
            { "OVMV2", "OVM-V2" }, { "PD72", "PD-72" }, { "CT-Relay", "CT-RELAY" }, { "DILIN", "DILIN" }, { "IDR-10", "IDR-10" }, { "MDR", "MDR" },
            { "OVM", "OVM" }, { "PD61", "PD-61" }, { "PD71T", "PD-71T" }, { "PDAnalyzer", "PDA" }, { "PDAnalyzer3", "PDA-3" }, { "R2200", "R-2200" },
            { "TAP-MONITOR", "TAP" }, { "LTC Monitor v2", "LTC-2" }, { "TDM-S", "TDM-S" }, { "TIM3", "TIM-3" }, { "KIV110/3", "KIV-110/3" },
            { "KIV110/6", "KIV-110/6" }
        };

        /// <summary>
        /// ErrorTyp for a software type not in the table.
        /// </summary>
        public static string GetHardwareType(string softwareType) =>
            softwareType != null && Hardware.TryGetValue(softwareType, out var type) ? type : ErrorTyp;
    }
}
