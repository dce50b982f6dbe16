/*
 * Drives the main window, ConnectionWindow and ConsoleWindow through their event handlers against
 * the device fixture's hub. Each handler gets a Button or MenuItem whose Tag carries the hub or
 * slave it acts on. Each test starts from a restarted fixture and an empty saved device list, and
 * registers its hubs through Open. It then checks the hub, the fixture's recorded writes or the
 * saved settings file, with Until letting dispatcher jobs and background work finish first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using JalvaRel.Wdm.DataModel;
using MonitorServer;
using SyviVik.DataModel;
using SyviVik.Views;
using Xunit;

namespace SyviVik.Tests
{
    /// <summary>
    /// The main window's jobs through its handlers, as its XAML wires them, on the hub stand-in.
    /// </summary>
    [Collection("Device")]
    public class MainWindowTests
    {
        private readonly DeviceFixture _device;

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a restarted fixture and no hubs
        /// left in the shared settings by an earlier one.
        /// </summary>
        public MainWindowTests(DeviceFixture device)
        {
            _device = device;
            _device.Restart();
            Settings.Manager.Default.Devices.Devices.Clear();
        }

        /// <summary>
        /// Polls at most 100 times, 50 ms apart, running dispatcher jobs each turn. It returns once
        /// done holds, and otherwise gives up after about five seconds without throwing, leaving
        /// the following asserts to fail. ReportTests uses it too.
        /// </summary>
        internal static async Task Until(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(50);
            }
        }

        private MainWindow Open(params HostDevice[] hubs)
        {
            foreach (var hub in hubs)
                Settings.Manager.Default.Devices.Devices.Add(hub);
            var window = new MainWindow();
            window.Show();
            Dispatcher.UIThread.RunJobs();
            return window;
        }

        [AvaloniaFact]
        public async Task ConnectionEdit_IsKeptOnTheHub_AndInTheSettings()
        {
            var hub = _device.TcpDevice();
            var window = Open(hub);
            var edit = new ConnectionWindow(hub, false);
            edit.ViewModel.SelectedDevice.Name = "Renamed";
            edit.ViewModel.SelectedDevice.Connection.Port = 1234;
            // Editing the dialog's SelectedDevice leaves the hub untouched until OK, so the port
            // is still the fixture's here.
            Assert.Equal(_device.Tcp.Port, hub.Connection.Port);
            edit.Show(window);
            edit.OnOk(null, null);
            Assert.True(edit.ViewModel.Success);
            Assert.Equal(("Renamed", 1234), (hub.Name, hub.Connection.Port));

            await window.ViewModel.SaveAsync();
            // A fresh manager reads the file back from disk; Single holds because the constructor
            // cleared the list and only this hub was added.
            var saved = AppSettingsManager<Settings.AppSettings>.Create("SyviVik", "Settings", "settings.xml").Default.Devices.Devices.Single();
            Assert.Equal(("Renamed", 1234), (saved.Name, saved.Connection.Port));
        }

        [AvaloniaFact]
        public async Task Slaves_AddedAcceptedAndRemoved_ReachTheHubOnUpload()
        {
            var hub = _device.TcpDevice();
            var window = Open(hub);
            window.ViewModel.SelectedDevice = hub;
            await window.ViewModel.Download();

            window.AddSlaveDevice(new Button { Tag = hub }, null);
            var added = hub.Slaves.Last();
            // Expected name, channel, Modbus start address and IsNew flag of the new slave; its
            // channel 3 is where its type shows up after the upload.
            Assert.Equal(("#4", (ushort)3, (ushort)10300, true), (added.Name, added.Channel, added.StartAddressModbus, added.IsNew));
            added.Type = "WS-T";
            added.Address = new SlaveDeviceAddress(new byte[] { 4, 0xB2, 0xA1, 0 });
            window.AddPendingDevice(new MenuItem { Tag = hub.Slaves.Single(s => s.IsPending) }, null);
            // The slave leaves its own hub's settings, whichever hub is selected.
            window.ViewModel.SelectedDevice = null;
            window.RemoveSlaveDevice(new MenuItem { Tag = hub.Slaves[1] }, null);
            Assert.True(hub.HasSettingsChanges);

            await SyviVik.ViewModels.MainWindowViewModel.Upload(hub);
            Assert.Equal(new ushort[] { 0, 2, 3, HostDevice.COMMON }, _device.Hub.Settings.Channels.Keys);
            Assert.Contains("2/P=1", _device.Hub.Writes);
            // The added slave's type travels as ASCII bytes in parameter T of its channel, 3.
            Assert.Equal("WS-T", System.Text.Encoding.ASCII.GetString(_device.Hub.Settings.Channels[3].Parameters["T"].Data));
        }

        [AvaloniaFact]
        public async Task ExportSettings_DownloadsTheHubItsMenuBelongsTo()
        {
            var selected = _device.TcpDevice();
            var other = _device.TcpDevice();
            other.Name = "Other";
            var window = Open(selected, other);
            window.ViewModel.SelectedDevice = selected;
            // The handler takes the hub from the MenuItem's Tag, so the other hub is downloaded
            // while the selected one keeps no settings.
            window.ExportSettings(new MenuItem { Tag = other }, null);
            await Until(() => other.CurrentSettings != null);
            Assert.Equal(1003u, other.Serial);
            Assert.Null(selected.CurrentSettings);
            // The file dialog opens next, with no error box.
            await Until(() => window.OwnedWindows.Count > 0);
            Assert.DoesNotContain(window.OwnedWindows, w => w.GetType().Name == "CustomMessageBoxWindow");
        }

        [AvaloniaFact]
        public async Task Console_ShowsTheHubsAnswer_AndSendsNoEmptyLine()
        {
            var console = new ConsoleWindow(_device.TcpDevice());
            console.Show();
            var command = console.FindControl<TextBox>("command");
            var output = console.FindControl<TextBox>("output");
            command.Text = "VER ?;";
            // Send echoes the command after "> ", appends the hub's answer and clears the box once
            // the command is sent.
            console.Send(null, null);
            await Until(() => !string.IsNullOrEmpty(output.Text));
            Assert.Equal($"> VER ?;{Environment.NewLine}VER 1.3.0;{Environment.NewLine}", output.Text);
            Assert.Equal(string.Empty, command.Text);

            command.Text = "  ";
            // A whitespace-only command is not sent: the box keeps its text and the output does
            // not grow.
            console.Send(null, null);
            Assert.Equal("  ", command.Text);
            Assert.Equal($"> VER ?;{Environment.NewLine}VER 1.3.0;{Environment.NewLine}", output.Text);
        }
    }
}
