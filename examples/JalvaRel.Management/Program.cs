// Example caller of JalvaRel.Management: imports a device template into a new object of the
// monitoring database and runs the library's jobs on it, printing the results.
//
//   dotnet run --project examples/JalvaRel.Management -- "<connection string>" <template.set>
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using JalvaRel.Configuration;
using JalvaRel.Data;
using JalvaRel.Management;
using JalvaRel.Management.Batch;
using JalvaRel.Management.ConfigParser;
using JalvaRel.Management.Standard;
using JalvaRel.Management.Standard.MultipleConfig;
using MySql.Data.MySqlClient;
using netExtensionLib.Xml;
using CdmSetup = JalvaRel.Data.CDMv2.stSetup;
using TdmSetup = JalvaRel.Data.TDM.Config.stSetup;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: \"<connection string>\" <template.set>");
    return 2;
}
ConnectionManager.ConnectionString = args[0];
InvaObject.CurrentDispatcher = new InlineDispatcher();

// Import the template under a new object.
var obj = new InvaObject { Name = "Example " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Type = "AGGREGATE" };
await obj.Insert();
var imported = DataModelExtensions.InsertDevice(args[1], obj.Id, args[0], true);
Console.WriteLine($"Imported {imported.Name} ({imported.Type}) as device {imported.Id} into object {obj.Id}");

// The object tree, with the devices that load behind it.
var tree = InvaObject.BuildObjectTree();
var unique = Convert.ToUInt32(SqlExtensions.ExecuteScalar("select unique_number from dat_device where id_device=@id", new SimpleParameter("@id", imported.Id)));
var device = await DataUtility.GetDeviceOrWait(tree, unique, 10000);
void Print(ExportGroup group, string indent)
{
    Console.WriteLine($"{indent}group {group.Name} ({group.GroupType})");
    foreach (var register in group.Children)
        Console.WriteLine($"{indent}  register {register.Address} {register.Name} {register.DataType} {register.Units}");
    foreach (var sub in group.Subgroups)
        Print(sub, indent + "  ");
}
var owner = tree.SelectMany(o => o.GetAllObjects()).First(o => o.Id == obj.Id);
Console.WriteLine($"object {owner.Name} ({owner.Type})");
Console.WriteLine($"  device {device.Name} ({DeviceTypeCollection.Current.GetNameOrDefault(device.Type)}), unique number {device.UniqueDeviceNumber}");
foreach (var group in device.Children)
    Print(group, "    ");

// A live value written and read back; the status register reports two errors.
var temperature = device.GetAllGroups().SelectMany(g => g.Children).First(r => r.Name == "Temperature");
temperature.SetValue(DateTime.Now, 21.5);
var value = temperature.GetValue();
Console.WriteLine($"Temperature = {value.Value} at {value.Time}");
device.GetAllGroups().SelectMany(g => g.Children).First(r => r.Address == 100).SetValue(DateTime.Now, 3);
device.GetAllGroups().SelectMany(g => g.Children).First(r => r.Address == 101).SetValue(DateTime.Now, 0);

// Export back to a .set file.
var path = Path.Combine(Path.GetTempPath(), $"device-{device.Id}.set");
DataModelExtensions.Export(device.Id, path, args[0], true, "en", "Example");
var exported = path.FileDeserializeAs<ExportDevice>();
Console.WriteLine($"Exported to {path}: {exported.GetAllGroups().Count()} groups, {exported.GetAllGroups().Sum(g => g.Children.Count)} registers");

// Statistics.
var statistics = new StatisticsWindowViewModel(device);
await statistics.Load();
Console.WriteLine($"Statistics: last poll {statistics.MaxPoll}, active errors: {string.Join("; ", statistics.Errors)}");

// Device log (here written as the device's poller would store it).
var log = new InternalDeviceLog { Version = "VER 1.3", Serial = "SERIAL 1003;" };
log.Entries.Add(new DeviceLogEntry { Id = 1, Code = 10, Desc = "Power on", Repeat = 1, Time = "2026-12-01 08:00:00", LastTime = "2026-12-01 08:00:00" });
log.Entries.Add(new DeviceLogEntry { Id = 2, Code = 21, Desc = "Sensor 1 lost", Repeat = 3, Time = "2026-12-02 10:15:00", LastTime = "2026-12-03 11:00:00" });
using (var connection = new MySqlConnection(args[0]))
{
    connection.Open();
    using var command = new MySqlCommand("insert into dat_device_log (id_device, data) values (@id_device, @data)", connection);
    command.Parameters.AddWithValue("@id_device", device.Id);
    command.Parameters.AddWithValue("@data", Encoding.UTF8.GetBytes(log.StringSerializeAs()));
    command.ExecuteNonQuery();
}
var deviceLog = new DeviceLogViewModel(device.Id, device.Name);
await deviceLog.LoadAsync();
Console.WriteLine(deviceLog.Header);
foreach (var entry in deviceLog.Entries)
    Console.WriteLine($"  {entry.MaxTime:yyyy-MM-dd HH:mm:ss} {entry.Code} {entry.Desc} x{entry.Repeat}");

// Devices of the object for the setup jobs, switched on as their poller would.
async Task<ExportDevice> Insert(string type, string name)
{
    var inserted = new ExportDevice { Type = type, Name = name };
    DataModelExtensions.InsertDevice(inserted, obj.Id, args[0]);
    SqlExtensions.ExecuteNonQuery("update dat_device set online=1 where id_device=@id", new SimpleParameter("@id", inserted.Id));
    await inserted.RollbackAsync();
    return inserted;
}

// A batch over two CDM devices whose setups stand here in memory: a snapshot of their cable
// settings, then the cables changed, then the snapshot's cable lengths and Ku imported back.
byte[] Cdm(float ku, ushort length)
{
    var setup = new byte[Marshal.SizeOf<CdmSetup>()].Deserialize<CdmSetup>();
    for (int i = 0; i < CdmSetup.CHANNELS; i++)
        setup.PDSetupInfo.ChannelSetup[i].CableParameters = new JalvaRel.Data.CDMv2.stCableParameters { Ku = ku, CableLength = (ushort)(length + i) };
    return setup.Serialize();
}
var cdms = new[] { await Insert("CDM-6/15/30/45", "CDM 1"), await Insert("CDM-6/15/30/45", "CDM 2") };
var setups = cdms.ToDictionary(d => d, d => Cdm(1.5f, 120));
using (var batch = new BatchOperationManager(d => setups[d], (d, data) => setups[d] = data, null) { ProgressCallback = p => Console.WriteLine($"  progress {p:P0}") })
{
    var snapshot = Path.Combine(Path.GetTempPath(), "cdm-snapshot.xml");
    await batch.SaveToFile(cdms, snapshot);
    foreach (var d in cdms)
        setups[d] = Cdm(9f, 900);
    var errors = await batch.Operation(snapshot, cdms, new CDMCableSettingsImporter());
    foreach (var d in cdms)
    {
        var cable = setups[d].Deserialize<CdmSetup>().PDSetupInfo.ChannelSetup[1].CableParameters;
        Console.WriteLine($"{d.Name}: channel 2 cable {cable.CableLength} m, Ku {cable.Ku}; {errors.Count} errors");
    }
}

// Two GIS-DM devices with a stored setup each: the first is the fibre-optic master. Its setup
// is copied to the second (the setup dialog is the stand-in library's), which keeps its identity.
async Task<ExportDevice> Gis(ushort id, byte master, float sensitivity)
{
    var setup = new byte[Marshal.SizeOf<TdmSetup>()].Deserialize<TdmSetup>();
    setup.SetupInfo.DeviceID = id;
    setup.SetupInfo.ClientServer[0] = master;
    setup.PDSetupInfo.ChannelInfo[0].ChannelSensitivity = sensitivity;
    var gis = await Insert("GIS-DM", "GIS-DM " + id);
    SqlExtensions.ExecuteNonQuery("insert into dat_signals (id_device, type, savetime, value, archived) values (@id, 65536, @time, @value, 0)",
        new SimpleParameter("@id", gis.Id), new SimpleParameter("@time", DateTime.Now.AddSeconds(-1)), new SimpleParameter("@value", setup.Serialize()));
    return gis;
}
var master = await Gis(21, 1, 2.5f);
var slave = await Gis(22, 0, 1f);
foreach (var gis in new[] { master, slave })
    Console.WriteLine($"{gis.Name}: fibre optic {ConfigParserManager.Current.Get(gis).FiberOpticMode}");
var objects = InvaObject.BuildObjectTree();
await DataUtility.GetDeviceOrWait(objects, slave.UniqueDeviceNumber, 10000);
var sync = new MultipleDeviceSetupWindowViewModel(master, objects, null);
Console.WriteLine($"Sync {master.Name} to {string.Join(", ", sync.Devices.Select(d => d.Title))}: {await sync.LoadConfig()}");
var synced = (await sync.Plugin.GetConfig(slave)).Deserialize<TdmSetup>();
Console.WriteLine($"{slave.Name} now: device id {synced.SetupInfo.DeviceID}, fibre optic {ConfigParserManager.Current.Get(slave).FiberOpticMode}, channel 1 sensitivity {synced.PDSetupInfo.ChannelInfo[0].ChannelSensitivity}");
return 0;

/// <summary>
/// A console has no UI thread: the library's actions run where they are raised.
/// </summary>
class InlineDispatcher : ILocalDispatcher
{
    public void InvokeInMainThread(Action action) => action();
}
