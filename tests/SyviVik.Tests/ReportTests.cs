/*
 * Covers the hub's keystore, settings files, factory database report and document exports. Each
 * test uses a hub from the device fixture, with the factory API fixture answering at
 * ApiManager.Current.Address. Downloaded gives a hub whose settings and slaves came from the
 * device. Helper reaches MainWindow's private keystore methods by reflection, and Choose drives
 * the managed file dialog the window opens for the settings export and import. The exports receive
 * a callback that returns a path in a temporary folder instead of asking the user.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Dialogs.Internal;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FirmwareTools.Core;
using JalvaRel.Management;
using netExtensionLib.Xml;
using SyviVik.DataModel;
using SyviVik.ViewModels;
using SyviVik.Views;
using Xunit;

namespace SyviVik.Tests
{
    /// <summary>
    /// Keystore, factory database report and exports of a hub, on both stand-ins.
    /// </summary>
    [Collection("FactoryApi")]
    public class ReportTests : IClassFixture<DeviceFixture>
    {
        private readonly DeviceFixture _device;
        private readonly FactoryApiFixture _api;

        public ReportTests(DeviceFixture device, FactoryApiFixture api)
        {
            _device = device;
            _api = api;
            // ApiManager.Current is shared, so each test here talks to this fixture's address.
            ApiManager.Current.Address = api.Address;
        }

        private async Task<HostDevice> Downloaded()
        {
            var hub = _device.TcpDevice();
            await new MainWindowViewModel(e => Task.CompletedTask).Download(hub);
            return hub;
        }

        /// <summary>
        /// Looks up the private instance overload taking (string, string, HostDevice) and passes
        /// password, path and hub; the method's Task&lt;bool&gt; comes back unawaited.
        /// </summary>
        private static Task<bool> Helper(MainWindow window, string name, string password, string path, HostDevice hub) =>
            (Task<bool>)typeof(MainWindow).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(string), typeof(string), typeof(HostDevice) })
                .Invoke(window, new object[] { password, path, hub });

        /// <summary>
        /// Chooses a file in the file dialog the window opened.
        /// </summary>
        private static async Task Choose(Window owner, string folder, string name)
        {
            // The dialog is recognised by its content's DataContext being Avalonia's
            // ManagedFileChooserViewModel.
            ManagedFileChooserViewModel Dialog() => owner.OwnedWindows.Select(w => (w.Content as Avalonia.Controls.Control)?.DataContext).OfType<ManagedFileChooserViewModel>().FirstOrDefault();
            await MainWindowTests.Until(() => Dialog() != null);
            var dialog = Dialog();
            dialog.Navigate(folder, name);
            dialog.FileName = name;
            // Ok only confirms the choice; the file is written afterwards, which is why callers
            // poll for it.
            dialog.Ok();
        }

        [AvaloniaFact]
        public async Task Settings_ExportedAndImported_GiveTheOldValuesToUpload_AForeignFileRefused()
        {
            var hub = await Downloaded();
            var window = new MainWindow();
            window.Show();
            var folder = Directory.CreateTempSubdirectory("settings").FullName;
            window.ExportSettings(new MenuItem { Tag = hub }, null);
            await Choose(window, folder, "hub.druds");
            await MainWindowTests.Until(() => File.Exists(Path.Combine(folder, "hub.druds")));

            // Bs is changed and the change flag reset so that the import's effect can be seen.
            hub.CurrentSettings.UpdateDouble(HostDevice.COMMON, "Bs", 4);
            hub.HasSettingsChanges = false;
            window.ImportSettings(new MenuItem { Tag = hub }, null);
            await Choose(window, folder, "hub.druds");
            await MainWindowTests.Until(() => hub.HasSettingsChanges);
            // Import restores Bs from the file and marks the hub changed, leaving no channels in
            // OriginalSettings.
            Assert.Equal(1, hub.CurrentSettings.GetDouble(HostDevice.COMMON, "Bs"));
            Assert.Empty(hub.OriginalSettings.Channels);

            File.WriteAllText(Path.Combine(folder, "bad.druds"), "not a settings file");
            var settings = hub.CurrentSettings;
            window.ImportSettings(new MenuItem { Tag = hub }, null);
            await Choose(window, folder, "bad.druds");
            await MainWindowTests.Until(() => window.OwnedWindows.Any(w => w.GetType().Name == "CustomMessageBoxWindow"));
            Assert.Contains(window.OwnedWindows, w => w.GetType().Name == "CustomMessageBoxWindow");
            // A file that does not parse brings up the message box and leaves the CurrentSettings
            // object in place.
            Assert.Same(settings, hub.CurrentSettings);
        }

        [AvaloniaFact]
        public async Task Keystore_ExportedAndImported_OwnKeyFirst_TypeDefaultSecond_WrongPasswordSaid()
        {
            var hub = await Downloaded();
            var window = new MainWindow();
            var file = Path.Combine(Directory.CreateTempSubdirectory("keys").FullName, "hub.drksi");
            // ThrowsAsync checks the exact type, so an empty password must fail with a plain
            // Exception.
            await Assert.ThrowsAsync<Exception>(() => Helper(window, "ExportKeystore", "", file, hub));
            Assert.True(await Helper(window, "ExportKeystore", "secret", file, hub));

            var keys = hub.Slaves.Select(s => s.AesKey).ToList();
            // The keys are overwritten so that the import's effect shows, and slave 2's address is
            // changed so the file's entry for it no longer matches.
            hub.Slaves[0].AesKey = new byte[16];
            hub.Slaves[1].AesKey = new byte[16];
            hub.Slaves[1].Address = new JalvaRel.Wdm.DataModel.SlaveDeviceAddress(new byte[] { 9, 9, 9, 9 });
            var exception = await Assert.ThrowsAsync<Exception>(() => Helper(window, "ImportKeystore", "wrong", file, hub));
            Assert.Equal("Wrong password", exception.Message);
            await Assert.ThrowsAsync<FileNotFoundException>(() => Helper(window, "ImportKeystore", "secret", file + ".missing", hub));
            Assert.True(await Helper(window, "ImportKeystore", "secret", file, hub));
            Assert.Equal(keys[0], hub.Slaves[0].AesKey);
            // Slave 2 has no key of its own in the file any more and there is no default key for
            // its type, so it keeps the one it has.
            Assert.Equal(new byte[16], hub.Slaves[1].AesKey);

            var withDefault = FirmwareTools.Classes.DeviceEncryptionInfo.FromFile(file, "secret");
            // A type default for WS-H is added to the decrypted keystore and saved again under the
            // same password; slave 2 picks it up on the next import.
            withDefault.Devices.Add(new FirmwareTools.Classes.DeciceTypeInfo { DeviceType = "WS-H", Key = Enumerable.Repeat((byte)7, 16).ToArray() });
            withDefault.SaveFile(file, "secret");
            Assert.True(await Helper(window, "ImportKeystore", "secret", file, hub));
            Assert.Equal(Enumerable.Repeat((byte)7, 16), hub.Slaves[1].AesKey);
        }

        [AvaloniaFact]
        public async Task FactoryReport_SendsVersionAndMacs_AllOrTheFilteredTypes()
        {
            var hub = await Downloaded();
            ApiManager.Current.CurrentUser = "tester";
            var model = new MainWindowViewModel(e => Task.CompletedTask);
            // Only a slave whose type is in the list gets its MAC sent: serial 2 has one and
            // serial 1 stays null. The hub itself, serial 1003, gets its version, MAC and the
            // current user.
            await model.UpdateFactoryDB(hub, new System.Collections.Generic.List<string> { "WS-H" });
            var devices = _api.Server.Load().Devices;
            Assert.Equal(("1.3.0", 0x00A1B200u, "tester"), (devices.Single(d => d.Serial == 1003).Version, devices.Single(d => d.Serial == 1003).Mac.Value, devices.Single(d => d.Serial == 1003).User));
            Assert.Equal(0x00A1B202u, devices.Single(d => d.Serial == 2).Mac);
            Assert.Null(devices.Single(d => d.Serial == 1).Mac);

            // The type filter from the settings covers serial 1 too, so the second report fills in
            // its MAC.
            await model.UpdateFactoryDB(hub, Settings.Manager.Default.DlmTypeFilter);
            Assert.Equal(0x00A1B201u, _api.Server.Load().Devices.Single(d => d.Serial == 1).Mac);
        }

        [AvaloniaFact]
        public async Task StartCheck_SetsTheUserAndTheServiceState()
        {
            Settings.Manager.Default.DlmUser = "assembler";
            // Reset first so the loop can see the flag turn true; constructing MainWindow, without
            // showing it, is enough to set it and take the user from DlmUser.
            HostDevice.GlobalApiAvailable = false;
            new MainWindow();
            for (int i = 0; i < 100 && !HostDevice.GlobalApiAvailable; i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(50);
            }
            Assert.True(HostDevice.GlobalApiAvailable);
            Assert.Equal("assembler", ApiManager.Current.CurrentUser);
        }

        [Fact]
        public async Task RegisterMap_HoldsTheHubAndSlaveTables_AndInvaTemplateReadsBack()
        {
            var folder = Directory.CreateTempSubdirectory("exports").FullName;
            var hub = _device.TcpDevice();
            var model = new MainWindowViewModel(e => Task.CompletedTask);
            // The callback places each file in the temp folder under the name it is given and
            // ignores the extension argument. The .docx is then found as the folder's only one.
            await model.ExportRegisterMap(hub, (name, ext) => Task.FromResult(Path.Combine(folder, name)));
            using (var document = WordprocessingDocument.Open(Directory.GetFiles(folder, "*.docx").Single(), false))
            {
                var body = document.MainDocumentPart.Document.Body;
                Assert.StartsWith("Register map Test hub", body.Elements<Paragraph>().First().InnerText);
                var tables = body.Elements<Table>().ToList();
                // Three tables: the first starts with the column headings and register 1, Status,
                // and the second's first data row is register 10001.
                Assert.Equal(3, tables.Count);
                Assert.Equal(new[] { "Register address", "Name", "Scale A", "Scale B", "Modbus type", "Modbus function", "Units" },
                    tables[0].Elements<TableRow>().First().Elements<TableCell>().Select(c => c.InnerText));
                Assert.Equal(new[] { "1", "Status" }, tables[0].Elements<TableRow>().ElementAt(1).Elements<TableCell>().Take(2).Select(c => c.InnerText));
                Assert.Equal("10001", tables[1].Elements<TableRow>().ElementAt(1).Elements<TableCell>().First().InnerText);
            }

            await model.ExportInvaTemplate(hub, (name, ext) => Task.FromResult(Path.Combine(folder, name)));
            // The template is read back as an ExportDevice through FileDeserializeAs.
            var template = Directory.GetFiles(folder, "*.set").Single().FileDeserializeAs<ExportDevice>();
            Assert.Equal(("MODBUS DEVICE", "Test hub", 1), (template.Type, template.Name, template.ModbusAddress));
            Assert.Equal(new[] { "Sensors", "Data" }, template.Children.Select(g => g.Name));
            Assert.Equal(new uint[] { 1, 2, 3, 5 }, template.Children[1].Children.Select(r => r.Address));
            var sensor = template.Children[0].Subgroups[0];
            Assert.Equal("10004;1;==", sensor.Settings.Single(s => s.Key == "GROUP_ACTIVITY").Value);
            Assert.Equal(new[] { "INT16", "UINT16", "INT16", "UINT16" }, sensor.Children.Select(r => r.DataType));
        }
    }
}
