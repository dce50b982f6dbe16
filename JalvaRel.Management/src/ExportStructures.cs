/*
 * Defines a setpoint record for export and three view models for a function replacement window.
 * The setpoint raises PropertyChanged for its editable values and marks itself dirty on each
 * notification. It also offers string wrappers that parse nullable numbers and can compare or
 * clone itself. Init rolls back every register of the device and builds groups named
 * "group/register", with one item per variant variable that holds candidate devices and an address
 * per device type. Save reads those groups, so Init has to run first. It then clears, rewrites and
 * saves the function of each register that has replacement options.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Serialization;
using JalvaRel.Data;
using netExtensionLib.Xml;

namespace JalvaRel.Management
{
    /// <summary>
    /// Структура уставки экспорта.
    /// </summary>
    public sealed class ExportSetpoint : INotifyPropertyChanged
    {
        /// <summary>
        /// Public parameterless constructor, the form XmlSerializer needs to create instances; the
        /// XmlIgnore attributes in this class are aimed at that serializer.
        /// </summary>
        public ExportSetpoint()
        {
        }

        /// <summary>
        /// Коллекция типов уставок.
        /// </summary>
        [XmlIgnore]
        public string[] ThresholdTypes
        {

            get
            {
                // Fetched anew on every read and marked XmlIgnore, so the list is never written
                // into the exported setpoint.
                return InvaConstants.SetpointTypes.All();

            }

        }

        /// <summary>
        /// Коллекция режимов работы уставок.
        /// </summary>
        [XmlIgnore]
        public string[] ThresholdModes
        {

            get
            {

                return InvaConstants.SetpointModes.All();

            }

        }

        #region Поля
        /// <summary>
        /// Set to true by OnPropertyChanged on every notification. Nothing in this class sets it
        /// back to false, so the owner has to clear it through the setter after loading the values
        /// into the model.
        /// </summary>
        private bool _hasChanges;
        #endregion


        #region Свойства
        /// <summary>
        /// Флаг. Устанавливается в True, если параметр уставки был изменен, но еще не загружен в модель.
        /// </summary>
        [XmlIgnore]
        public bool HasChanges
        {
            get { return _hasChanges;}
            // Raises no notification, so clearing the flag does not mark the object dirty again.
            set { _hasChanges = value; }
        }
        /// <summary>
        /// Уникальный ID уставки.
        /// </summary>
        [XmlIgnore]
        public uint Id { get; set; }

        private string _type;
        /// <summary>
        /// Тип уставки.
        /// </summary>
        public string Type
        {
            get { return _type; }
            set
            {
                // The equality check skips both the notification and the dirty flag when the same
                // text is assigned again.
                if (_type == value) return;
                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        private string _mode;
        /// <summary>
        /// Режим срабатывания уставки.
        /// </summary>
        public string Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value) return;
                _mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }

        private bool _isAddr;
        /// <summary>
        /// Задавать уставку адресом регистра.
        /// </summary>
        public bool IsAddr
        {
            get { return _isAddr; }
            set
            {
                if (_isAddr == value) return;
                _isAddr = value;
                OnPropertyChanged(nameof(IsAddr));
            }
        }

        #endregion

        #region Конвертеры
        private static double? Dback(string text)
        {
            try
            {
                return string.IsNullOrEmpty(text) ? null : (double?)Convert.ToDouble(text);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Formats with the current culture, matching Dback, so a value shown and then edited back
        /// parses under the same rules.
        /// </summary>
        private static string DConvert(double? value)
        {
            return value.HasValue ? value.Value.ToString() : null;
        }
        /// <summary>
        /// Anything outside 0–65535 or not an integer gives null, because the Overflow or Format
        /// exception is swallowed. For example, "70000", "-1" and "1.5" all give null.
        /// </summary>
        private static ushort? Uback(string text)
        {
            try
            {
                return string.IsNullOrEmpty(text) ? null : (ushort?)Convert.ToUInt16(text);
            }
            catch
            {
                return null;
            }
        }

        private static string UConvert(ushort? value)
        {
            return value.HasValue ? value.Value.ToString() : null;
        }
        #endregion

        #region Свойства уставки

        private double _value;
        /// <summary>
        /// Заначение уставки,
        /// </summary>
        public double Value
        {
            get { return _value; }
            set
            {
                // Exact double comparison; an assignment that changes the value notifies both
                // Value and FValue, so float bindings refresh too.
                if (_value == value) return;
                _value = value;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(FValue));
            }
        }
        /// <summary>
        /// Число с плавающей запятой. Аналог Value.
        /// </summary>
        [XmlIgnore]
        public float FValue
        {
            // Narrowing to float loses precision. For example, Value 0.1 reads back as
            // 0.100000001490116 when widened again.
            get { return (float)Value; }
            set 
            { 
                // Storing a float widens it, so FValue = 0.1f leaves Value at 0.100000001490116,
                // not 0.1. A real change notifies FValue twice, once through Value and once below.
                // Assigning the same number still raises FValue and marks the object dirty.
                Value = value; 
                OnPropertyChanged(nameof(FValue)); 
            }
        }

        private ushort? _activity;
        /// <summary>
        /// Адрес регистра - статуса работы уставки.
        /// </summary>
        public ushort? Activity
        {
            get { return _activity; }
            set
            {
                // Unlike Type, Mode and IsAddr, there is no equality check, so assigning the same
                // address still notifies and sets HasChanges.
                _activity = value;
                OnPropertyChanged(nameof(Activity));
            }
        }

        /// <summary>
        /// Адрес регистра - статуса работы уставки.
        /// </summary>
        [XmlIgnore]
        public string SActivity
        {
            get { return UConvert(Activity); }
            // Text that cannot be parsed does not keep the old address; it clears Activity to
            // null. For example, "abc" sets Activity to null. Activity is notified first, then
            // SActivity.
            set { Activity = Uback(value); OnPropertyChanged(nameof(SActivity)); }
        }

        private ushort? _activityAll;
        /// <summary>
        /// Адрес регистра, отображающего суммарное состояние уставок.
        /// </summary>
        public ushort? ActivityAll
        {
            get { return _activityAll; }
            set
            {
                _activityAll = value;
                OnPropertyChanged(nameof(ActivityAll));
            }
        }
        /// <summary>
        /// Адрес регистра, отображающего суммарное состояние уставок.
        /// </summary>
        [XmlIgnore]
        public string SActivityAll
        {
            get { return UConvert(ActivityAll); }
            // Same parsing as SActivity: empty or invalid text stores null.
            set { ActivityAll = Uback(value); OnPropertyChanged(nameof(SActivityAll)); }
        }

        private ushort? _activityAllBit;
        /// <summary>
        /// Номер бита регистра, отображающего суммарное состояние уставок.
        /// </summary>
        public ushort? ActivityAllBit
        {
            get { return _activityAllBit; }
            set
            {
                _activityAllBit = value;
                OnPropertyChanged(nameof(ActivityAllBit));
            }
        }
        /// <summary>
        /// Номер бита регистра, отображающего суммарное состояние уставок.
        /// </summary>
        [XmlIgnore]
        public string SActivityAllBit
        {
            get { return UConvert(ActivityAllBit); }
            // Any value in 0–65535 is accepted as a bit number; no narrower range is checked here.
            set { ActivityAllBit = Uback(value); OnPropertyChanged(nameof(SActivityAllBit)); }
        }

        private ushort? _useAddress;
        /// <summary>
        /// Адрес регистра для динамической уставки.
        /// </summary>
        public ushort? UseAddress
        {
            get { return _useAddress; }
            set
            {
                _useAddress = value;
                OnPropertyChanged(nameof(UseAddress));
            }
        }
        /// <summary>
        /// Адрес регистра для динамической уставки.
        /// </summary>
        [XmlIgnore]
        public string SUseAddress
        {
            get { return UConvert(UseAddress); }
            // Empty or invalid text clears UseAddress to null instead of rejecting the input.
            set { UseAddress = Uback(value); OnPropertyChanged(nameof(SUseAddress)); }
        }

        private double? _useValue;
        /// <summary>
        /// Значение уставки для динамического регистра.
        /// </summary>
        public double? UseValue
        {
            get { return _useValue; }
            set
            {
                _useValue = value;
                OnPropertyChanged(nameof(UseValue));
            }
        }
        /// <summary>
        /// Значение уставки для динамического регистра.
        /// </summary>
        [XmlIgnore]
        public string SUseValue
        {
            get { return DConvert(UseValue); }
            // Parsed with Dback, so culture rules apply. Unlike Value, this value can be null,
            // which is what empty or invalid text produces.
            set { UseValue = Dback(value); OnPropertyChanged(nameof(SUseValue)); }
        }

        #endregion

        #region Уведомление об изменении значений
        /// <summary>
        /// Проверяет соответствие объекта заданной структуре. Используется для проверок целостности загружаемой структуры.
        /// </summary>
        public bool IsSame(ExportSetpoint other)
        {
            // The other setpoint must not be null. Id is not part of the comparison, and Value and
            // UseValue are compared exactly.
            if (Type != other.Type) return false;
            if (Mode != other.Mode) return false;
            // Lifted nullable comparison: null equals null, but null and 0 count as different.
            if (UseAddress != other.UseAddress) return false;
            if (UseValue != other.UseValue) return false;
            if (Value != other.Value) return false;
            if (ActivityAll != other.ActivityAll) return false;
            if (Activity != other.Activity) return false;
            if (ActivityAllBit != other.ActivityAllBit) return false;
            if (IsAddr != other.IsAddr) return false;
            // HasChanges and the derived FValue are not compared, so a dirty copy with the same
            // values still counts as the same.
            return true;
        }

        /// <summary>
        /// Создает копию структуры.
        /// </summary>
        public ExportSetpoint Clone()
        {
            // The copy comes from serializing to a string and deserializing that string, not from
            // copying members. It holds only what the serializer writes, and members marked
            // XmlIgnore, such as Id, are left out of XmlSerializer output.
            return this.StringSerializeAs<ExportSetpoint>().StringDeserializeAs<ExportSetpoint>();
        }
        /// <summary>
        /// Событие изменения свойства
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The event fires before the flag is set, so a handler that reads HasChanges during
            // the event still sees the old value. The HasChanges setter raises nothing, so this
            // cannot recurse.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            HasChanges = true;
        }
        #endregion
    

    }


	public class FunctionReplacementWindowViewModel : BaseViewModel
    {
        public ObservableCollection<FunctionReplacementGroupViewModel> Groups { get; } = new ObservableCollection<FunctionReplacementGroupViewModel>();

        /// <summary>
        /// Only stores its arguments; Groups stays empty until Init runs.
        /// </summary>
        public FunctionReplacementWindowViewModel(ExportDevice device, IEnumerable<InvaObject> objects, InvaObject parent)
        {
            Device = device;
            Objects = objects;
            Parent = parent;
        }

        public InvaObject Parent { get; }

        public IEnumerable<InvaObject> Objects { get; }

        public ExportDevice Device { get; }

        public async Task Save()
        {
            try
            {
                // Busy for the whole save; the finally block clears it even when validation or a
                // register call throws.
                IsBusy = true;
                // Validation runs before any register is touched, so an item with no device aborts
                // the save with no function cleared. With Groups empty the check passes. Every
                // register with options is then cleared and saved again with no variable
                // rewritten.
                if (Groups.SelectMany(g => g.Items).Any(d => d.Device == null))
                    throw new Exception("Device is not defined!");

                foreach (var group in Device.GetAllGroups())
                    foreach (var reg in group.Children)
                    {
                        if (reg.HasFunctionReplacementOptions)
                        {
                            await reg.ClearRegisterFunc(ConnectionManager.ConnectionString);
                            foreach (var variant in reg.Settings.Variants)
                            {
                                // An item is matched by the register Id it stored and by the
                                // variable key. An item whose Reg came from another register with
                                // the same group and register name does not match here.
                                var fr = Groups.SelectMany(g => g.Items).FirstOrDefault(i => i.Reg.Id == reg.Id && i.Key == variant.Variable);
                                if (fr != null && reg.Function != null)
                                {
                                    var variable = reg.Function.Variables.FirstOrDefault(j => j.Value == variant.Variable);
                                    // Only variables that already carry a device key are moved to
                                    // the selected device; the others keep their binding.
                                    if (variable.DeviceKey.HasValue)
                                    {
                                        variable.DeviceKey = fr.Device.UniqueDeviceNumber;
                                        // For a device taken from Devices the key exists, because
                                        // Init adds an address for each variant's device type
                                        // before adding a device of that type. A Device of any
                                        // other type makes the indexer throw KeyNotFoundException.
                                        variable.Address = fr.AddressByDevice[fr.Device.Type];
                                    }
                                }
                            }

                            await reg.SaveRegisterFunc(ConnectionManager.ConnectionString);

                        }
                    }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task Init()
        {
            try
            {
                IsBusy = true;
                // Cleared first, so calling Init again rebuilds the groups instead of appending
                // duplicates.
                Groups.Clear();
                foreach (ExportGroup group in Device.GetAllGroups())
                    foreach (var r in group.Children)
                    {
                        // Every register is rolled back, even one without replacement options,
                        // before its settings are read.
                        await r.RollbackAsync();
                        if (r.HasFunctionReplacementOptions)
                        {
                            // For example, group "Main" and register "Reg1" give "Main/Reg1".
                            // Registers whose group and register names coincide share one group
                            // view model.
                            var name = group.Name + "/" + r.Name;
                            var fr = Groups.FirstOrDefault(g => g.Name == name);
                            if (fr == null)
                            {
                                fr = new FunctionReplacementGroupViewModel() { Name = name };
                                Groups.Add(fr);
                            }
                            foreach (var variant in r.Settings.Variants)
                            {
                                var item = fr.Items.FirstOrDefault(i => i.Key == variant.Variable);
                                if (item == null)
                                {
                                    // The first register to bring a key stays as Reg. Later
                                    // registers in a shared group only add addresses and devices
                                    // to that item.
                                    item = new FunctionReplacementOptionViewModel() { Key = variant.Variable, Reg = r };
                                    fr.Items.Add(item);
                                }

                                // The first address for a device type wins. For example, variants
                                // (TypeA, 10) then (TypeA, 20) keep 10.
                                if (!item.AddressByDevice.ContainsKey(variant.DeviceType))
                                {
                                    item.AddressByDevice.Add(variant.DeviceType, (uint)variant.Address);
                                }

                                // Only the first device of the parent that has that type is
                                // offered. It is added without a duplicate check, so two variants
                                // of one type under the same key list it twice.
                                var device = Parent.GetAllDevices().FirstOrDefault(dev => dev.Type == variant.DeviceType);
                                if (device != null)
                                    item.Devices.Add(device);
                            }

                            foreach (var item in fr.Items)
                            {
                                // The first candidate becomes the default choice. An item with no
                                // candidate keeps Device null, which makes Save throw.
                                if (item.Devices.Count > 0)
                                    item.Device = item.Devices[0];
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

    public class FunctionReplacementGroupViewModel : BaseViewModel
    {
        public string Name { get; set; }

        public ObservableCollection<FunctionReplacementOptionViewModel> Items { get; } = new ObservableCollection<FunctionReplacementOptionViewModel>();
    }

    public class FunctionReplacementOptionViewModel : BaseViewModel
    {
        private ExportDevice _device;
        private ExportRegister _reg;


        public string Key { get; set; }

        public ExportDevice Device
        {
            get { return _device; }
            set
            {
                _device = value;
                OnPropertyChanged(nameof(Device));
            }
        }

        public ExportRegister Reg
        {
            get { return _reg; }
            set
            {
                _reg = value;
                OnPropertyChanged(nameof(Reg));
            }
        }

        public ObservableCollection<ExportDevice> Devices { get; } = new ObservableCollection<ExportDevice>();

        /// <summary>
        /// Keyed by device type string; holds the register address that Save writes when a device
        /// of that type is chosen.
        /// </summary>
        public Dictionary<string, uint> AddressByDevice { get; } = new Dictionary<string, uint>();
    }
}
