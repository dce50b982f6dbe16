/*
 * Drives the main window: it holds the device list loaded from and saved to settings, tracks the
 * selected device and runs a background poll loop for it, and wraps device reads, writes, resets,
 * serial search and exports in IsBusy-guarded tasks. Download and Upload are the core pair:
 * Download reads current settings, register data, slave values and version over one Modbus master,
 * and Upload writes only the parameters that differ from the original settings. Exports first call
 * Download so the files reflect the device's live state, then build either a DOCX register map or
 * a serialized .set template from each device's signal template.
 */
using ClosedXML.Excel;
using SyviVik.DataModel;
using SyviVik.Resx;
using JalvaRel.BLE;
using JalvaRel.BLE.Mapping;
using JalvaRel.Management;
using JalvaRel.Wdm.DataModel;
using JalvaRel.Wdm.Plugins;
using FirmwareTools.Core;
using Modbus.Device;
using Modbus.Utility;
using MonitorServer.UI.Reporting.Documents;
using netExtensionLib.Dataset;
using netExtensionLib.Xml;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SyviVik.ViewModels
{
    public class MainWindowViewModel : BaseViewModel
    {
        private HostDevice _selectedDevice;
        private bool _progressVisible;
        private HostDeviceCollection _devices = new HostDeviceCollection();

        public Search485 Searcher { get; } = new Search485();
        /// <summary>
        /// NaN means no search is in progress; any other value shows the progress indicator through
        /// the Progress setter.
        /// </summary>
        private double _progress = double.NaN;

        /// <summary>
        /// Built once from the platform's invalid file-name characters and used by
        /// MakeValidFileName.
        /// </summary>
        private static readonly string INVALIDREGSTR = GetRegexString();

        /// <summary>
        /// The stored device list replaces the empty default only when settings hold one; errors
        /// from the poll loop go to errorHandler.
        /// </summary>
        public MainWindowViewModel(Func<Exception, Task> errorHandler)
        {
            ErrorHandler = errorHandler;
            if (Settings.Manager.Default.Devices != null)
                Devices = Settings.Manager.Default.Devices;
        }

        public Func<Exception, Task> ErrorHandler { get; }

        public string Header => Resources.AppTitle ?? "";
        public bool WatermarkLogoVisible => true;
        /// <summary>
        /// Shows "&lt;Version&gt;: 1.0.&lt;rev&gt;", where only the revision comes from the version
        /// info.
        /// </summary>
        public string Version => string.Format("{0}: 1.0.{1}", Resources.Version, TCPChannel.Properties.CustomVersionInfo.Current.Version.Rev);

        public HostDeviceCollection Devices
        {
            get => _devices; 
            set
            {
                _devices = value;
                OnPropertyChanged(nameof(Devices));
            }
        }

        /// <summary>
        /// Switching devices turns off polling on the old one and detaches its change handler, so
        /// its loop ends after its current pass; the newly chosen device also starts with Poll off
        /// until the user switches it on.
        /// </summary>
        public HostDevice SelectedDevice
        {
            get => _selectedDevice; set
            {
                if (_selectedDevice != null)
                {
                    _selectedDevice.Poll = false;
                    _selectedDevice.PropertyChanged -= _selectedDevice_PropertyChanged;
                }
                _selectedDevice = value;
                OnPropertyChanged(nameof(SelectedDevice));
                OnPropertyChanged(nameof(IsDeviceSelected));
                OnPropertyChanged(nameof(NoDeviceSelected));
                OnPropertyChanged(nameof(SettingsTitle));
                if (_selectedDevice != null)
                {
                    _selectedDevice.Poll = false;
                    _selectedDevice.PropertyChanged += _selectedDevice_PropertyChanged;
                }
#pragma warning disable CS4014 // Поскольку этот вызов не ожидается, выполнение существующего метода продолжается до тех пор, пока вызов не будет завершен
                // The register check runs without being awaited so the setter returns at once.
                SelectedDevice?.CheckRegisters();
#pragma warning restore CS4014 // Поскольку этот вызов не ожидается, выполнение существующего метода продолжается до тех пор, пока вызов не будет завершен
            }
        }

        /// <summary>
        /// Every Poll change calls PollLoop, which starts a loop only when Poll became true;
        /// switching it off is noticed by the running loop itself.
        /// </summary>
        private void _selectedDevice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedDevice.Poll))
                PollLoop();
            // A renamed device shows its new name in the settings title.
            if (e.PropertyName == nameof(SelectedDevice.DisplayName))
                OnPropertyChanged(nameof(SettingsTitle));

        }

        public bool IsPolling { get; private set; }

        /// <summary>
        /// The devices whose poll loop runs.
        /// </summary>
        private readonly HashSet<HostDevice> _polled = new HashSet<HostDevice>();

        /// <summary>
        /// async void, so it runs detached from the caller. Each pass downloads everything when the
        /// device has slaves, or reads only registers when it has data, then waits one second.
        /// IsPolling stays true through the read and the delay and drops to false at the end of
        /// each pass, which Cleanup waits for.
        /// </summary>
        private async void PollLoop()
        {
            // A device whose loop still runs, e.g. in its delay after Poll went off and on again,
            // gets no second one: that loop goes on.
            if (SelectedDevice != null && SelectedDevice.Poll && _polled.Add(SelectedDevice))
            {
                // The device is captured so the loop keeps checking and reading this instance even
                // after the selection changes.
                var device = SelectedDevice;
                while (device.Poll)
                {
                    try
                    {
                        IsPolling = true;

                        if (device.SlavesAvailable)
                            await Download(device);
                        else if (device.HasData)
                            await device.ReadRegisters();

                        await Task.Delay(1000);
                    }
                    catch (Exception e)
                    {
                        // An error stops polling for this device and the loop exits instead of
                        // retrying.
                        await ErrorHandler?.Invoke(e);
                        device.Poll = false;
                        break;
                    }
                    finally { IsPolling = false; }
                }
                // Freed so a later switch-on of Poll can start a fresh loop.
                _polled.Remove(device);
            }
        }

        public string SettingsTitle
        {
            get
            {
                if (SelectedDevice != null)
                    return Resources.DeviceSettingsData + " " + SelectedDevice.DisplayName;
                return Resources.DeviceSettingsData;
            }
        }

        public bool NoDeviceSelected => SelectedDevice == null;

        public bool IsDeviceSelected => SelectedDevice != null;

        /// <summary>
        /// Callback for the serial search. A found device counts as a duplicate when a listed RTUM
        /// device has the same type, Modbus address, Serial value and baud rate. A new one is named
        /// after its baud rate, as in "&lt;Baudrate&gt;: 9600", added to the list and reported with
        /// true; duplicates return false and are not added.
        /// </summary>
        private bool OnDeviceAdded(HostDevice device)
        {
            var found = Devices.Devices.FirstOrDefault(d => d.Type == device.Type
                    && d.Connection.Type == JalvaRel.Wdm.DataModel.HostConnectionType.RTUM
                    && d.Connection.ModbusAddress == device.Connection.ModbusAddress
                    && d.Connection.Serial == device.Connection.Serial
                    && d.Connection.Baudrate == device.Connection.Baudrate);
            if (found == null)
            {
                device.Name = string.Format("{0}: {1}", Resources.Baudrate, device.Connection.Baudrate);
                Devices.Devices.Add(device);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Search reports each found device to OnDeviceAdded and each progress value to Progress.
        /// </summary>
        public async Task Search()
        {
            try
            {
                IsBusy = true;
                await Searcher.Search(OnDeviceAdded, p => Progress = p);
            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Setting NaN hides the progress indicator; any number shows it.
        /// </summary>
        public double Progress
        {
            get => _progress; set
            {
                _progress = value;
                OnPropertyChanged(nameof(Progress));
                ProgressVisible = !double.IsNaN(value);
            }
        }

        public bool ProgressVisible
        {
            get => _progressVisible; set
            {
                // Skips the notification when visibility is unchanged, since Progress sets it on
                // every update.
                if (_progressVisible == value)
                    return;
                _progressVisible = value;
                OnPropertyChanged(nameof(ProgressVisible));
            }
        }

        public async Task DefaultSettings()
        {
            await DefaultSettings(SelectedDevice);
        }

        /// <summary>
        /// Sends the DEFAULT console command, then reads the device back so the shown settings
        /// match its new state.
        /// </summary>
        public async Task DefaultSettings(HostDevice device)
        {
            try
            {
                IsBusy = true;
                await device.Connection.ConsoleAsync("DEFAULT;");
                await Download(device);
            }
            finally { IsBusy = false; }
        }

        public async Task Download()
        {
            await Download(SelectedDevice);
        }

        /// <summary>
        /// One master connection serves all reads here, and a null device does nothing. Only the
        /// device's own IsBusy flag is set, so the poll loop can call this without touching the
        /// window's busy state.
        /// </summary>
        public async Task Download(HostDevice device)
        {
            if (device != null)
            {
                try
                {

                    device.IsBusy = true;
                    using (var master = await device.Connection.CreateMasterAsync())
                    {

                        device.CurrentSettings = await device.ReadCommonSettingsAsync(master);
                        // Slave values are read only for devices with both thresholds and slaves,
                        // and only when at least one slave is Active.
                        bool slaveValuesAvailable = device.HasThresholds && device.SlavesAvailable && device.Slaves.Any(s => s.Status == SlaveDeviceStatus.Active);
                        if (device.HasData || slaveValuesAvailable)
                        {
                            if (device.HasData)
                                await device.ReadRegisters(master);
                            if (slaveValuesAvailable)
                                await device.ReadSlaveValues(master);
                        }
                        // The version is read on every download, even when there is no data to
                        // read.
                        await device.GetVersionAsync(master);


                    }
                }
                finally { if (device != null) device.IsBusy = false; }
            }
        }

        public async Task Upload()
        {
            await Upload(SelectedDevice);
        }

        /// <summary>
        /// Static, so it works on any device passed in; nothing happens while CurrentSettings is
        /// null.
        /// </summary>
        public static async Task Upload(HostDevice device)
        {
            if (device?.CurrentSettings != null)
            {
                try
                {
                    // For plugin types that support slaves, the edited slave list is written back
                    // into the settings before the comparison.
                    if (HostDevicePluginManager.Get(device.Type, out var deviceInformation))
                    {
                        if (deviceInformation.SlavesAvailable)
                            deviceInformation.SetSlaves(device.CurrentSettings, device.Slaves);
                    }

                    device.CheckSlaveAddresses(true);

                    device.IsBusy = true;
                    // Only parameters whose values differ between OriginalSettings and
                    // CurrentSettings go into the write; when none differ, nothing is sent and the
                    // pending-changes flag is cleared.
                    var changes = device.OriginalSettings.CreateDatasetsWithDistinctParameters(device.CurrentSettings);
                    if (changes.ParameterCount > 0)
                    {
                        await device.WriteCommonSettingsAsync(changes);
                        device.CurrentSettings = device?.CurrentSettings;
                    }
                    else
                        device.HasSettingsChanges = false;
                }
                finally { if (device != null) device.IsBusy = false; }
            }
        }

        /// <summary>
        /// Sets the device's Bs parameter to 0 and then to 1 in two separate writes. Before that it
        /// switches polling off and waits up to five seconds, as five checks one second apart, for
        /// the current poll pass to finish. If Bs already reads 0, nothing is written. The inner
        /// finally switches polling back on only if it was on before, so an early return or an
        /// error still restores it.
        /// </summary>
        public async Task Cleanup()
        {
            try
            {
                if (SelectedDevice == null)
                    return;
                IsBusy = true;
                var pollStatus = SelectedDevice.Poll;
                SelectedDevice.Poll = false;
                try
                {
                    for (int i = 0; i < 5; i++)
                    {
                        if (IsPolling == false)
                            break;
                        await Task.Delay(1000);
                    }

                    // Fresh settings are read first so Bs is checked against the device's current
                    // value.
                    await Download(SelectedDevice);
                    if (SelectedDevice.CurrentSettings.GetLong(HostDevice.COMMON, "Bs") == 0L)
                        return;
                    SelectedDevice.CurrentSettings.UpdateDouble(HostDevice.COMMON, "Bs", 0);
                    await Upload(SelectedDevice);
                    SelectedDevice.CurrentSettings.UpdateDouble(HostDevice.COMMON, "Bs", 1);
                    await Upload(SelectedDevice);

                }
                finally
                {
                    if (pollStatus)
                        SelectedDevice.Poll = true;
                }
            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Builds two alternatives: any invalid characters followed by one or more dots at the end
        /// of the name, or any run of invalid characters.
        /// </summary>
        private static string GetRegexString()
        {
            string invalidChars = System.Text.RegularExpressions.Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars()));
            return string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);
        }

        /// <summary>
        /// Each match becomes one underscore: "a/b" gives "a_b", "a//b" also gives "a_b" because a
        /// run matches once, and "map..." gives "map_".
        /// </summary>
        public static string MakeValidFileName(string name)
        {
            return Regex.Replace(name, INVALIDREGSTR, "_");
        }

        /// <summary>
        /// Reads the device first. No file is written if it has no settings, if it has neither
        /// slaves nor data, or if the user cancels the path prompt (an empty result). pathSelector
        /// receives a suggested name and the extension.
        /// </summary>
        public async Task ExportRegisterMap(HostDevice device, Func<string, string, Task<string>> pathSelector)
        {
            try
            {
                IsBusy = true;

                await Download(device);
                if (device.CurrentSettings == null || !device.SlavesOrDataAvailable)
                    return;

                var time = DateTime.Now;

                // The suggested name holds the display name and a yyyyMMdd_HHmmss timestamp, with
                // characters not allowed in file names replaced.
                var file = await pathSelector(MakeValidFileName($"register-map-{device.DisplayName}-{time:yyyyMMdd_HHmmss}.docx"), "docx");
                if (string.IsNullOrEmpty(file))
                    return;

                void task()
                {
                    ExportDeviceTo(device, file, time);
                }

                // Document building and saving run on a thread-pool thread.
                await Task.Run(task);

            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// The host appears only when it has its own data, and static slaves follow in list order.
        /// The file is opened for display after the exporter is disposed.
        /// </summary>
        private void ExportDeviceTo(HostDevice device, string file, DateTime time)
        {
            using (var exporter = new DocXExportDocument(file))
            {
                exporter.AddParagraph($"{Resources.RegisterMap} {device.DisplayName} ({Resources.ModbusAddress}: {device.Connection.ModbusAddress})", 14, JalvaRel.Reporting.ColorsEd.Black, JalvaRel.Reporting.FontWeightEd.normal, JalvaRel.Reporting.TextAlignmentEd.center);
                exporter.AddParagraph(string.Empty, 14, JalvaRel.Reporting.ColorsEd.Black, JalvaRel.Reporting.FontWeightEd.normal, JalvaRel.Reporting.TextAlignmentEd.center);
                exporter.AddParagraph(Resources.ModbusAddressStartingFrom1, 12, JalvaRel.Reporting.ColorsEd.Red, JalvaRel.Reporting.FontWeightEd.bold, JalvaRel.Reporting.TextAlignmentEd.left);
                exporter.AddParagraph(string.Empty, 12, JalvaRel.Reporting.ColorsEd.Black, JalvaRel.Reporting.FontWeightEd.normal, JalvaRel.Reporting.TextAlignmentEd.center);
                var devices = new List<IDeviceBase>();
                if (device.HasData)
                    devices.Add(device);
                devices.AddRange(device.Slaves.Where(s => s.IsStatic));
                foreach (var d in devices)
                    AddDeviceToDocument(exporter, d);
                exporter.Save();
            }             
            MonitorServer.DocumentDisplayTools.ShowDocument(file);
        }
        /// <summary>
        /// Writes a heading with the type and serial, plus a slave's address in parentheses, then a
        /// seven-column register table. Host devices list only registers marked as template
        /// addresses, while other devices list every register. Without a matching template, the
        /// table is added empty.
        /// </summary>
        private static void AddDeviceToDocument(DocXExportDocument exporter, IDeviceBase device)
        {
            string address = string.Empty;
            SlaveDevice slaveDevice = device as SlaveDevice;
            if (slaveDevice != null)
                address = " (" + slaveDevice.Address.Address.ToString() + ")";
            exporter.AddParagraph($"{device.DisplayType}, {Resources.Serial}: {device.Serial} {address}", 12, JalvaRel.Reporting.ColorsEd.Black, JalvaRel.Reporting.FontWeightEd.normal, JalvaRel.Reporting.TextAlignmentEd.center);
            exporter.AddParagraph(string.Empty, 12, JalvaRel.Reporting.ColorsEd.Black, JalvaRel.Reporting.FontWeightEd.normal, JalvaRel.Reporting.TextAlignmentEd.center);
            DataTable table = new DataTable();
            table.Columns.Add(new JalvaRel.Reporting.DataColumnExt(Resources.RegisterAddress, 1.0));
            table.Columns.Add(new JalvaRel.Reporting.DataColumnExt(Resources.Name, 2.0));
            table.Columns.Add(new JalvaRel.Reporting.DataColumnExt(Resources.ScaleA, 1.0));
            table.Columns.Add(new JalvaRel.Reporting.DataColumnExt(Resources.ScaleB, 1.0));
            table.Columns.Add(new JalvaRel.Reporting.DataColumnExt(Resources.ModbusType, 1.0));
            table.Columns.Add(new JalvaRel.Reporting.DataColumnExt(Resources.ModbusFunction, 1.0));
            table.Columns.Add(new JalvaRel.Reporting.DataColumnExt(Resources.Units, 1.0));
            SignalGroup template;
            if (TemplateHelper.GetTemplateByType(device, out template))
            {
                foreach (ModbusRegisterModel register in ModbusRegisterModel.GetModbusRegisters(template, device.StartAddressModbus))
                {
                    if (register.IsTemplateAddress || !(device is HostDeviceBase))
                        table.Rows.Add(register.DisplayAddress, register.Name, register.Source.A, register.Source.B, register.Type.ToUpperInvariant(), "03", register.Source.Units ?? string.Empty);
                }
            }
            exporter.AddDataTable(table, true);
            exporter.AddParagraph(string.Empty, 12, JalvaRel.Reporting.ColorsEd.Black, JalvaRel.Reporting.FontWeightEd.normal, JalvaRel.Reporting.TextAlignmentEd.center);
        }

        /// <summary>
        /// Reports the device's version and the common channel's Mc address, then the Mc address of
        /// each slave whose type is in slaveFilter, or of every slave when the filter is empty. API
        /// errors are swallowed because throwError is false.
        /// </summary>
        public async Task UpdateFactoryDB(HostDevice device, List<string> slaveFilter)
        {
            try
            {
                IsBusy = true;
                ushort channelIndex = HostDevice.COMMON;
                await SetVersion(device, channelIndex, false, device.Type);
                await SetMac(device, channelIndex, false, device.Type);
                foreach (var slave in device.Slaves)
                    if (slaveFilter.Count <= 0 || slaveFilter.Contains(slave.Type))
                        await SetMac(device, slave.Channel, false, slave.Type);
            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Skips devices with no type or no version, and channels that lack an S parameter or whose
        /// S value yields no number.
        /// </summary>
        private static async Task SetVersion(HostDevice device, ushort channelIndex, bool throwError, string deviceType)
        {
            if (string.IsNullOrEmpty(deviceType))
                return;
            if (string.IsNullOrEmpty(device.Version))
                return;
            if (device.CurrentSettings.Channels.TryGetValue(channelIndex, out var main) && main.Parameters.TryGetValue("S", out var paramSerial))
            {
                var serial = paramSerial.GetLong();
                if (serial.HasValue) 
                    try
                    {

                        await ApiManager.Current.SetVer(serial.Value, deviceType, device.Version);
                    }
                    catch
                    {
                        if (throwError)
                            throw;
                    }
            }
        }

        /// <summary>
        /// Needs both Mc and S on the channel; the Mc data becomes a SlaveDeviceAddress whose
        /// Address is sent together with the serial.
        /// </summary>
        private static async Task SetMac(HostDevice device, ushort channelIndex, bool throwError, string deviceType)
        {
            if (string.IsNullOrEmpty(deviceType))
                return;
            if (device.CurrentSettings.Channels.TryGetValue(channelIndex, out var main) && main.Parameters.TryGetValue("Mc", out var paramAddress) && main.Parameters.TryGetValue("S", out var paramSerial))
            {
                
                var address = new SlaveDeviceAddress(paramAddress.Data);
                var serial = paramSerial.GetLong();
                if (serial.HasValue)
                    try
                    {
                        await ApiManager.Current.SetMac(serial.Value, deviceType, address.Address);
                    }
                    catch
                    {
                        if (throwError)
                            throw;
                    }
            }
        }

        /// <summary>
        /// Builds the template tree: a Sensors group when the device has slaves and a Data group
        /// when it has its own data. It fills them from the host and then from the slaves in
        /// ascending start-address order, and serializes the result to the chosen path. The same
        /// cancel rules as ExportRegisterMap apply.
        /// </summary>
        public async Task ExportInvaTemplate(HostDevice device, Func<string, string, Task<string>> pathSelector)
        {
            try
            {
                IsBusy = true;

                await Download(device);
                if (device.CurrentSettings == null || !device.SlavesOrDataAvailable)
                    return;
                var time = DateTime.Now;
                var path = await pathSelector(MakeValidFileName($"{device.DisplayName}-{time:yyyyMMdd_HHmmss}.set"), "set");
                if (string.IsNullOrEmpty(path))
                    return;
                // Culture records the current thread's two-letter language code.
                var dev = new ExportDevice() { Culture = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName, Type = "MODBUS DEVICE", Name = device.DisplayName, ModbusAddress = device.Connection.ModbusAddress };
                ExportGroup rootSensors = null;
                ExportGroup rootSelf = null;
                if (device.Slaves.Count > 0)
                {
                    rootSensors = new ExportGroup() { Name = Resources.Sensors, GroupType = "MONITORING" };
                    dev.Children.Add(rootSensors);
                }
                if (device.HasData)
                {
                    rootSelf = new ExportGroup() { Name = Resources.Data, GroupType = "MONITORING" };
                    dev.Children.Add(rootSelf);
                }
                List<IDeviceBase> devices = new List<IDeviceBase> { device };
                devices.AddRange(device.Slaves.OrderBy(s => s.StartAddressModbus));

                foreach (var d in devices)
                    CreateTemplateGroupForDevice(d, rootSensors, rootSelf);

                dev.FileSerializeAs(path);
            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// A slave gets its own group named with its display name and serial, while the host writes
        /// straight into selfGroup. Nothing is added when there is no template, when there are
        /// fewer than two registers, or for a host with no Data group.
        /// </summary>
        private void CreateTemplateGroupForDevice(IDeviceBase device, ExportGroup sensorsGroup, ExportGroup selfGroup)
        {
            if (TemplateHelper.GetTemplateByType(device, out var template))
            {
                var group = new ExportGroup() { Name = $"{device.DisplayName} (S/N={device.Serial})", GroupType = "MONITORING" };
                if (device is HostDeviceBase)
                    group = selfGroup;
                var registers = ModbusRegisterModel.GetModbusRegisters(template, device.StartAddressModbus).OrderBy(r => r.DisplayAddress).ToList();
                if (registers.Count < 2)
                    return;

                if (group == null)
                    return;

                // The activity check uses the non-template register with the highest Address,
                // stored as "<display address>;1;==".
                var check = registers.Where(r => !r.IsTemplateAddress).OrderBy(r => r.Address).LastOrDefault();
                if (check != null)
                    group.Settings.Add(new ExportGroup.GroupSettings { Key = "GROUP_ACTIVITY", Value = $"{check.DisplayAddress};1;==" });

                foreach (var r in registers)
                {
                    // Same filter as the register map: host devices keep only template-address
                    // registers.
                    if (r.IsTemplateAddress || !(device is HostDeviceBase))
                    {
                        var reg = new ExportRegister() { Address = (uint)r.DisplayAddress, Name = r.Name ?? "", Units = "", A = r.Source.A, B = r.Source.B };
                        if (!string.IsNullOrEmpty(r.Source.Units))
                            reg.Units = r.Source.Units;
                        // Signal types map to export type names; Note and any unlisted type export
                        // as UINT16.
                        switch (r.Source.DataType)
                        {
                            case SignalDataType.I16mod1: reg.DataType = "INT16"; break;
                            case SignalDataType.U16: reg.DataType = "UINT16"; break;
                            case SignalDataType.Note: reg.DataType = "UINT16"; break;
                            case SignalDataType.Signed: reg.DataType = "INT16"; break;
                            case SignalDataType.Float: reg.DataType = "FLOAT32"; break;
                            case SignalDataType.U32I: reg.DataType = "UINT32I"; break;   
                            case SignalDataType.I32I: reg.DataType = "INT32I"; break;
                            default: reg.DataType = "UINT16"; break;
                        }
                        group.Children.Add(reg);
                    }
                }
                // Only slave groups are attached here, under Sensors; the host's registers already
                // sit in the Data group.
                if (device is SlaveDevice)
                    sensorsGroup?.Subgroups.Add(group);
            }
            
         }

        /// <summary>
        /// Puts the current device list into the default settings and saves them.
        /// </summary>
        public async Task SaveAsync()
        {
            try
            {
                IsBusy = true;
                Settings.Manager.Default.Devices = Devices;
                await Settings.Manager.SaveAsync();
            }
            finally { IsBusy = false; }

        }
    }
}
