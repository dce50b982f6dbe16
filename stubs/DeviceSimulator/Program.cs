// The hub stand-in from the command line:
//   dotnet run --project stubs/DeviceSimulator -- [--tcp <port>] [--serial <path>] [--type WDM|WDM-L] [--address <n>]
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DeviceSimulator;

var options = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2)
    options[args[i]] = args[i + 1];
if (!options.ContainsKey("--tcp") && !options.ContainsKey("--serial"))
{
    Console.Error.WriteLine("usage: [--tcp <port>] [--serial <path>] [--type WDM|WDM-L] [--address <n>]");
    return 2;
}
var hub = new Hub(options.GetValueOrDefault("--type", "WDM"), byte.Parse(options.GetValueOrDefault("--address", "1")));
if (options.TryGetValue("--tcp", out var port))
    Console.WriteLine($"{hub.Type} hub, Modbus TCP on 127.0.0.1:{new ModbusTcpServer(hub, int.Parse(port)).Port}, address {hub.Address}");
if (options.TryGetValue("--serial", out var path))
{
    new ModbusRtuServer(hub, path);
    Console.WriteLine($"{hub.Type} hub, Modbus RTU on {path}, address {hub.Address}");
}
await Task.Delay(-1);
return 0;
