/*
 * Drives the main, connection and Modbus window view models against the hub that DeviceFixture
 * provides over TCP and a serial link. It checks search, identification, download, polling,
 * upload, cleanup, saving of the hub list and timeouts. The constructor restarts the fixture and
 * empties the saved device list before each test, so no test sees another's state. Errors the main
 * view model reports go into _errors through the callback in Model() instead of being thrown.
 * CountWhilePollToggled is used by both the hub and the Modbus window polling checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JalvaRel.Wdm.DataModel;
using JalvaRel.Wdm.Plugins;
using MonitorServer;
using SyviVik.DataModel;
using SyviVik.ViewModels;
using Xunit;

namespace SyviVik.Tests
{
    /// <summary>
    /// The "Device" collection runs these tests one after another rather than in parallel, since
    /// they all talk to one hub.
    /// </summary>
    [Collection("Device")]
    public class SyviVikDeviceTests
    {
        private readonly DeviceFixture _device;
        /// <summary>
        /// Filled by the error callback of each view model built through Model(). xUnit creates a
        /// new class instance per test, so the list starts empty every time.
        /// </summary>
        private readonly List<Exception> _errors = new List<Exception>();

        public SyviVikDeviceTests(DeviceFixture device)
        {
            _device = device;
            // The device list is cleared as well, because Settings.Manager.Default is reached
            // statically and the persistence test adds a hub to it.
            _device.Restart();
            Settings.Manager.Default.Devices.Devices.Clear();
        }

        /// <summary>
        /// Each call builds a new main view model whose error handler records the exception and
        /// completes at once, so a reported error never stops the test.
        /// </summary>
        private MainWindowViewModel Model() => new MainWindowViewModel(e =>
        {
            _errors.Add(e);
            return Task.CompletedTask;
        });

        [Fact]
        public async Task Search_FindsTheHubOnTheSerialLink_Once()
        {
            using var rtu = _device.Serial();
            await new HostConnection { Type = HostConnectionType.Serial, Serial = _device.ProgramPort }.ConsoleAsync("VER ?;");
            var model = Model();
            // One port, two baud rates and two addresses give four combinations to try. The
            // assertions below expect the hub to turn up only at 9600 and address 1.
            model.Searcher.Ports = new List<string> { _device.ProgramPort };
            model.Searcher.Baudrates = new List<int> { 9600, 19200 };
            model.Searcher.Addresses = new List<byte> { 1, 2 };
            var progress = new List<double>();
            // Every Progress change is recorded so that the test can check the last value is NaN
            // and ProgressVisible is false once searching ends.
            model.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(model.Progress)) progress.Add(model.Progress); };
            await model.Search();
            // A second search must not add the hub again; Assert.Single below requires the list to
            // still hold one device.
            await model.Search();

            var hub = Assert.Single(model.Devices.Devices);
            // The search reports the hub as an RTUM connection on the program port, although the
            // console query above used a Serial connection.
            Assert.Equal(("WDM", HostConnectionType.RTUM, _device.ProgramPort, 9600, (byte)1), (hub.Type, hub.Connection.Type, hub.Connection.Serial, hub.Connection.Baudrate, hub.Connection.ModbusAddress));
            Assert.Equal("Baudrate: 9600", hub.Name);
            Assert.True(double.IsNaN(progress.Last()));
            Assert.False(model.ProgressVisible);

            // Downloading over the found connection must read serial 1003 from the hub.
            await model.Download(hub);
            Assert.Equal(1003u, hub.Serial);
        }

        [Fact]
        public async Task Connection_IdentifiesTheHubAndTestsTheLink_OverTcp()
        {
            var original = _device.TcpDevice();
            // With Type cleared first, the test can show that GetDeviceInfo fills the type only on
            // the window's copy and not on the device passed in.
            original.Type = null;
            var model = new ConnectionWindowViewModel(original, false);
            Assert.NotSame(original.Connection, model.SelectedDevice.Connection);
            Assert.Equal(_device.Tcp.Port, model.SelectedDevice.Connection.Port);
            await model.GetDeviceInfo();
            Assert.Equal(("WDM", "1.3.0"), (model.SelectedDevice.Type, model.SelectedDevice.Version));
            Assert.Null(original.Type);
            Assert.True(await model.TestConnection());

            // After the hub's version is changed, a window opened with true, Modbus address 7 and
            // Timeout 300 must fail TestConnection with an IOException rather than return false.
            _device.Hub.Version = "0.9";
            var unknown = new ConnectionWindowViewModel(_device.TcpDevice(), true);
            unknown.SelectedDevice.Connection.ModbusAddress = 7;
            unknown.SelectedDevice.Connection.Timeout = 300;
            await Assert.ThrowsAsync<IOException>(() => unknown.TestConnection());
        }

        [Fact]
        public async Task Download_FillsSettingsRegistersSlavesAndVersion_AndPollKeepsItFresh()
        {
            var model = Model();
            var hub = _device.TcpDevice();
            model.SelectedDevice = hub;
            Assert.Equal(new[] { "Status", "Temperature", "Supply voltage", "Slaves online" }, hub.Registers.Select(r => r.Name));

            // After Download, IsBusy must be false again, the registers must be read, and three
            // slaves must be listed, the third still pending as Discovered.
            await model.Download(hub);
            Assert.Equal((1003u, "1.3.0", false), (hub.Serial, hub.Version, hub.IsBusy));
            Assert.Equal(2, hub.Registers.Single(r => r.Name == "Slaves online").Value);
            // Temperature and supply voltage are checked against ranges, not exact values.
            Assert.InRange(hub.Registers.Single(r => r.Name == "Temperature").Value, 25, 35);
            Assert.InRange(hub.Registers.Single(r => r.Name == "Supply voltage").Value, 23, 25);
            Assert.Equal(new uint[] { 1, 2, 3 }, hub.Slaves.Select(s => s.Serial));
            Assert.Equal(new[] { SlaveDeviceStatus.Active, SlaveDeviceStatus.Active, SlaveDeviceStatus.Discovered }, hub.Slaves.Select(s => s.Status));
            Assert.Equal(new[] { false, false, true }, hub.Slaves.Select(s => s.IsPending));
            Assert.Equal(("WS-H", (ushort)10100, 0x00A1B202u), (hub.Slaves[1].Type, hub.Slaves[1].StartAddressModbus, hub.Slaves[1].Address.Address));
            // The last argument is the number of decimal places compared: 3 for Battery, 2 for
            // Pressure.
            Assert.Equal(3.0, hub.Slaves[0].Registers.Single(r => r.Name == "Battery").Value, 3);
            Assert.Equal(1013.25, hub.Slaves[1].Registers.Single(r => r.Name == "Pressure").Value, 2);
            // A fresh download must leave no unsaved setting changes.
            Assert.False(hub.HasSettingsChanges);

            var polled = _device.TcpDevice();
            model.SelectedDevice = polled;
            polled.Poll = true;
            // Polling fills Version in the background. The loop waits at most 50 steps of 100 ms,
            // five seconds, before the assertion.
            for (int i = 0; i < 50 && polled.Version == null; i++)
                await Task.Delay(100);
            polled.Poll = false;
            Assert.Equal("1.3.0", polled.Version);
            Assert.Empty(_errors);

            // Poll turned off and on while the loop waits out its second: that loop goes on, alone.
            Assert.Equal(1, await CountWhilePollToggled(polled, () => polled.IsBusy, v => polled.Poll = v));
        }

        /// <summary>
        /// Polls until a cycle's read has ended, turns Poll off and on again in the loop's delay, and
        /// counts the cycles that begin (busy set) within the next 1.5 s: one loop gives one.
        /// </summary>
        internal static async Task<int> CountWhilePollToggled(System.ComponentModel.INotifyPropertyChanged source, Func<bool> busy, Action<bool> poll)
        {
            int cycles = 0;
            // A cycle counts only when IsBusy changes and busy() reads true at that moment, so a
            // read's start is counted and its end is not.
            source.PropertyChanged += (s, e) => { if (e.PropertyName == "IsBusy" && busy()) cycles++; };
            poll(true);
            // Waits at most 100 × 20 ms, two seconds, until one cycle has started and busy() is
            // false again. The toggle below then falls in the loop's pause rather than during a
            // read.
            for (int i = 0; i < 100 && (cycles == 0 || busy()); i++)
                await Task.Delay(20);
            // Reset so that only cycles after the toggle are counted.
            cycles = 0;
            poll(false);
            poll(true);
            // In 1.5 s a single loop that pauses a second between reads starts one cycle; two
            // loops would give at least two.
            await Task.Delay(1500);
            poll(false);
            return cycles;
        }

        [Fact]
        public async Task Upload_WritesOnlyChangedParameters_AndDefaultsRestore()
        {
            var model = Model();
            var hub = _device.TcpDevice();
            model.SelectedDevice = hub;
            await model.Download();
            // Three changes are made: Mm on the common channel, the pending slave made permanent,
            // and the second slave removed.
            hub.CurrentSettings.UpdateDouble(HostDevice.COMMON, "Mm", 1);
            var pending = hub.Slaves.Single(s => s.IsPending);
            pending.IsPending = false;
            hub.CurrentSettings.Channels[pending.Channel].IsPermanent = true;
            // The WDM plugin info removes the slave from the settings; the model's slave list is
            // updated separately on the next line.
            HostDevicePluginManager.Get("WDM", out var info);
            info.RemoveSlave(hub.Slaves[1], hub.CurrentSettings);
            hub.Slaves.RemoveAt(1);
            await model.Upload();

            // The write log is sorted before comparing, so the order in which Upload sends the
            // writes does not matter.
            Assert.Equal(new[] { "1/P=0", "2/P=1", "65535/Mm=1" }, _device.Hub.Writes.OrderBy(w => w));
            Assert.Equal(1, _device.Hub.Settings.GetLong(HostDevice.COMMON, "Mm"));
            // Only the channels of the remaining slaves and the common one are left on the hub.
            Assert.Equal(new ushort[] { 0, 2, HostDevice.COMMON }, _device.Hub.Settings.Channels.Keys);
            Assert.Equal(new[] { false, true, false }, hub.Slaves.Select(s => s.IsPending));
            _device.Hub.Writes.Clear();
            // A second Upload with nothing changed must send no writes at all.
            await model.Upload();
            Assert.Empty(_device.Hub.Writes);

            // Defaults put Mm back to 0 and leave three slaves in the list.
            await model.DefaultSettings();
            Assert.Equal(0, hub.CurrentSettings.GetLong(HostDevice.COMMON, "Mm"));
            Assert.Equal(3, hub.Slaves.Count);
        }

        [Fact]
        public async Task Upload_RefusesSlavesSharingAnAddress_AndCleanupTogglesBs()
        {
            var model = Model();
            var hub = _device.TcpDevice();
            model.SelectedDevice = hub;
            await model.Download();
            // Start address 10002 falls inside the first slave's registers, 10001 to 10004, so
            // Upload must throw before writing anything.
            hub.Slaves[1].StartAddressModbus = 10002;
            await Assert.ThrowsAsync<Exception>(() => model.Upload());
            Assert.Empty(_device.Hub.Writes);

            // Cleanup must write Bs as 0 and then 1, in that order, and end with the model no
            // longer busy.
            await model.Cleanup();
            Assert.Equal(new[] { "65535/Bs=0", "65535/Bs=1" }, _device.Hub.Writes);
            Assert.Equal(1, _device.Hub.Settings.GetLong(HostDevice.COMMON, "Bs"));
            Assert.False(model.IsBusy);
        }

        [Fact]
        public async Task SlaveRegisters_AreReadThroughTheHubAndScaled()
        {
            var hub = _device.TcpDevice();
            await Model().Download(hub);
            // The window reads the first slave's registers through the hub; their display
            // addresses start at 10001.
            var model = new ModbusWindowViewModel(hub.Slaves[0]);
            Assert.Equal(new[] { 10001, 10002, 10003, 10004 }, model.Registers.Select(r => r.DisplayAddress));
            await model.Refresh();
            var values = model.Registers.ToDictionary(r => r.Name, r => r.Value);
            Assert.InRange(values["Temperature"], 18, 24);
            Assert.Equal((3.0, -60.0, 1.0), (values["Battery"], values["RSSI"], values[ModbusRegisterModel.TimeoutRegister]));
            Assert.Equal(1, await CountWhilePollToggled(model, () => model.IsBusy, v => model.Poll = v));

            // With an unrecognised slave type such as WS-X, the constructor throws.
            hub.Slaves[2].Type = "WS-X";
            Assert.Throws<Exception>(() => new ModbusWindowViewModel(hub.Slaves[2]));
        }

        [Fact]
        public async Task HubList_SurvivesSavingAndLoadingTheSettings()
        {
            var model = Model();
            model.Devices.Devices.Add(_device.TcpDevice());
            await model.SaveAsync();
            // The settings are read back through a newly created manager for the same file names.
            var loaded = AppSettingsManager<Settings.AppSettings>.Create("SyviVik", "Settings", "settings.xml").Default.Devices.Devices.Single();
            Assert.Equal(("Test hub", "WDM", HostConnectionType.Ip, _device.Tcp.Port), (loaded.Name, loaded.Type, loaded.Connection.Type, loaded.Connection.Port));
        }

        [Fact]
        public async Task DeadAddress_FailsWithAnError_NotAHang()
        {
            // Nothing answers at address 9, so Download must fail.
            var hub = _device.TcpDevice(9);
            hub.Connection.Timeout = 300;
            var started = DateTime.Now;
            await Assert.ThrowsAsync<IOException>(() => Model().Download(hub));
            // The failure must arrive within five seconds and clear IsBusy, so an unanswered
            // request cannot leave the model stuck.
            Assert.InRange((DateTime.Now - started).TotalSeconds, 0, 5);
            Assert.False(hub.IsBusy);

            using var rtu = _device.Serial();
            hub.Connection = new HostConnection { Type = HostConnectionType.Serial, Serial = _device.ProgramPort, ModbusAddress = 9, Timeout = 300 };
            // Over the serial link, the same unanswered address gives a TimeoutException instead
            // of an IOException.
            await Assert.ThrowsAsync<TimeoutException>(() => hub.Connection.ConsoleAsync("VER ?;"));
        }
    }
}
