// Example caller of JalvaRel.Configuration: lists the setup-dialog plugins, resolves a hardware
// type, opens the dialog of a software type on a setup file's bytes and writes a TIM3 identity,
// through the real plugin manager and the SetupEn stand-in.
//
//   dotnet run --project examples/JalvaRel.Configuration -- <hardware type> <software type> <setup file>
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using JalvaRel.Configuration;

if (args.Length != 3)
{
    Console.Error.WriteLine("usage: <hardware type> <software type> <setup file>");
    return 2;
}

var manager = DeviceConfigurationPluginManager.Factory;
var types = new[] { "TDMM0MAIN", "TDMM1TM", "TDMM2FR", "TDMM2FRv2", "TDMM3BM", "TDMM3F", "TDMM4PD", "TDMM4PDv2", "TDMM5LTC", "TDMM6LOC",
    "VIBRATION MONITOR", "TDMM8OVM", "TDMM9", "TDMM10Zk", "ADM9", "AR700", "BDM_CB", "BLE", "CDM-15", "CDM-30", "CDM-45", "CDM-6/15/30/45",
    "FILTERPD", "CDR", "GIS-DM", "OVMV2", "PD72", "CT-Relay", "DILIN", "IDR-10", "MDR", "OVM", "PD61", "PD71T", "PDAnalyzer", "PDAnalyzer3",
    "R2200", "TAP-MONITOR", "LTC Monitor v2", "TDM-S", "TIM3", "KIV110/3", "KIV110/6" };
foreach (var plugin in types.Select(manager.ByType).Where(p => p != null))
    Console.WriteLine($"{plugin.TypeSoftware,-20} {plugin.TypeHardware,-12} {plugin.Method ?? "(type only)"}");

Console.WriteLine($"Hardware type {args[0]} is the software type '{manager.GetSoftwareType(args[0])}'");

var result = manager.ByType(args[1]).Show(File.ReadAllBytes(args[2]), CultureInfo.InvariantCulture, AccessLevel.Engineer, null, null);
Console.WriteLine($"Dialog of {args[1]} closed with {result.DialogResult}");

((IDeviceIdSetter)manager.ByType("TIM3")).SetDeviceId(new DeviceIdInfo { DeviceNumber = 4711, CustomerID = "Energo", PlantID = "Подстанция 7", ObjectID = "T1" });
Console.WriteLine("TIM3 identity written");
return 0;
