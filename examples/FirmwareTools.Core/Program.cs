// Example caller of FirmwareTools.Core: runs the library's jobs against a factory API (the
// stand-in in stubs/FactoryApi) and prints the results.
//
//   dotnet run --project examples/FirmwareTools.Core -- <api address> <device type> <serial> <keystore password>
using System;
using System.IO;
using System.Linq;
using FirmwareTools.Classes;
using FirmwareTools.Core;

// Exactly four arguments are needed; any other count prints the usage and exits with code 2, while
// a full run ends with 0.
if (args.Length != 4)
{
    Console.Error.WriteLine("usage: <api address> <device type> <serial> <keystore password>");
    return 2;
}

// args[0] serves twice: it is the process-wide API address, and the base that files/fwinfo.xml is
// resolved against for the package index.
ApiManager.Current.Address = args[0];

// 1. Firmware package tree, from the server and then from the cached index.
var packages = new RemotePackageViewModel { Address = new Uri(new Uri(args[0]), "files/fwinfo.xml").ToString() };
await packages.Reload(true);
foreach (var group in packages.Groups)
{
    // A group's log name is printed only when its LogVisible flag is set.
    Console.WriteLine($"{group.Name}{(group.LogVisible ? "  [log " + group.Log + "]" : "")}");
    foreach (var device in group.Items)
        Console.WriteLine($"  {device.Name}: {string.Join(", ", device.Items)}{(device.LogVisible ? "  [log " + device.Log + "]" : "")}");
}
await packages.Reload(false);
Console.WriteLine($"Local reload: {packages.Groups.Count} groups");
// First() throws when no device in any group has a package, so this step needs a non-empty tree.
var package = packages.Groups.SelectMany(g => g.Items).SelectMany(d => d.Items).First();
Console.WriteLine($"Package {package.Source.Device} {package} -> {await packages.Get(package)}");
// This throws when every group's Log is null.
var log = packages.Groups.Select(g => g.Log).First(l => l != null);
Console.WriteLine($"Release notes -> {await packages.Log(log)}");

// 2. Serial-number picker.
var serial = new SerialWindowViewModel(args[1]);
await serial.Load();
Console.WriteLine("Users: " + string.Join(", ", serial.Users.Select(u => u.name)));
// The cast prints the ApiDeviceStatus name, or the plain number for a value the enum does not
// define.
Console.WriteLine($"Devices of type {args[1]}: " + string.Join(", ", serial.Devices.Items.Select(d => $"{d.Serial} ({(ApiDeviceStatus)d.Status})")));
// First() throws when the user list is empty.
serial.SelectedUser = serial.Users.First();
serial.SerialNumber = args[2];
try
{
    // Any exception from Verify counts as a refusal: its message is printed and the run goes on.
    serial.Verify();
    Console.WriteLine($"S/N {args[2]} verified for {ApiManager.Current.CurrentUser}");
}
catch (Exception ex)
{
    Console.WriteLine($"S/N {args[2]} refused: {ex.Message}");
}

// 3. Keystore round trip.
var path = Path.Combine(Path.GetTempPath(), "example.drksi");
// Two entries of type WS-T: one with no DeviceId and key bytes 00 to 0F, and one for device 0x1234
// with a timestamp and sixteen 0xAB bytes.
var keystore = new DeviceEncryptionInfo { Title = "Keys-example" };
keystore.Devices.Add(new DeciceTypeInfo { DeviceType = "WS-T", Key = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray() });
keystore.Devices.Add(new DeciceTypeInfo { DeviceId = 0x1234, DeviceType = "WS-T", Timestamp = DateTime.Now.Ticks, Key = Enumerable.Repeat((byte)0xAB, 16).ToArray() });
keystore.SaveFile(path, args[3]);
var read = DeviceEncryptionInfo.FromFile(path, args[3]);
// Saved and read back with the same password, the keystore should keep its title and both entries.
Console.WriteLine($"Keystore {read.Title}: {read.Devices.Count} keys, key of 0x1234 = {Convert.ToHexString(read.GetKey(0x1234, "WS-T").Key)}");
try
{
    // A changed password is expected to fail. Only the exception's type name is printed, and
    // nothing is printed if the read succeeds.
    DeviceEncryptionInfo.FromFile(path, args[3] + "x");
}
catch (Exception ex)
{
    Console.WriteLine($"Wrong password refused: {ex.GetType().Name}");
}
return 0;
