using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using JalvaRel.Wdm.DataModel;
using JalvaRel.Wdm.Plugins;

namespace SyviVik.DataModel
{
    /// <summary>
    /// Looks for hubs on the RS-485 ports: every baud rate and Modbus address is asked for its
    /// device type. Once hubs answer at a baud rate, the other rates of that port are skipped.
    /// </summary>
    public class Search485 : INotifyPropertyChanged
    {
        private bool _isSearching;

        /// <summary>
        /// The ports to search; when null, the machine's serial ports and those of the settings.
        /// </summary>
        public List<string> Ports { get; set; }

        public List<int> Baudrates { get; set; } = new List<int> { 9600, 19200, 38400, 57600, 115200 };

        public List<byte> Addresses { get; set; } = Enumerable.Range(1, 247).Select(a => (byte)a).ToList();

        public bool IsAborted { get; set; }

        public bool IsSearching
        {
            get => _isSearching;
            private set
            {
                _isSearching = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSearching)));
            }
        }

        /// <summary>
        /// Hands each hub found to onDeviceAdded and reports progress from 0 to 1, then NaN.
        /// </summary>
        public async Task Search(Func<HostDevice, bool> onDeviceAdded, Action<double> progress)
        {
            try
            {
                IsSearching = true;
                IsAborted = false;
                var ports = Ports ?? SerialPort.GetPortNames().Concat(Settings.Manager.Default.SerialPorts ?? new List<string>()).Distinct().ToList();
                double total = ports.Count * Baudrates.Count * Addresses.Count, done = 0;
                foreach (var port in ports)
                {
                    foreach (var baudrate in Baudrates)
                    {
                        var found = false;
                        foreach (var address in Addresses)
                        {
                            if (IsAborted)
                                return;
                            progress(done++ / total);
                            var device = new HostDevice
                            {
                                Connection = new HostConnection { Type = HostConnectionType.RTUM, Serial = port, Baudrate = baudrate, ModbusAddress = address, Timeout = 200 }
                            };
                            try
                            {
                                var type = await device.Connection.ConsoleAsync("DEVICETYPE ?;");
                                if (!HostDevicePluginManager.Get(type.Replace("DEVICETYPE", string.Empty).Trim().Trim(';'), out var info))
                                    continue;
                                device.Type = info.Type;
                                device.Connection.Timeout = 2000;
                                found = true;
                                onDeviceAdded(device);
                            }
                            catch
                            {
                                // No hub at this address and baud rate.
                            }
                        }
                        if (found)
                        {
                            done += (Baudrates.Count - Baudrates.IndexOf(baudrate) - 1) * Addresses.Count;
                            break;
                        }
                    }
                }
            }
            finally
            {
                progress(double.NaN);
                IsSearching = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
