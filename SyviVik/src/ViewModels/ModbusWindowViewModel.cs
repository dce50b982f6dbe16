/*
 * Two view models for a host device's slaves. ModbusWindowViewModel builds a register list from a
 * slave's template and reads it over Modbus, either on demand or once a second while Poll is on.
 * ThresholdControlViewModel wraps a device's threshold collection in one ThresholdViewModel per
 * threshold and gives each one groups of slave registers to choose from. Every edit, removal or
 * addition writes the whole threshold list back into the device's current settings, and
 * CanSetChanges holds off those writes while the items are being rebuilt.
 */
using JalvaRel.BLE;
using JalvaRel.BLE.Mapping;
using JalvaRel.Wdm.DataModel;
using JalvaRel.Wdm.Plugins;
using SyviVik.DataModel;
using SyviVik.Resx;
using Modbus.Device;
using netExtensionLib.Dataset;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace SyviVik.ViewModels
{
    public class ModbusWindowViewModel : BaseViewModel
    {
        private bool _poll;
        private bool _polling;

        public ObservableCollection<ModbusRegisterModel> Registers { get; } = new ObservableCollection<ModbusRegisterModel>();

        /// <summary>
        /// Registers is filled only when the slave's template is found. Without a template the
        /// constructor throws, so no instance ever has a null Template.
        /// </summary>
        public ModbusWindowViewModel(SlaveDevice slave)
        {
            Slave = slave;
            if (slave.GetTemplateByType(out var template))
            {
                Template = template;
                foreach (var item in ModbusRegisterModel.GetModbusRegisters(template, slave.StartAddressModbus))
                {
                    Registers.Add(item);
                }
            }

            if (Template is null)
            {
                throw new Exception(Resources.CntFindDeviceTemplate);
            }
        }

        public bool Poll
        {
            get => _poll;
            set
            {
                // Setting the same value is ignored, and a loop still waiting out its delay goes on
                // when Poll turns on again, so no second polling loop starts.
                if (_poll == value)
                {
                    return;
                }

                _poll = value;
                // PollDevice sets _polling before its first await, so _polling is already true
                // when this setter returns.
                if (value && !_polling)
                {
                    PollDevice();
                }
                OnPropertyChanged(nameof(Poll));
            }
        }

        public bool IsAborted { get; set; }

        /// <summary>
        /// The loop ends once Poll is off or IsAborted is set. While the parent is busy it only
        /// waits a second and skips the read. Otherwise it refreshes and then waits a second.
        /// </summary>
        private async void PollDevice()
        {
            _polling = true;
            while (Poll && !IsAborted)
            {
                try
                {
                    if(Slave.Parent != null && Slave.Parent.IsBusy)
                    {
                        await Task.Delay(1000);
                        continue;
                    }

                    await Refresh();
                    await Task.Delay(1000);
                }
                catch
                {
                    // Any failed read, including the TimeoutException for an empty reply, turns
                    // polling off through the setter, so listeners see Poll change to false.
                    Poll = false;
                    break;
                }
            }
            _polling = false;
        }

        public SignalGroup Template { get; }

        public SlaveDevice Slave { get; }

        public async Task Refresh()
        {
            try
            {
                // With no registers the method returns before IsBusy is set, but the finally block
                // still sets IsBusy to false.
                if (Registers.Count == 0)
                {
                    return;
                }

                IsBusy = true;
                // One master serves every read group in this refresh and is disposed when the
                // method ends.
                using var master = await Slave.Parent.Connection.CreateMasterAsync();
                foreach (var signalGroup in Registers.GroupBy(r => r.ReadGroup))
                {
                    var startAddress = (ushort)signalGroup.Min(g => g.Address);
                    var firstRegister = signalGroup.OrderBy(g => g.Address).FirstOrDefault();
                    var lastRegister = signalGroup.OrderBy(g => g.Address).LastOrDefault();
                    // The read covers the group from its first register up to the end of its last
                    // one. For example, source addresses 10 and 14 with the last register 2 words
                    // wide give 14 - 10 + 2 = 6 words.
                    var count = (ushort)(lastRegister.SourceAddress - firstRegister.SourceAddress + lastRegister.NumberOfRegisters);

                    var words = await Task.Run(() => master.ReadHoldingRegisters(Slave.Parent.Connection.ModbusAddress, startAddress, count));
                    if (words.Length == 0) throw new TimeoutException();
                    // Special registers are decoded through the template. Each word becomes a
                    // signal at the first source address plus its index, SignalValueProcessor
                    // turns those signals into values, and each value is matched back to a
                    // register by source address and rounded to 4 decimals.
                    if (signalGroup.Key == ModbusReadGroup.Special)
                    {
                        var set = new BleSignalSet();
                        var device = new BleDevice() { Template = Template };
                        for (int i = 0; i < words.Length; i++)
                        {
                            set.Signals.Add(new BleSignal() { Address = (ushort)(i + firstRegister.SourceAddress), Value = words[i] });
                        }
                        SignalValueProcessor.SetValues(device, set, DateTime.Now);
                        foreach (var (M, S) in signalGroup.Join(device.Values, a => a.SourceAddress, b => b.SourceSignal.Address, (a, b) => (a, b)))
                        {
                            M.Value = Math.Round(S.Value, 4);
                        }
                    }
                    else
                    {
                        // Word i goes to the register whose SourceAddress equals the first source
                        // address plus i. A register therefore receives only the word at its own
                        // address, and a register with no match keeps its old value.
                        foreach (var (M, V) in signalGroup.Join(words.Select((v, i) => new { Address = firstRegister.SourceAddress + i, Value = v }), a => a.SourceAddress, b => b.Address, (a, b) => (a, b)))
                        {
                            M.Value = V.Value;
                        }
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
    }

    public class ThresholdControlViewModel : BaseViewModel
    {
        public ObservableCollection<ThresholdViewModel> Items { get; } = new ObservableCollection<ThresholdViewModel>();

        /// <summary>
        /// Device is null when the collection's Tag is not a HostDevice. CanSetChanges turns on
        /// only after every item is built.
        /// </summary>
        public ThresholdControlViewModel(MultipurposeDatasetThresholdCollection thresholds)
        {
            Source = thresholds;
            Device = thresholds.Tag as HostDevice;
            foreach (var item in Source.Thresholds)
            {
                var threshold = new ThresholdViewModel(item, this);
                SetThresholdGroups(threshold);
                Items.Add(threshold);
            }
            CanSetChanges = true;
        }

        /// <summary>
        /// Rebuilds the thresholds from a template model. All parent groups that share a name get
        /// the same group number, starting at 1, and the slaves of sensors in those groups are
        /// given that number.
        /// </summary>
        public void Setup(ThresholdTemplateWindowViewModel model)
        {
            CanSetChanges = false;
            Items.Clear();
            byte group = 1;
            // Only slaves that are neither pending nor new are regrouped.
            var slaves = Device.Slaves.Where(s => !s.IsPending && s.IsNotNew).ToList();
            foreach (var groupName in model.Sensors.SelectMany(i => i.ParentGroups).Select(i => i.Name).Distinct())
            {
                foreach (var sg in model.Sensors.SelectMany(i => i.ParentGroups).Where(g => g.Name == groupName).Distinct())
                {
                    var first = sg.Items.FirstOrDefault();
                    // The threshold takes its address from the group's first item, so a group with
                    // no items throws here.
                    var m = new MultipurposeDatasetThreshold()
                    {
                        IsGroup = true,
                        Group = group,
                        Address = (ushort)first.Address,
                    };
                    foreach (var d in model.Sensors.Where(s => s.GroupKey == sg.Name))
                    {
                        d.SelectedSlave.Group = group;
                    }
                    m.Reference = sg.Threshold;
                    m.Delta = sg.Delta;
                    m.More = sg.More;
                    m.Less = sg.Less;
                    m.Alarm = false;
                    m.Warning = false;
                    // A RefValue state makes the threshold an alarm, and any other state makes it
                    // a warning.
                    if (sg.State == TypeNotificationState.RefValue)
                    {
                        m.Alarm = true;
                    }
                    else
                    {
                        m.Warning = true;
                    }

                    Items.Add(new ThresholdViewModel(m, this));
                }

                group++;
            }
            // Slaves chosen by no sensor share the next free number. For example, two group names
            // use groups 1 and 2, so the rest get 3.
            foreach (var item in slaves.Except(model.Sensors.Select(d => d.SelectedSlave)))
            {
                item.Group = group;
            }

            // The thresholds' groups are built once every slave has its new group, so no slave
            // is matched by the group number an earlier template gave it.
            foreach (var item in Items)
            {
                SetThresholdGroups(item);
                if (item?.SelectedGroup?.SelectedRegister != null)
                {
                    // Assigning the selected register to itself makes its setter run again against
                    // the new groups.
                    item.SelectedGroup.SelectedRegister = item.SelectedGroup.SelectedRegister;
                }
            }

            CanSetChanges = true;
            // One write is made after the whole rebuild instead of one per item.
            SetHasChanges();
        }

        /// <summary>
        /// For each pair of slave type and group number not already in the threshold's groups, this
        /// adds a GroupInfoModel filled with the template registers of every slave in that pair.
        /// Groups that already exist are left as they are.
        /// </summary>
        private void SetThresholdGroups(ThresholdViewModel threshold)
        {
            var slaves = Device.Slaves.Where(s => !s.IsPending && s.IsNotNew).ToList();
            foreach (var s in slaves.OrderBy(s => s.Group))
            {
                var existing = threshold.Groups.FirstOrDefault(g => g.SlaveType == s.Type && g.Group == s.Group);
                if (existing is null)
                {
                    existing = new GroupInfoModel(s.Group, threshold) { SlaveType = s.Type };
                    foreach (var device in slaves.Where(d => d.Group == existing.Group && d.Type == existing.SlaveType))
                    {
                        if (device.GetTemplateByType(out var template))
                        {
                            foreach (var register in ModbusRegisterModel.GetModbusRegisters(template, device.StartAddressModbus))
                            {
                                existing.Registers.Add(new SlaveRegisterThreshold(existing, device) { Serial = device.Serial, Modbus = register });
                            }
                        }
                    }
                    existing.ResetVisibleRegisters();
                    threshold.Groups.Add(existing);
                }
            }
        }

        public bool CanSetChanges { get; set; }

        /// <summary>
        /// Does nothing while CanSetChanges is false. Otherwise it marks the device as changed and
        /// hands every item's source threshold to UpdateThresholds in one new collection. Any
        /// exception is swallowed.
        /// </summary>
        public void SetHasChanges()
        {
            try
            {
                if (!CanSetChanges)
                {
                    return;
                }

                Device.HasSettingsChanges = true;
                var thresholds = new MultipurposeDatasetThresholdCollection();
                foreach (var item in Items)
                {
                    thresholds.Thresholds.Add(item.Source);
                }
                Device.CurrentSettings.UpdateThresholds(thresholds, ushort.MaxValue);
            }
            catch{}
        }

        public void Remove(ThresholdViewModel threshold)
        {
            Items.Remove(threshold);
            SetHasChanges();
        }

        public HostDevice Device { get; }

        public MultipurposeDatasetThresholdCollection Source {get;}

        /// <summary>
        /// Writes are held off while the new threshold is built. The finally block turns them back
        /// on and writes once, even if building the threshold throws.
        /// </summary>
        public void AddNew()
        {
            try
            {
                CanSetChanges = false;
                var m = new MultipurposeDatasetThreshold();
                var threshold = new ThresholdViewModel(m, this);
                SetThresholdGroups(threshold);
                Items.Add(threshold);
            }
            finally
            {
                CanSetChanges = true;
                SetHasChanges();
            }
        }
    }
}
