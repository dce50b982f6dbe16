using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DeviceSimulator;
using JalvaRel.Wdm.DataModel;
using SyviVik.DataModel;

namespace SyviVik.Tests
{
    /// <summary>
    /// The hub stand-in in-process: Modbus TCP on a free loopback port, and Modbus RTU on one end
    /// of a socat pty pair whose other end the program opens.
    /// </summary>
    [Xunit.CollectionDefinition("Device")]
    public class DeviceCollection : Xunit.ICollectionFixture<DeviceFixture>
    {
    }

    public sealed class DeviceFixture : IDisposable
    {
        private readonly System.Collections.Generic.List<Process> _socat = new System.Collections.Generic.List<Process>();

        public Hub Hub { get; private set; }
        public ModbusTcpServer Tcp { get; private set; }
        public string ProgramPort { get; private set; }

        public DeviceFixture()
        {
            Restart();
        }

        /// <summary>
        /// A new hub in its default state.
        /// </summary>
        public void Restart()
        {
            Tcp?.Dispose();
            Hub = new Hub();
            Tcp = new ModbusTcpServer(Hub, 0);
        }

        public HostDevice TcpDevice(byte address = 1) => new HostDevice
        {
            Type = "WDM",
            Name = "Test hub",
            Connection = new HostConnection { Type = HostConnectionType.Ip, Ip = "127.0.0.1", Port = Tcp.Port, ModbusAddress = address }
        };

        /// <summary>
        /// Starts the serial link and the RTU side of the hub on it.
        /// </summary>
        public ModbusRtuServer Serial()
        {
            var folder = Directory.CreateTempSubdirectory("pty").FullName;
            ProgramPort = Path.Combine(folder, "program");
            var device = Path.Combine(folder, "device");
            _socat.Add(Process.Start("socat", $"pty,raw,echo=0,link={ProgramPort} pty,raw,echo=0,link={device}"));
            for (int i = 0; i < 50 && !(File.Exists(ProgramPort) && File.Exists(device)); i++)
                Thread.Sleep(100);
            return new ModbusRtuServer(Hub, device);
        }

        public void Dispose()
        {
            Tcp.Dispose();
            foreach (var socat in _socat)
            {
                if (!socat.HasExited)
                    socat.Kill();
            }
        }
    }
}
