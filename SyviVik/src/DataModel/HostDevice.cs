/*
 * Models one hub for the user interface and raises a change notification for each property it
 * sets. Assigning CurrentSettings is the central step: it keeps a parsed copy as OriginalSettings,
 * rebuilds Slaves from the dataset's channels, clears HasSettingsChanges and rebuilds the settings
 * rows and the threshold editor. The register layout comes from the template for the device type,
 * which CheckRegisters applies before ReadRegisters reads the values. Reads either take an
 * IModbusMaster or open and dispose one from Connection. Single-letter transfers fetch PRPD maps
 * ('P'), waveforms ('F') and settings ('R'), and send setting changes ('W').
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using JalvaRel.BLE.Mapping;
using JalvaRel.Wdm;
using JalvaRel.Wdm.DataModel;
using JalvaRel.Wdm.DataModel.Base;
using JalvaRel.Wdm.Plugins;
using Modbus.Device;
using netExtensionLib.Dataset;

namespace SyviVik.DataModel
{
    /// <summary>
    /// A WDM hub: its connection (kept in the settings), and what was read from it: its settings
    /// (channel 65535 for the hub, one channel per slave), data registers, slaves and version.
    /// </summary>
    public class HostDevice : HostDeviceBase
    {
        /// <summary>
        /// Channel key of the hub's own parameters; every other channel that carries an "S"
        /// parameter becomes a slave.
        /// </summary>
        public const ushort COMMON = 65535;

        private string _name;
        private string _version;
        private bool _poll;
        private bool _isBusy;
        private bool _hasSettingsChanges;
        private MultipurposeDataset _currentSettings;
        private SlaveDevice _selectedSlave;
        private HostConnection _connection = new HostConnection();

        /// <summary>
        /// Whether the factory web service answered at start.
        /// </summary>
        public static bool GlobalApiAvailable { get; set; }

        public HostConnection Connection
        {
            get => _connection;
            set
            {
                _connection = value;
                OnPropertyChanged(nameof(Connection));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
                // DisplayName is derived from Name, so it is notified too.
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// A null or empty Name falls back to DisplayType, which is the plugin's name for Type, or
        /// Type itself when no plugin is registered.
        /// </summary>
        public override string DisplayName => string.IsNullOrEmpty(Name) ? DisplayType : Name;

        public override string DisplayType => HostDevicePluginManager.Get(Type, out var info) ? info.Name : Type;

        /// <summary>
        /// The hub's serial number ("S" of its settings); 0 before they are read.
        /// </summary>
        public override uint Serial => (uint)(CurrentSettings?.GetLong(COMMON, "S") ?? 0);

        /// <summary>
        /// XmlIgnore leaves these runtime members out when the device goes through XmlSerializer,
        /// while Name and Connection are still written.
        /// </summary>
        [XmlIgnore]
        public string Version
        {
            get => _version;
            set
            {
                _version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        [XmlIgnore]
        public bool Poll
        {
            get => _poll;
            set
            {
                _poll = value;
                OnPropertyChanged(nameof(Poll));
            }
        }

        [XmlIgnore]
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        [XmlIgnore]
        public bool HasSettingsChanges
        {
            get => _hasSettingsChanges;
            set
            {
                _hasSettingsChanges = value;
                OnPropertyChanged(nameof(HasSettingsChanges));
            }
        }

        /// <summary>
        /// False when no plugin is registered for Type; HasThresholds behaves the same way.
        /// </summary>
        [XmlIgnore]
        public bool SlavesAvailable => HostDevicePluginManager.Get(Type, out var info) && info.SlavesAvailable;

        [XmlIgnore]
        public bool HasThresholds => HostDevicePluginManager.Get(Type, out var info) && info.HasThresholds;

        /// <summary>
        /// The hub has data registers of its own (a template for its type).
        /// </summary>
        [XmlIgnore]
        public bool HasData => this.GetTemplateByType(out _);

        [XmlIgnore]
        public bool SlavesOrDataAvailable => SlavesAvailable || HasData;

        /// <summary>
        /// The settings as last read or written; a copy is kept in OriginalSettings, and the slaves
        /// are built from them again.
        /// </summary>
        [XmlIgnore]
        public MultipurposeDataset CurrentSettings
        {
            get => _currentSettings;
            set
            {
                _currentSettings = value;
                // The copy is made by serialising the dataset and parsing it again, so changes
                // made in place to the current dataset leave OriginalSettings as it was read.
                OriginalSettings = value == null ? null : MultipurposeDataset.Parse(value.ToByteArray());
                // Slaves are rebuilt from scratch each time, so registers filled on the old slave
                // objects are dropped with them.
                Slaves.Clear();
                // A null dataset gives no slaves. With channels 65535, 1 holding S=1234, and 2
                // without S, one slave is made on channel 1, named "#1234".
                foreach (var channel in value?.Channels.Where(c => c.Key != COMMON && c.Value.Parameters.ContainsKey("S")) ?? Enumerable.Empty<System.Collections.Generic.KeyValuePair<ushort, MultipurposeDatasetChannel>>())
                {
                    var p = channel.Value.Parameters;
                    // Missing parameters fall back to zero or empty values, and a missing status
                    // falls back to Added. A channel that is not permanent makes a pending slave.
                    Slaves.Add(new SlaveDevice
                    {
                        Parent = this,
                        Channel = channel.Key,
                        Serial = (uint)p["S"].GetLong(),
                        Name = $"#{p["S"].GetLong()}",
                        Type = p.TryGetValue("T", out var t) ? Encoding.ASCII.GetString(t.Data) : null,
                        Address = p.TryGetValue("Mc", out var mc) ? new SlaveDeviceAddress(mc.Data) : new SlaveDeviceAddress(new byte[4]),
                        StartAddressModbus = (ushort)(p.TryGetValue("Ma", out var ma) ? ma.GetLong() : 0),
                        EncryptionStatus = (SlaveDeviceEncryptionState)(p.TryGetValue("E", out var e) ? e.GetLong() : 0),
                        AesKey = p.TryGetValue("K", out var k) ? k.Data : new byte[16],
                        Group = (ushort)(p.TryGetValue("G", out var g) ? g.GetLong() : 0),
                        IsPending = !channel.Value.IsPermanent,
                        Status = p.TryGetValue("St", out var st) ? (SlaveDeviceStatus)st.GetLong() : SlaveDeviceStatus.Added
                    });
                }
                // A newly read or written dataset starts with no unsaved changes.
                HasSettingsChanges = false;
                SettingsItems = HostDeviceSettings.CreateItems(this);
                // The threshold editor needs both settings and a plugin reporting HasThresholds;
                // Thresholds() reads them from the COMMON channel.
                ThresholdControl = value != null && HasThresholds ? new SyviVik.ViewModels.ThresholdControlViewModel(Thresholds()) : null;
                OnPropertyChanged(nameof(CurrentSettings));
                OnPropertyChanged(nameof(SettingsItems));
                OnPropertyChanged(nameof(ThresholdControl));
                // Serial reads "S" from CurrentSettings, so it changes with it.
                OnPropertyChanged(nameof(Serial));
            }
        }

        [XmlIgnore]
        public MultipurposeDataset OriginalSettings { get; set; }

        /// <summary>
        /// The hub's own settings as property grid rows.
        /// </summary>
        [XmlIgnore]
        public List<MonitorServer.Styles.PropertyGrid.PropertyGridBasicItem> SettingsItems { get; private set; }

        /// <summary>
        /// The thresholds kept in the hub's settings, for editing.
        /// </summary>
        [XmlIgnore]
        public SyviVik.ViewModels.ThresholdControlViewModel ThresholdControl { get; private set; }

        private MultipurposeDatasetThresholdCollection Thresholds()
        {
            var thresholds = CurrentSettings.GetThresholds(COMMON);
            thresholds.Tag = this;
            return thresholds;
        }

        /// <summary>
        /// The PRPD maps of the hub's channels, as last read with its data.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<PrpdModel> Prpd { get; } = new ObservableCollection<PrpdModel>();

        [XmlIgnore]
        public SlaveDevice SelectedSlave
        {
            get => _selectedSlave;
            set
            {
                _selectedSlave = value;
                OnPropertyChanged(nameof(SelectedSlave));
            }
        }

        /// <summary>
        /// The hub's own data registers with their last values.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<ModbusRegisterModel> Registers { get; } = new ObservableCollection<ModbusRegisterModel>();

        /// <summary>
        /// Lays out the hub's data registers from its template.
        /// </summary>
        public Task CheckRegisters()
        {
            Registers.Clear();
            if (this.GetTemplateByType(out var template))
            {
                // The hub keeps only registers at template addresses, whereas ReadSlaveValues
                // gives slaves every register the layout yields.
                foreach (var register in ModbusRegisterModel.GetModbusRegisters(template, StartAddressModbus).Where(r => r.IsTemplateAddress))
                    Registers.Add(register);
            }
            // HasData and SlavesAvailable are computed, so bindings are told to read them again.
            OnPropertyChanged(nameof(HasData));
            OnPropertyChanged(nameof(SlavesAvailable));
            return Task.CompletedTask;
        }

        public async Task ReadRegisters()
        {
            try
            {
                // IsBusy covers opening, reading and disposing the master, and the finally block
                // clears it even when a read throws.
                IsBusy = true;
                using (var master = await Connection.CreateMasterAsync())
                {
                    await ReadRegisters(master);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task ReadRegisters(IModbusMaster master)
        {
            // The first read lays out the registers; without a template they stay empty and only
            // the PRPD maps are read.
            if (Registers.Count == 0)
                await CheckRegisters();
            if (this.GetTemplateByType(out var template) && Registers.Count > 0)
                await ModbusRegisterModel.ReadAsync(master, Connection.ModbusAddress, template, Registers);
            // The 'P' reply is an Int32 count followed by that many PRPD records; a count of zero
            // or less reads none.
            using (var reader = new BinaryReader(new MemoryStream(await Connection.TransferAsync(master, 'P', new byte[0]))))
            {
                for (int n = reader.ReadInt32(); n > 0; n--)
                {
                    var model = new PrpdModel { Prpd = MultipurposeDatasetPrpd.Read(reader) };
                    model.Channel = model.Prpd.Channel;
                    // A map for a channel already listed replaces that entry in place, and a map
                    // for a new channel is appended. Channels missing from the reply keep their
                    // old maps.
                    var index = Prpd.ToList().FindIndex(p => p.Channel == model.Channel);
                    if (index < 0)
                        Prpd.Add(model);
                    else
                        Prpd[index] = model;
                }
            }
        }

        public override async Task<WaveformDataCollection> ReadWaveformsAsync()
        {
            using (var master = await Connection.CreateMasterAsync())
            {
                // Each call opens and disposes its own master.
                return WaveformDataCollection.FromBytes(await Connection.TransferAsync(master, 'F', new byte[0]));
            }
        }

        /// <summary>
        /// Reads the registers of the active slaves that have a template.
        /// </summary>
        public async Task ReadSlaveValues(IModbusMaster master)
        {
            // Only Active slaves are read, and slaves without a template for their type are
            // skipped.
            foreach (var slave in Slaves.Where(s => s.Status == SlaveDeviceStatus.Active))
            {
                if (!slave.GetTemplateByType(out var template))
                    continue;
                // Layout happens once per slave object; since CurrentSettings rebuilds the slaves,
                // a new dataset means a new layout.
                if (slave.Registers.Count == 0)
                {
                    foreach (var register in ModbusRegisterModel.GetModbusRegisters(template, slave.StartAddressModbus))
                        slave.Registers.Add(register);
                }
                // Every slave is read through the hub's Modbus address, at its own register range.
                await ModbusRegisterModel.ReadAsync(master, Connection.ModbusAddress, template, slave.Registers);
            }
        }

        /// <summary>
        /// The 'R' request carries no payload, and the whole reply is parsed as a settings dataset.
        /// </summary>
        public async Task<MultipurposeDataset> ReadCommonSettingsAsync(IModbusMaster master) =>
            MultipurposeDataset.Parse(await Connection.TransferAsync(master, 'R', new byte[0]));

        /// <summary>
        /// Sends the given parameters; the hub keeps the others as they are.
        /// </summary>
        public async Task WriteCommonSettingsAsync(MultipurposeDataset changes)
        {
            using (var master = await Connection.CreateMasterAsync())
            {
                // The reply is read as ASCII, and anything other than exactly "OK" is thrown as
                // the exception message.
                var reply = Encoding.ASCII.GetString(await Connection.TransferAsync(master, 'W', changes.ToByteArray()));
                if (reply != "OK")
                    throw new Exception(reply);
            }
        }

        public async Task GetVersionAsync(IModbusMaster master)
        {
            var reply = await Connection.ConsoleAsync(master, "VER ?;");
            // A reply "VER abc;" becomes "abc": every "VER" is removed, then spaces and semicolons
            // are trimmed from both ends.
            Version = reply.Replace("VER", string.Empty).Trim().Trim(';').Trim();
        }

        /// <summary>
        /// Two kept slaves may not share a radio address or overlap in their Modbus registers.
        /// </summary>
        public void CheckSlaveAddresses(bool throwError)
        {
            // Pending slaves take no part in the check.
            var kept = Slaves.Where(s => !s.IsPending).ToList();
            // A slave's size is the end of its highest register laid out from 0, that is Address +
            // NumberOfRegisters, or 1 without a template. For example, a last register at 10
            // spanning 2 gives 12.
            var size = kept.ToDictionary(s => s, s => s.GetTemplateByType(out var t) ? ModbusRegisterModel.GetModbusRegisters(t, 0).Max(r => r.Address + r.NumberOfRegisters) : 1);
            // Each ordered pair is tested for a shared radio address, or for b starting inside a's
            // range. With a at 100 and a size of 12, b at 105 clashes and b at 112 does not.
            // Testing both orders catches overlap from either side.
            var clash = kept.FirstOrDefault(a => kept.Any(b => b != a && (b.Address.Address == a.Address.Address
                || a.StartAddressModbus <= b.StartAddressModbus && b.StartAddressModbus < a.StartAddressModbus + size[a])));
            // The message names the first slave found in a clash.
            if (clash != null && throwError)
                throw new Exception($"Slave address conflict: {clash.DisplayName}");
        }

        /// <summary>
        /// True when at least one kept slave has a valid key; false when there are no slaves.
        /// </summary>
        public bool HasValidSlaveKeys() => Slaves.Any(s => s.IsKeyValid() && !s.IsPending);

        public override string ToString() => DisplayName;
    }

    public class HostDeviceCollection
    {
        public ObservableCollection<HostDevice> Devices { get; set; } = new ObservableCollection<HostDevice>();
    }
}
