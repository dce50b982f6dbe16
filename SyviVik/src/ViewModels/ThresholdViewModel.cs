/*
 * View models for editing one dataset threshold and for managing threshold templates of a host
 * device. ThresholdViewModel edits a MultipurposeDatasetThreshold in place: it maps that object's
 * separate boolean flags onto the Type, Level and Sign enums, and routes Value, Address and Group
 * into its single Reference field. Each property notification also calls SetHasChanges on the
 * parent control model, when one is set. GroupInfoModel lists the registers of a slave group;
 * picking a register copies its address, A/B factors and data-type flags into the threshold. The
 * two template view models fill sensor options and build the sensor positions offered for a
 * device.
 */
using JalvaRel.BLE.Mapping;
using JalvaRel.Wdm.DataModel;
using JalvaRel.Wdm.Plugins;
using SyviVik.Resx;
using netExtensionLib.Dataset;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SyviVik.ViewModels
{
    /// <summary>
    /// Edits Source in place. Apart from _address and _group, it holds no copy of the threshold's
    /// state, so every getter reads the current flags.
    /// </summary>
    public class ThresholdViewModel : BaseViewModel
    {
        public ThresholdViewModel(MultipurposeDatasetThreshold source, ThresholdControlViewModel parent)
        {
            Source = source;
            Parent = parent;
        }

        /// <summary>
        /// All values of each enum, exposed for binding as the lists of choices.
        /// </summary>
        public Array Types { get; } = Enum.GetValues(typeof(ThresholdViewModelType));
        public Array Levels { get; } = Enum.GetValues(typeof(ThresholdViewModelLevel));
        public Array Signs { get; } = Enum.GetValues(typeof(ThresholdViewModelSign));

        public float Value
        {
            get
            {
                if (Type == ThresholdViewModelType.Value)
                {
                    return Source.Reference;
                }
                else
                {
                    return float.NaN;
                }
            }
            set
            {
                if (Type == ThresholdViewModelType.Value)
                {
                    Source.Reference = value;
                }
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Holds the entered address while Type is not Address; in Address mode the getter reads
        /// Reference instead. A Reference of 12.7 reads as 12, because the float-to-ushort cast
        /// truncates.
        /// </summary>
        ushort _address;
        /// <summary>
        /// The register referred to; kept as the threshold's reference when the type is Address.
        /// </summary>
        public ushort Address
        {
            get => WithAddress ? (ushort)Source.Reference : _address;
            set
            {
                _address = value;
                if (WithAddress)
                    Source.Reference = value;
                OnPropertyChanged(nameof(Address));
            }
        }
        /// <summary>
        /// Same scheme as _address, used for Group mode.
        /// </summary>
        ushort _group;
        /// <summary>
        /// The group referred to; kept as the threshold's reference when the type is Group.
        /// </summary>
        public ushort Group
        {
            get => WithGroup ? (ushort)Source.Reference : _group;
            set
            {
                _group = value;
                if (WithGroup)
                    Source.Reference = value;
                OnPropertyChanged(nameof(Group));
            }
        }
        public ThresholdControlViewModel Parent { get; }
        public MultipurposeDatasetThreshold Source { get; }
        public bool WithValue => Type == ThresholdViewModelType.Value;
        public bool WithAddress => Type == ThresholdViewModelType.Address;
        public bool WithGroup => Type == ThresholdViewModelType.Group;
        /// <summary>
        /// Address is checked first, then Group, so Address wins if both flags are set. No flag at
        /// all reads as Value.
        /// </summary>
        public ThresholdViewModelType Type
        {
            get
            {
                if (Source.IsReferenceAddress)
                {
                    return ThresholdViewModelType.Address;
                }
                else if (Source.IsReferenceGroup)
                {
                    return ThresholdViewModelType.Group;
                }
                else
                {
                    return ThresholdViewModelType.Value;
                }
            }
            // All three flags are cleared first so that at most one is set. A value outside the
            // three cases leaves all of them false, which the getter then reads as Value.
            set
            {
                Source.IsReferenceAddress = false;
                Source.IsReferenceGroup = false;
                Source.IsReferenceValue = false;
                switch (value)
                {
                    case ThresholdViewModelType.Value:
                        Source.IsReferenceValue = true;
                        break;
                    case ThresholdViewModelType.Address:
                        Source.IsReferenceAddress = true;
                        break;
                    case ThresholdViewModelType.Group:
                        Source.IsReferenceGroup = true;
                        break;
                }
                // The With* properties derive from Type, so they are notified here as well.
                OnPropertyChanged(nameof(Type));
                OnPropertyChanged(nameof(WithValue));
                OnPropertyChanged(nameof(WithAddress));
                OnPropertyChanged(nameof(WithGroup));
            }
        }
        /// <summary>
        /// Alarm is checked before Warning. Normal is stored as both flags false, which is why the
        /// setter's switch has no Normal case.
        /// </summary>
        public ThresholdViewModelLevel Level
        {
            get
            {
                if (Source.Alarm)
                {
                    return ThresholdViewModelLevel.Alarm;
                }
                else if (Source.Warning)
                {
                    return ThresholdViewModelLevel.Warning;
                }
                else
                {
                    return ThresholdViewModelLevel.Normal;
                }
            }
            set
            {
                Source.Alarm = false;
                Source.Warning = false;
                switch (value)
                {
                    case ThresholdViewModelLevel.Warning:
                        Source.Warning = true;
                        break;
                    case ThresholdViewModelLevel.Alarm:
                        Source.Alarm = true;
                        break;
                }
                OnPropertyChanged(nameof(Level));
            }
        }
        /// <summary>
        /// Delta is checked first, then More. Less is also what the getter returns when no flag is
        /// set.
        /// </summary>
        public ThresholdViewModelSign Sign
        {
            get
            {
                if (Source.Delta)
                {
                    return ThresholdViewModelSign.Delta;
                }
                else if (Source.More)
                {
                    return ThresholdViewModelSign.More;
                }
                else
                {
                    return ThresholdViewModelSign.Less;
                }
            }
            set
            {
                Source.More = false;
                Source.Less = false;
                Source.Delta = false;
                switch (value)
                {
                    case ThresholdViewModelSign.Delta:
                        Source.Delta = true;
                        break;
                    case ThresholdViewModelSign.More:
                        Source.More = true;
                        break;
                    case ThresholdViewModelSign.Less:
                        Source.Less = true;
                        break;
                }
                OnPropertyChanged(nameof(Sign));
            }
        }
        /// <summary>
        /// Switching group mode changes which registers are visible, so the selected group's
        /// visible list is rebuilt right away.
        /// </summary>
        public bool IsGroup
        {
            get => Source.IsGroup;
            set
            {
                Source.IsGroup = value;
                OnPropertyChanged(nameof(IsGroup));
                OnPropertyChanged(nameof(CanSelectRegister));
                SelectedGroup?.ResetVisibleRegisters();
            }
        }

        public bool CanSelectRegister => !IsGroup;
        /// <summary>
        /// Derived by looking up Source.Group in Groups, so it returns null when Groups has no
        /// entry with that number. Setting null leaves Source.Group unchanged but still raises the
        /// notifications.
        /// </summary>
        public GroupInfoModel SelectedGroup
        {
            get => Groups.FirstOrDefault(i => i.Group == Source.Group);
            set
            {
                if (value != null)
                {
                    Source.Group = value.Group;
                }
                OnPropertyChanged(nameof(SelectedGroup));
                SelectedGroup?.ResetVisibleRegisters();
            }
        }

        /// <summary>
        /// A plain List, so adding to it raises no collection notification. SelectedGroup searches
        /// it on every read.
        /// </summary>
        public List<GroupInfoModel> Groups { get; } = new List<GroupInfoModel>();

        /// <summary>
        /// Every property notification, including the four raised by the Type setter, marks the
        /// parent control as having changes before the base notification is raised.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            Parent?.SetHasChanges();
            base.OnPropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// One register of one slave in a group. It is shown with a serial-number prefix only when the
    /// visible registers come from more than one serial.
    /// </summary>
    public class SlaveRegisterThreshold
    {
        public SlaveRegisterThreshold(GroupInfoModel parent, SlaveDevice slave)
        {
            Parent = parent;
            ParentSlave = slave;
        }

        public SlaveDevice ParentSlave { get; }

        public GroupInfoModel Parent { get; }

        public uint Serial { get; set; }

        public ModbusRegisterModel Modbus { get; set; }

        /// <summary>
        /// Visible registers with serials 101 and 102 give Count 2, so this is false and ToString
        /// gives "S/N: 101: name". An empty visible list gives Count 0, so the prefix is shown too.
        /// </summary>
        public bool SameSerial => Parent.VisibleRegisters.Select(r => r.Serial).Distinct().Count() == 1;

        public override string ToString()
        {
            if (!SameSerial)
            {
                return $"S/N: {Serial}: {Modbus.Name}";
            }
            else
            {
                return Modbus.Name;
            }
        }
    }

    /// <summary>
    /// Registers holds every register of the group. VisibleRegisters is the subset shown, rebuilt
    /// by ResetVisibleRegisters according to Parent.IsGroup.
    /// </summary>
    public class GroupInfoModel : BaseViewModel
    {
        public GroupInfoModel(ushort group,ThresholdViewModel parent)
        {
            Group = group;
            Parent = parent;
        }

        public ThresholdViewModel Parent { get; }

        public string SlaveType { get; set; }
        public ObservableCollection<SlaveRegisterThreshold> Registers { get; } = new ObservableCollection<SlaveRegisterThreshold>();
        public ObservableCollection<SlaveRegisterThreshold> VisibleRegisters { get; } = new ObservableCollection<SlaveRegisterThreshold>();

        public ushort Group { get; }

        public override string ToString()
        {
            return $"{Resources.SlaveGroup} {Group}";
        }

        /// <summary>
        /// In group mode, only the registers of the first slave are shown. GroupBy keeps the order
        /// of first appearance, and the break stops after that first group. Otherwise every
        /// register is shown. SelectedRegister is notified at the end because it is matched against
        /// the visible list.
        /// </summary>
        public void ResetVisibleRegisters()
        {
            VisibleRegisters.Clear();

            if (Parent.IsGroup)
            {
                foreach (var g in Registers.GroupBy(r => r.ParentSlave))
                {
                    foreach (var c in g)
                    {
                        VisibleRegisters.Add(c);
                    }
                    break;
                }
            }
            else
            {
                foreach (var c in Registers)
                {
                    VisibleRegisters.Add(c);
                }
            }

            OnPropertyChanged(nameof(SelectedRegister));
        }

        /// <summary>
        /// Outside group mode, the threshold's address is compared with Modbus.Address; in group
        /// mode, with Modbus.Source.Address. The result is null when no visible register matches.
        /// </summary>
        public SlaveRegisterThreshold SelectedRegister
        {
            get
            {
                if (!Parent.IsGroup)
                {
                    return VisibleRegisters.FirstOrDefault(r => r.Modbus.Address == Parent.Source.Address);
                }
                else
                {
                    return VisibleRegisters.FirstOrDefault(r => r.Modbus.Source.Address == Parent.Source.Address);
                }
            }
            // Besides the address, this copies the A and B factors and rebuilds the data-type
            // flags. All three flags are cleared first, then set from the data type. For example,
            // Int32 sets IsSigned and Is32Bit but not IsFloat, and any data type not listed leaves
            // all three false. A null value changes nothing but still notifies.
            set
            {
                if (value != null)
                {
                    if (!Parent.IsGroup)
                    {
                        Parent.Source.Address = (ushort)value.Modbus.Address;
                    }
                    else
                    {
                        Parent.Source.Address = value.Modbus.Source.Address;
                    }
                    Parent.Source.A = value.Modbus.Source.A;
                    Parent.Source.B = value.Modbus.Source.B;
                    Parent.Source.IsSigned = false;
                    Parent.Source.IsFloat = false;
                    Parent.Source.Is32Bit = false;
                    switch (value.Modbus.Source.DataType)
                    {
                        case SignalDataType.Float32:
                            
                            Parent.Source.IsSigned = true;
                            Parent.Source.IsFloat = true;
                            Parent.Source.Is32Bit = true;
                            break;
                        case SignalDataType.Int32:
                            Parent.Source.IsSigned = true;
                            Parent.Source.Is32Bit = true;
                            break;
                        case SignalDataType.UInt32:
                            Parent.Source.Is32Bit = true;
                            break;
                        case SignalDataType.Int16:
                            Parent.Source.IsSigned = true;
                            break;
                    }
                }

                OnPropertyChanged(nameof(SelectedRegister));
            }
        }

        /// <summary>
        /// The change mark travels two levels up, through the threshold to its control. The
        /// null-conditional calls keep this working without a parent.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            Parent?.Parent?.SetHasChanges();
            base.OnPropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// Edits user threshold templates for one device. Each template item gets a list of sensor
    /// options with one preselected, and Save writes the chosen option and signal back into the
    /// items.
    /// </summary>
    public class ThresholdTemplateEditorViewModel:BaseViewModel
    {
        /// <summary>
        /// The order matters here: AvailableTypes must be filled from the plugin template before
        /// SetOptions runs, because SetOptions filters the options by it.
        /// </summary>
        public ThresholdTemplateEditorViewModel(List<SlaveThresholdTemplate> userTemplates,HostDeviceBase device)
        {
            Device = device;
            foreach(var i in userTemplates)
            {
                Templates.Add(i);
            }
            // When the device has no plugin template, AvailableTypes stays empty and the items get
            // no options.
            if (HostDevicePluginManager.GetTemplate(device, out var main))
            {
                AvailableTypes = main.EnumerateTypesThreshold().ToList();
            }

            foreach(var item in Templates.SelectMany(j => j.Groups)
                .SelectMany(j => j.Items))
            {
                SetOptions(item);
            }
        }
        /// <summary>
        /// Reads an XML file holding a collection of templates. Each template's items get their
        /// options before the template is appended. Imported templates are not filtered by device
        /// type, and nothing here catches a failure to read or parse the file.
        /// </summary>
        public void Import(string file)
        {
            foreach (var template in netExtensionLib.Xml.SerializationExtension.FileDeserializeAs<ObservableCollection<SlaveThresholdTemplate>>(file))
            {
                foreach(var item  in template.Groups.SelectMany(j => j.Items))
                {
                    SetOptions(item);
                }
                Templates.Add(template);
            }
        }
        /// <summary>
        /// For each item whose selected option is a SensorOption, stores the option's template key
        /// in Types and the selected signal's address in Address. It throws at the first such item
        /// with no signal chosen, and items visited before that keep their new values.
        /// </summary>
        public void Save()
        {
            foreach(var template in Templates)
            {
                foreach(var group in template.Groups)
                {
                    foreach(var item in group.Items)
                    {
                        if(item.SelectedOption is SensorOption so)
                        {
                            item.Types = so.Source.TemplateKey;
                            if(so.SelectedSignal == null)
                            {
                                throw new Exception(Resx.Resources.NoParameterSelected);
                            }
                            item.Address = so.SelectedSignal.Address;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Threshold type keys supported by the device's plugin template; only signal groups with
        /// these keys become options.
        /// </summary>
        public List<string> AvailableTypes { get; } = new List<string>();
        /// <summary>
        /// Makes a new SensorOption for each matching signal group, sorted by name, and appends
        /// them to item.Options. It then preselects the first option whose key is among the item's
        /// types, and within it the signal at the item's address. If no signal is at that address,
        /// SelectedSignal stays null, and Save would throw for this item.
        /// </summary>
        public void SetOptions(SlaveThresholdGroupItem item)
        {
            var options = TemplateHelper.Templates
                .Items.Where(i => AvailableTypes.Contains(i.TemplateKey))
                .OrderBy(i => i.Name)
                .Select(i => new SensorOption(i)).ToList();
            foreach (var opt in options)
            {
                item.Options.Add(opt);
            }

            var option = options.FirstOrDefault(o => item.EnumerateTypes().Any(t => t == o.Source.TemplateKey));
            item.SelectedOption = option;
            if (option != null)
            {
                option.SelectedSignal = option.Signals.FirstOrDefault(s => s.Address == item.Address);
            }
        }
        /// <summary>
        /// A new template is tied to this device's type and tagged with the current thread's
        /// culture name.
        /// </summary>
        public void Add()
        {
            Templates.Add(new SlaveThresholdTemplate()
            {
                Type = Device.Type,
                Name = Resx.Resources.NewTemplate,
                Culture = System.Threading.Thread.CurrentThread.CurrentCulture.Name
            });
        }
        public bool Success { get; set; }
        public HostDeviceBase Device { get; }
        public ObservableCollection<SlaveThresholdTemplate> Templates { get; } = new ObservableCollection<SlaveThresholdTemplate>();

        SlaveThresholdTemplate _selectedTemplate;
        /// <summary>
        /// IsSelected derives from this property, so it is notified together with it.
        /// </summary>
        public SlaveThresholdTemplate SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                _selectedTemplate = value;
                OnPropertyChanged(nameof(SelectedTemplate));
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        public bool IsSelected => SelectedTemplate != null;
    }

    /// <summary>
    /// Wraps a signal group as one selectable sensor type. ToString supplies the group name for
    /// display. SelectedSignal raises no change notification.
    /// </summary>
    public class SensorOption
    {
        public SensorOption(SignalGroup source)
        {
            Source = source;
        }
        public SignalGroup Source { get; }

        public IEnumerable<Signal> Signals => Source.Items;

        public override string ToString()
        {
            return Source.Name;
        }

        Signal selectedSignal = null;
        public Signal SelectedSignal { get => selectedSignal; set { selectedSignal = value; } }
    }

    /// <summary>
    /// Lists the threshold templates available for a device and turns the selected one into sensor
    /// positions that slaves can be assigned to.
    /// </summary>
    public class ThresholdTemplateWindowViewModel : BaseViewModel
    {
        public ThresholdTemplateWindowViewModel(HostDeviceBase device, List<SlaveThresholdTemplate> userTemplates)
        {
            Device = device;
            UserTemplates = userTemplates;
            ResetTemplates();
        }
        /// <summary>
        /// Plugin templates come first in their own order, followed by the user templates of the
        /// same device type, sorted by name. Selecting the first one rebuilds Sensors. With no
        /// plugin template, Templates stays empty, and SelectedTemplate and Sensors keep whatever
        /// they held before.
        /// </summary>
        public void ResetTemplates()
        {
            Templates.Clear();
            if (HostDevicePluginManager.GetTemplate(Device, out var main))
            {
                foreach (var template in main.ThresholdTemplates.Concat(UserTemplates.Where(t=>t.Type == Device.Type).OrderBy(i=>i.Name)))
                {
                    Templates.Add(template);
                }
                SelectedTemplate = Templates.FirstOrDefault();
            }
        }
        public List<SlaveThresholdTemplate> UserTemplates { get; }

        SlaveThresholdTemplate _selectedTemplate;
        public SlaveThresholdTemplate SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                _selectedTemplate = value;
                OnPropertyChanged(nameof(SelectedTemplate));
                HandleTemplateChanged();
            }
        }

        /// <summary>
        /// Candidate slaves are those that are neither pending nor new. Groups with the same name
        /// are merged, in name order. Within a name, items sharing an Index form one position. For
        /// example, two groups named "Left", each with an item at index 1, give one position
        /// "Left/" plus the first item's name, holding both items. A position offers the slaves
        /// whose type is among the first item's types. Any exception ends the rebuild silently,
        /// leaving the positions added before it.
        /// </summary>
        private void HandleTemplateChanged()
        {
            try
            {
                Sensors.Clear();
                if (SelectedTemplate == null)
                {
                    return;
                }
                var slaves = Device.Slaves.Where(s => s.IsPending == false && s.IsNotNew).ToList();
                foreach (var g in SelectedTemplate.Groups.GroupBy(g => g.Name).OrderBy(g=>g.Key))
                {
                    foreach (var gi in g.SelectMany(g => g.Items).GroupBy(s => s.Index))
                    {
                        // GroupBy never yields an empty grouping, so this is always an item.
                        var firstSensor = gi.FirstOrDefault();
                        var position = new SensorPositionViewModel()
                        {
                            Name = g.Key + "/" + firstSensor.Name,
                            ParentGroups = g.ToList(),
                            ParentGroupItems = gi.ToList(),
                            GroupKey = g.Key,
                            PositionKey = gi.Key
                        };
                        position.Slaves.AddRange(slaves.Where(i => firstSensor.EnumerateTypes().Contains(i.Type)));
                        Sensors.Add(position);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Rebuilt in full whenever SelectedTemplate is set.
        /// </summary>
        public ObservableCollection<SensorPositionViewModel> Sensors { get; } = new ObservableCollection<SensorPositionViewModel>();
        public ObservableCollection<SlaveThresholdTemplate> Templates { get; } = new ObservableCollection<SlaveThresholdTemplate>();
        public bool Success { get; set; }
        public HostDeviceBase Device { get; }
    }
    /// <summary>
    /// Описывает место для особого датчика температуры
    /// </summary>
    public class SensorPositionViewModel : BaseViewModel
    {
        /// <summary>
        /// Описание места установки
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The same-named groups (GroupKey) and the items sharing an index (PositionKey) that this
        /// position stands for, kept so that a chosen slave can be applied to all of them.
        /// </summary>
        public List<SlaveThresholdGroup> ParentGroups { get; set; }
        public string GroupKey { get; set; }
        public int PositionKey { get; set; }
        public List<SlaveThresholdGroupItem> ParentGroupItems { get; set; }
        /// <summary>
        /// SelectedSlave raises a notification when set. Slaves is a plain list of candidates,
        /// filled once when the position is built.
        /// </summary>
        SlaveDevice _selectedSlave;
        /// <summary>
        /// Выбранный в данной точке слейв
        /// </summary>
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
        /// Возможные слейв-устройства
        /// </summary>
        public List<SlaveDevice> Slaves { get; } = new List<SlaveDevice>();



    }
}
