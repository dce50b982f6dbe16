/*
 * Code-behind for the main window. It creates the view model, looks up named controls, and handles
 * the markup's events for devices, slaves, keystores, settings files and thresholds. Most handlers
 * follow the same pattern: cast the sender to a Button or MenuItem, take the HostDevice or
 * SlaveDevice from its Tag, do the work, and show any exception in an error message box so nothing
 * escapes the async void handler. Changes to the device list are stored through
 * ViewModel.SaveAsync, while app-wide options such as the keystore folder and threshold templates
 * are stored through Manager. Slave edits only set HasSettingsChanges on the host and are not
 * written here.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using SyviVik.DataModel;
using SyviVik.ViewModels;
using MonitorServer;
using System;
using System.Linq;
using System.Threading.Tasks;
using Settings;
using System.IO;
using System.Collections.Generic;
using Avalonia.Controls.Primitives;
using JalvaRel.Wdm.DataModel;
using JalvaRel.BLE;
using JalvaRel.Wdm.Plugins;
using MonitorServer.Styles.PropertyGrid;
using JalvaRel.Wdm;
using System.ComponentModel;
using netExtensionLib.Dataset;
using FirmwareTools.Classes;
using FirmwareTools.Core;

namespace SyviVik.Views
{
    /// <summary>
    /// Main window. Beyond the three properties set in the constructor it keeps no state; it
    /// reaches devices through ViewModel.
    /// </summary>
    public class MainWindow : WindowFix
    {
        public MainWindow()
        {
            // The markup must be loaded first, because the Find calls below look up controls by
            // name in the tree it builds.
            InitializeComponent();
            // The view model reports its errors through this callback, which shows them in a
            // message box owned by this window. The same instance serves as DataContext for
            // bindings and as ViewModel for the handlers.
            DataContext = ViewModel = new MainWindowViewModel(e => MessageBoxUtils.ShowError(this, e));

            ConnectionTab = this.Find<TabItem>("connectionTab");
            PropertyGrid = this.Find<PropertyGridBasic>("propertyGrid");

            // Init runs after PropertyGrid has been found, since it adds editors to it.
            Init();
            // CheckApi is async void and is not awaited, so the constructor returns before the
            // availability check finishes.
            CheckApi();
        }

        /// <summary>
        /// Sets the user on the shared API manager before asking whether the API is reachable. The
        /// answer goes into the static HostDevice.GlobalApiAvailable, so all HostDevice instances
        /// see the same flag.
        /// </summary>
        public async void CheckApi()
        {
            ApiManager.Current.CurrentUser = Manager.Default.DlmUser;
            HostDevice.GlobalApiAvailable = await ApiManager.Current.CheckAvailableAsync();
        }

        private void Init()
        {
            // Hands a localized resource string to a static member of ModbusRegisterModel, which
            // every register model shares.
            ModbusRegisterModel.TimeoutRegister = Resx.Resources.TimeoutRegister;

            // Registers the property grid's custom editors: baud rate, data bits, stop bits and
            // parity, plus the PEnum editor.
            PropertyGrid.Editors.Add(new PropertyGridBaudrateEditor());
            PropertyGrid.Editors.Add(new PropertyGridPEnumEditor());
            PropertyGrid.Editors.Add(new PropertyGridDatabitEditor());
            PropertyGrid.Editors.Add(new PropertyGridStopbitEditor());
            PropertyGrid.Editors.Add(new PropertyGridParityEditor());
        }

        /// <summary>
        /// Set once in the constructor from the control named propertyGrid.
        /// </summary>
        public PropertyGridBasic PropertyGrid { get; }
        /// <summary>
        /// Set once in the constructor from the control named connectionTab.
        /// </summary>
        public TabItem ConnectionTab { get; }
        /// <summary>
        /// Same object as DataContext; it holds the device list, the selection and the searcher
        /// used by the handlers.
        /// </summary>
        public MainWindowViewModel ViewModel { get; }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Manager.Save runs synchronously before base.OnClosing raises the Closing event, so
        /// settings are written even if a Closing handler later cancels the close.
        /// </summary>
        protected override void OnClosing(WindowClosingEventArgs e)
        {
            Manager.Save();
            base.OnClosing(e);
        }

        #region UI Helper

        /// <summary>
        /// Builds the first unused default name by appending a number to the NewDevice resource
        /// text. If the text is "Device" and "Device 1" and "Device 2" exist, index 3 gives "Device
        /// 3". Names are compared exactly, so case matters. If every index up to 4095 is taken, the
        /// last candidate tried is returned.
        /// </summary>
        private string GetNewDeviceName()
        {
            // The loop always runs at least once, so this value is overwritten on its first pass.
            var result = Resx.Resources.NewDevice ?? "";
            for (var index = 1; index < 4096; index++)
            {
                result = $"{Resx.Resources.NewDevice} {index}";
                if (!ViewModel.Devices.Devices.Any(i => i.Name == result))
                    break;
            }
            return result;
        }

        /// <summary>
        /// Only sets IsAborted; stopping is left to the code that checks Searcher. Clicks while no
        /// search is running are ignored.
        /// </summary>
        public void AbortSearch(object sender, RoutedEventArgs e)
        {
            if (ViewModel.Searcher.IsSearching)
                ViewModel.Searcher.IsAborted = true;
        }

        /// <summary>
        /// Opens ConnectionWindow for a fresh HostDevice with a generated name. The device is
        /// added, saved and selected only when the dialog reports Success, so cancelling leaves the
        /// list unchanged.
        /// </summary>
        public async void AddDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                var window = new ConnectionWindow(new HostDevice() { Name = GetNewDeviceName() }, true);
                await window.ShowDialog(this);
                if (window.ViewModel.Success)
                {
                    ViewModel.Devices.Devices.Add(window.ViewModel.SelectedDevice!);
                    await ViewModel.SaveAsync();
                    // Selection happens after SaveAsync, so the new device is already stored when
                    // it becomes current.
                    ViewModel.SelectedDevice = window.ViewModel.SelectedDevice;
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Creates a slave under the host in the button's Tag. Nothing happens when the Tag is not
        /// a HostDevice or its type has no registered plugin, because MaxSlaveCount comes from the
        /// plugin info.
        /// </summary>
        public async void AddSlaveDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as Button;
                if (button != null)
                {
                    var hostDevice = button.Tag as HostDevice;
                    HostDeviceInfo? hostInfo;
                    if (hostDevice != null && HostDevicePluginManager.Get(hostDevice.Type, out hostInfo))
                    {
                        // Picks the lowest channel in 0..MaxSlaveCount-1 that no slave uses. With
                        // channels 0, 1 and 3 taken, channel 2 is chosen. If all are taken or
                        // MaxSlaveCount is 0, the channel stays 0.
                        ushort channel = 0;
                        ushort modbusStartAddress = 10000;
                        for (ushort i = 0; i < hostInfo.MaxSlaveCount; i++)
                        {
                            if (!hostDevice.Slaves.Any(s => s.Channel == i))
                            {
                                channel = i;
                                break;
                            }
                        }
                        // The serial is one past the highest existing serial, not the first gap,
                        // so serials 1 and 5 give 6. The Modbus start is 100 above the highest
                        // StartAddressModbus, so 10000 and 10100 give 10200. With no slaves the
                        // result is serial 1 at 10000. The ushort cast wraps any sum above 65535.
                        uint maxId = 0;
                        if (hostDevice.Slaves.Count > 0)
                        {
                            maxId = hostDevice.Slaves.Max(i => i.Serial);
                            modbusStartAddress = (ushort)(hostDevice.Slaves.Max(i => i.StartAddressModbus) + 100);
                        }

                        // IsNew marks the slave as added in this session. It also makes
                        // RemoveOneStatic drop the slave from the list without calling the plugin.
                        // The name shows the serial after '#'.
                        var slave = new SlaveDevice()
                        {
                            StartAddressModbus = modbusStartAddress,
                            IsNew = true,
                            Name = $"#{maxId + 1}",
                            AesKey = new byte[16],
                            Serial = maxId + 1,
                            Channel = channel
                        };
                        // Setting HasSettingsChanges flags the host as edited. Parent must be set,
                        // because the pending and remove helpers read slave.Parent.
                        hostDevice.Slaves.Add(slave);
                        hostDevice.HasSettingsChanges = true;
                        slave.Parent = hostDevice;
                        hostDevice.SelectedSlave = slave;
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Accepts every checked pending slave of the host in the button's Tag. ToList fixes the
        /// selection before the loop, while AddOnePending clears IsPending on each slave. IsChecked
        /// is cleared first, so accepted slaves leave the checked set.
        /// </summary>
        public async void AddManyPending(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as Button;
                if (button != null)
                {
                    var hostDevice = button.Tag as HostDevice;
                    HostDeviceInfo? hostInfo;
                    if (hostDevice != null && HostDevicePluginManager.Get(hostDevice.Type, out hostInfo))
                    {
                        var list = hostDevice.Slaves.Where(s => s.IsPending && s.IsChecked).ToList();
                        foreach (var slave in list)
                        {
                            slave.IsChecked = false;
                            AddOnePending(slave);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }

        }

        /// <summary>
        /// Removes every checked static slave, but only after the user answers yes to the
        /// confirmation.
        /// </summary>
        public async void RemoveManyStatic(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as Button;
                // Returns quietly when the Tag is not a HostDevice or its type has no plugin.
                if (!(button?.Tag is HostDevice device) || !HostDevicePluginManager.Get(device.Type, out var hostInfo))
                    return;

                if (await MessageBoxUtils.ShowQuestion(this, Resx.Resources.AreYouSure, Title))
                {
                    // The ToList copy lets RemoveOneStatic take slaves out of device.Slaves while
                    // the loop walks the copy.
                    var list = device.Slaves.Where(s => s.IsStatic && s.IsChecked).ToList();
                    foreach (var slave in list)
                    {
                        slave.IsChecked = false;
                        RemoveOneStatic(slave);
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Decrypts the keystore file with the given password on a thread-pool thread, then copies
        /// matching keys into the host's slaves. Only slaves in the AesEcb state are touched; each
        /// looks up its address and type first, and a slave with no match keeps its key. Returns
        /// true once the file has loaded, even if no key matched or the plugin lookup failed.
        /// </summary>
        private async Task<bool> ImportKeystore(string password, string path, HostDevice device)
        {
            DeviceEncryptionInfo? keystore = null;
            try
            {
                keystore = await Task.Run(() =>
                {
                    return DeviceEncryptionInfo.FromFile(path, password);
                });
            }
            catch (System.Security.Cryptography.AuthenticationTagMismatchException)
            {
                // A tag mismatch from the authenticated decryption is reported with the
                // WrongPassword text. Other exceptions from FromFile reach the caller unchanged.
                throw new Exception(Resx.Resources.WrongPassword);
            }

            if (keystore != null)
            {
                if (HostDevicePluginManager.Get(device.Type, out var hostInfo))
                {
                    foreach (var slave in device.Slaves)
                    {
                        if (slave.EncryptionStatus == SlaveDeviceEncryptionState.AesEcb)
                        {
                            var typeInfo = keystore.GetKey(slave.Address.Address, slave.Type);

                            if (typeInfo == null) // Попытка найти ключ по умолчанию
                                typeInfo = keystore.Devices.FirstOrDefault(d => !d.HasDeviceId && d.DeviceType == slave.Type);

                            if (typeInfo != null)
                                slave.AesKey = typeInfo.Key;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closing before opening makes the popup show again even when IsOpen was already true,
        /// since assigning the same value changes nothing. Returns if no control named aesPopup
        /// exists.
        /// </summary>
        public void KeystorePopup(object sender, RoutedEventArgs e)
        {
            var popup = this.Find<Popup>("aesPopup");
            if (popup == null) return;
            popup.IsOpen = false;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Lets the user pick a keystore file and stores its folder in
        /// Manager.Default.KeystorePath. It then opens PasswordWindow, whose callback runs the
        /// private ImportKeystore with the entered password. A cancelled file dialog ends the
        /// handler before anything is saved.
        /// </summary>
        public async void ImportKeystore(object sender, RoutedEventArgs e)
        {

            HostDevice device;
            string? file;
            try
            {
                var button = sender as Button;
                if (button != null)
                {
                    var hostDevice = button.Tag as HostDevice;
                    HostDeviceInfo? hostInfo;
                    if (hostDevice != null && HostDevicePluginManager.Get(hostDevice.Type, out hostInfo))
                    {
                        device = hostDevice;

                        var dialog = new OpenFileDialog
                        {
                            Title = Resx.Resources.Open,
                            Filters = new List<FileDialogFilter>
                            {
                                new FileDialogFilter
                                {
                                    Name = "Jalvarel Keystore",
                                    Extensions = new List<string>
                                    {
                                        "drksi"
                                    }
                                }
                            }
                        };

                        // The remembered folder is used only while it still exists on disk.
                        if (!string.IsNullOrEmpty(Manager.Default.KeystorePath) && Directory.Exists(Manager.Default.KeystorePath))
                            dialog.Directory = Manager.Default.KeystorePath;

                        file = (await dialog.ShowAsync(this))?.FirstOrDefault();
                        if (string.IsNullOrEmpty(file))
                            return;

                        // The folder is saved before the password is asked for, so it is kept even
                        // if the import later fails.
                        Manager.Default.KeystorePath = Path.GetDirectoryName(file);
                        await Manager.SaveAsync();

                        // The callback uses the file and host chosen here.
                        var window = new PasswordWindow(async (s) => await ImportKeystore(s, file, device));
                        await window.ShowDialog(this);
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Builds a keystore from slaves that have a valid key and are not pending. Each entry
        /// holds the slave's address as DeviceId, the current local time in ticks, its type and its
        /// key. The keystore is encrypted with the password and written on a thread-pool thread. An
        /// empty password is refused with the WrongPassword text before anything is written.
        /// </summary>
        private async Task<bool> ExportKeystore(string password, string path, HostDevice device)
        {
            if (string.IsNullOrEmpty(password))
                throw new Exception(Resx.Resources.WrongPassword);

            var keystore = new DeviceEncryptionInfo
            {
                Title = "Keys-" + Environment.MachineName,
            };

            foreach (var slave in device.Slaves.Where(s => s.IsKeyValid() && !s.IsPending))
                keystore.Devices.Add(new DeciceTypeInfo()
                {
                    DeviceId = slave.Address.Address,
                    Timestamp = DateTime.Now.Ticks,
                    DeviceType = slave.Type,
                    Key = slave.AesKey,
                });

            await Task.Run(() =>
            {
                keystore.SaveFile(path, password);
            });
            return true;
        }

        /// <summary>
        /// Works only when the host's type has a plugin and HasValidSlaveKeys returns true;
        /// otherwise the click does nothing and shows no message. The chosen path reaches the
        /// private ExportKeystore through PasswordWindow.
        /// </summary>
        public async void ExportKeystore(object sender, RoutedEventArgs e)
        {
            HostDevice device;
            string? file;
            try
            {
                var button = sender as Button;
                HostDeviceInfo? hostInfo;
                if (button != null)
                {
                    var hostDevice = button.Tag as HostDevice;
                    if (hostDevice != null && HostDevicePluginManager.Get(hostDevice.Type, out hostInfo) && hostDevice.HasValidSlaveKeys())
                    {
                        device = hostDevice;

                        var dialog = new SaveFileDialog
                        {
                            Title = Resx.Resources.Save,
                            Filters = new List<FileDialogFilter>
                            {
                                new FileDialogFilter
                                {
                                    Name = "Jalvarel Keystore",
                                    Extensions = new List<string>
                                    {
                                        "drksi"
                                    }
                                }
                            },
                            InitialFileName = "custom-keystore" + ".drksi"
                        };

                        file = await dialog.ShowAsync(this);
                        if (string.IsNullOrEmpty(file))
                            return;

                        var window = new PasswordWindow(async (s) => await ExportKeystore(s, file, device));
                        await window.ShowDialog(this);
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Context-menu version that accepts one pending slave. A slave without a Parent is
        /// skipped, because AddOnePending writes to the parent.
        /// </summary>
        public async void AddPendingDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                var menuItem = sender as MenuItem;
                if (menuItem != null)
                {
                    var slave = menuItem.Tag as SlaveDevice;
                    if (slave != null && slave.IsPending && slave.Parent != null)
                    {
                        AddOnePending(slave);
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Turns a pending slave into a configured one and marks its host as changed. If the host's
        /// current settings have an entry for the slave's channel, that channel is made permanent;
        /// otherwise the settings stay as they are.
        /// </summary>
        private static void AddOnePending(SlaveDevice slave)
        {
            slave.IsPending = false;
            slave.IsNew = true; // Import as new device. Prevent ignore this writes
            slave.Parent.HasSettingsChanges = true;

            if (slave.Parent.CurrentSettings.Channels.TryGetValue(slave.Channel, out var wdmChannel))
            {
                wdmChannel.IsPermanent = true;
            }
        }

        /// <summary>
        /// Removes the slave in the menu Tag right away, with no confirmation and no IsStatic
        /// check, unlike RemoveManyStatic.
        /// </summary>
        public async void RemoveSlaveDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                var menuItem = sender as MenuItem;
                if (menuItem != null)
                {
                    var slave = menuItem.Tag as SlaveDevice;
                    if (slave != null)
                    {
                        RemoveOneStatic(slave);
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// A slave without a Parent is left untouched.
        /// </summary>
        private void RemoveOneStatic(SlaveDevice slave)
        {
            if (slave.Parent != null)
            {
                slave.Parent.Slaves.Remove(slave);
                slave.Parent.HasSettingsChanges = true;

                // The plugin of the slave's own host removes it from that host's settings. Slaves
                // still marked IsNew are only dropped from the list.
                if (!slave.IsNew && HostDevicePluginManager.Get(slave.Parent.Type, out var pluginInfo) && pluginInfo.SlavesAvailable)
                {
                    pluginInfo.RemoveSlave(slave, slave.Parent.CurrentSettings);
                }
            }
        }

        /// <summary>
        /// Opens the Modbus window modally, and only for a slave attached to a host.
        /// </summary>
        public async void SlaveDeviceModbus(object sender, RoutedEventArgs e)
        {
            try
            {
                var menuItem = sender as MenuItem;
                if (menuItem != null)
                {
                    var slave = menuItem.Tag as SlaveDevice;
                    if (slave != null && slave.Parent != null)
                    {
                        await new ModbusWindow(slave).ShowDialog(this);
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Any error the view model's search throws is shown in a message box.
        /// </summary>
        public async void SearchDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                await ViewModel.Search();
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Removes a host only after the user confirms, and stores the device list at once.
        /// </summary>
        public async void RemoveDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                if (item?.Tag is HostDevice hostDevice && hostDevice != null)
                {
                    if (await MessageBoxUtils.ShowQuestion(this, Resx.Resources.AreYouSure, Title))
                    {
                        ViewModel.Devices.Devices.Remove(hostDevice);
                        await ViewModel.SaveAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Opens ConnectionWindow on the selected device object itself, passing false as Connection
        /// does. The list is saved only when the dialog reports Success.
        /// </summary>
        private async void List_DoubleTapped(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel.SelectedDevice != null)
                {
                    var window = new ConnectionWindow(ViewModel.SelectedDevice, false);
                    await window.ShowDialog(this);
                    if (window.ViewModel.Success)
                    {
                        await ViewModel.SaveAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Save dialog that the view model's export methods receive as a callback. ext is used as
        /// both the filter name and the extension, and an empty initialFileName keeps the dialog's
        /// default. Returns the chosen path, or null when the user cancels.
        /// </summary>
        public async Task<string> SaveDocx(string initialFileName, string ext)
        {
            var dialog = new SaveFileDialog
            {
                Title = Resx.Resources.Save,
                Filters = new List<FileDialogFilter>
                {
                    new FileDialogFilter
                    {
                        Name = ext,
                        Extensions = new List<string>
                        {
                            ext
                        }
                    }
                }
            };
            if (!string.IsNullOrEmpty(initialFileName))
                dialog.InitialFileName = initialFileName;

            return await dialog.ShowAsync(this);
        }

        /// <summary>
        /// The view model calls SaveDocx to ask for the target path of the register map.
        /// </summary>
        public async void ExportRegisterMap(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                if (item?.Tag is HostDevice device)
                {
                    await ViewModel.ExportRegisterMap(device, SaveDocx);
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Same flow as ExportRegisterMap, for the template export.
        /// </summary>
        public async void ExportInvaTemplate(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                if (item?.Tag is HostDevice device)
                {
                    await ViewModel.ExportInvaTemplate(device, SaveDocx);
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// The console window is modeless and owned by this window, so each click opens another
        /// one.
        /// </summary>
        public async void Console(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                if (item?.Tag is HostDevice device)
                {
                    new ConsoleWindow(device).Show(this);
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Unlike the console, the waveform window is modal.
        /// </summary>
        public async void Waveforms(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                if (item?.Tag is HostDevice device)
                {
                    await new WaveformWindow(device).ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Downloads the device first, then shows DLMUserWindow. The factory database update runs
        /// only on Success and uses the DlmTypeFilter stored in Manager.Default.
        /// </summary>
        public async void UpdateFactoryDB(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                if (item?.Tag is HostDevice device)
                {
                    await ViewModel.Download(device);

                    var window = new DLMUserWindow(device);
                    await window.ShowDialog(this);
                    if (window.ViewModel.Success)
                    {
                        await ViewModel.UpdateFactoryDB(device, Manager.Default.DlmTypeFilter);
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Same as the double-click handler, but for the host in the menu's Tag.
        /// </summary>
        public async void Connection(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                if (item?.Tag is HostDevice device)
                {
                    var window = new ConnectionWindow(device, false);
                    await window.ShowDialog(this);
                    if (window.ViewModel.Success)
                    {
                        await ViewModel.SaveAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Replaces the host's current settings with a file the user picks. The device's own serial
        /// ("S" in COMMON) is kept: if the device holds 1234 and the file 5678, 1234 is written
        /// into the loaded data. OriginalSettings is reset to an empty dataset and
        /// HasSettingsChanges is set.
        /// </summary>
        public async void ImportSettings(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                if (item?.Tag is HostDevice device)
                {
                    var serial = device.CurrentSettings?.GetDouble(HostDevice.COMMON, "S");
                    var dialog = new OpenFileDialog
                    {
                        Title = Resx.Resources.Save,
                        Filters = new List<FileDialogFilter>
                    {
                        new FileDialogFilter
                        {
                            Name = "Settings",
                            Extensions = new List<string>
                            {
                                "druds"
                            }
                        }
                    },
                    };

                    var file = (await dialog.ShowAsync(this))?.FirstOrDefault();
                    if (string.IsNullOrEmpty(file))
                        return;
                    // Exceptions from reading or parsing the file end in the error message box. A
                    // dataset with zero parameters is dropped without a message.
                    var data = MultipurposeDataset.Parse(File.ReadAllBytes(file));
                    if (data.ParameterCount == 0)
                        return;

                    // When the device had no settings or no serial, the file's own serial, if any,
                    // is kept.
                    if (serial != null)
                        data.UpdateDouble(HostDevice.COMMON, "S", serial.Value);
                    device.CurrentSettings = data;
                    device.OriginalSettings = new MultipurposeDataset();
                    device.HasSettingsChanges = true;
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        public async void ExportSettings(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                if (item?.Tag is HostDevice device)
                {
                    // When no settings are loaded, a download of the device is tried. If settings
                    // are still missing, the export stops without a message.
                    if (device.CurrentSettings == null)
                        await ViewModel.Download(device);

                    if (device.CurrentSettings == null)
                        return;

                    // The plugin's display name is used when the type is registered; otherwise the
                    // raw type string is used. The suggested name is then
                    // settings-<name>-<yyyyMMdd-HHmmss>.druds in local time.
                    var title = device.Type;
                    if (HostDevicePluginManager.Get(device.Type, out var info))
                        title = info.Name;

                    var dialog = new SaveFileDialog
                    {
                        Title = Resx.Resources.Save,
                        Filters = new List<FileDialogFilter>
                    {
                        new FileDialogFilter
                        {
                            Name = "Settings",
                            Extensions = new List<string>
                            {
                                "druds"
                            }
                        }
                    },
                        InitialFileName = $@"settings-{title}-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".druds"
                    };

                    var file = await dialog.ShowAsync(this);
                    if (string.IsNullOrEmpty(file))
                        return;

                    // The file is written synchronously on the UI thread.
                    File.WriteAllBytes(file, device.CurrentSettings.ToByteArray());
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Calls the view model's Download with no device argument; errors go to the message box.
        /// </summary>
        public async void Download(object sender, RoutedEventArgs e)
        {
            try
            {
                await ViewModel.Download();
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Restores default settings through the view model, but only after the user confirms.
        /// </summary>
        public async void Default(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!await MessageBoxUtils.ShowQuestion(this, Resx.Resources.AreYouSure, Title))
                    return;

                await ViewModel.DefaultSettings();
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Reads the registers of the host in the Tag. Clicks while the host IsBusy are ignored
        /// instead of starting a second read.
        /// </summary>
        public async void RefreshData(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as Button;
                if (button != null)
                {
                    var hostDevice = button.Tag as HostDevice;
                    if (hostDevice != null && !hostDevice.IsBusy)
                    {
                        await hostDevice.ReadRegisters();
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Uploads only when a device is selected and its settings are loaded; otherwise the click
        /// does nothing.
        /// </summary>
        public async void Upload(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedDevice?.CurrentSettings != null)
            {
                try
                {
                     await ViewModel.Upload();
                }
                catch (Exception ex)
                {
                    await MessageBoxUtils.ShowError(this, ex);
                }
            }
        }

        /// <summary>
        /// Removes the threshold from its Parent with no confirmation; the handler has no
        /// try/catch.
        /// </summary>
        public void RemoveThreshold(object sender, RoutedEventArgs e)
        {
            if ((sender as Button)?.Tag is ThresholdViewModel threshold)
                threshold.Parent.Remove(threshold);
        }

        /// <summary>
        /// Opens the template picker for the selected device with the stored templates. On Success
        /// the chosen setup is applied to the device's ThresholdControl.
        /// </summary>
        public async void ThresholdTemplates(object sender, RoutedEventArgs e)
        {
            try
            {
                var device = ViewModel.SelectedDevice;
                var window = new ThresholdTemplateWindow(device, Manager.Default.ThresholdTemplates);
                await window.ShowDialog(this);
                if (window.ViewModel.Success)
                    device.ThresholdControl.Setup(window.ViewModel);
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// On Success the edited templates replace Manager.Default.ThresholdTemplates as a new list
        /// and are saved at once.
        /// </summary>
        public async void ThresholdTemplateEditor(object sender, RoutedEventArgs e)
        {
            try
            {
                var window = new ThresholdTemplateEditorWindow(Manager.Default.ThresholdTemplates, ViewModel.SelectedDevice);
                await window.ShowDialog(this);
                if (window.ViewModel.Success)
                {
                    Manager.Default.ThresholdTemplates = window.ViewModel.Templates.ToList();
                    await Manager.SaveAsync();
                }
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Delegates cleanup to the view model and shows any error in a message box.
        /// </summary>
        public async void Cleanup(object sender, RoutedEventArgs e)
        {
            try
            {
                await ViewModel.Cleanup();
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        #endregion
    }
}
