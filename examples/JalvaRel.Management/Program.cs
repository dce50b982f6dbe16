// Example caller of JalvaRel.Management: imports a device template into a new object of the
// monitoring database and runs the library's jobs on it, printing the results.
//
//   dotnet run --project examples/JalvaRel.Management -- "<connection string>" <template.set>
using System;
using System.IO;
using System.Linq;
using System.Text;
using JalvaRel.Data;
using JalvaRel.Management;
using JalvaRel.Management.Standard;
using MySql.Data.MySqlClient;
using netExtensionLib.Xml;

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
var unique = Convert.ToUInt32(SqlExpensions.ExecuteScalar("select unique_number from dat_device where id_device=@id", new SimpleParameter("@id", imported.Id)));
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
var value = temperature.GetVelue();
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
return 0;

/// <summary>
/// A console has no UI thread: the library's actions run where they are raised.
/// </summary>
class InlineDispatcher : ILocalDispatcher
{
    public void InvokeInMainThread(Action action) => action();
}
