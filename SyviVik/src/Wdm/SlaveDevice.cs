/*
 * Device model shared by hubs and their slaves. IDeviceBase gives both a display name, type,
 * serial and Modbus start address; HostDeviceBase is the abstract hub with its observable slave
 * list; SlaveDevice is one slave with its channel settings and status. Setters raise
 * PropertyChanged, also for the properties derived from them (DisplayType and DisplayName from
 * Type, IsStatic from IsPending), so that bindings re-read them. SlaveDeviceAddress turns up to
 * four stored bytes into a radio address.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using JalvaRel.BLE.Mapping;
using SyviVik.DataModel;

namespace JalvaRel.Wdm.DataModel
{
    public enum SlaveDeviceStatus
    {
        Ok,
        Unknown,
        Discovered,
        EncryptionFaulted,
        Added,
        Active
    }

    public enum SlaveDeviceEncryptionState
    {
        None,
        AesEcb
    }

    public interface IDeviceBase
    {
        string DisplayName { get; }
        string DisplayType { get; }
        string Type { get; }
        uint Serial { get; }
        ushort StartAddressModbus { get; }
    }

    /// <summary>
    /// The radio address of a slave, kept in the settings as 4 bytes, low byte first.
    /// </summary>
    public class SlaveDeviceAddress
    {
        public SlaveDeviceAddress(byte[] data)
        {
            // Concat with four zeros and then Take(4) pads short data and cuts long data. For
            // example, {0x12, 0x34} becomes 12 34 00 00, which reads as 0x00003412 on a
            // little-endian machine; an empty array gives 0.
            Address = BitConverter.ToUInt32(data.Concat(new byte[4]).Take(4).ToArray(), 0);
        }

        public uint Address { get; }

        /// <summary>
        /// Always prints eight upper-case hex digits with leading zeros, so 0x3412 prints as
        /// 00003412.
        /// </summary>
        public override string ToString() => Address.ToString("X8");
    }

    public abstract class HostDeviceBase : IDeviceBase, INotifyPropertyChanged
    {
        [XmlIgnore]
        public ObservableCollection<SlaveDevice> Slaves { get; } = new ObservableCollection<SlaveDevice>();

        private string _type;

        public abstract string DisplayName { get; }
        public abstract string DisplayType { get; }

        public string Type
        {
            get => _type;
            // Also notifies DisplayType and DisplayName, so that bindings on them re-read when
            // Type changes.
            set
            {
                _type = value;
                OnPropertyChanged(nameof(Type));
                OnPropertyChanged(nameof(DisplayType));
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        [XmlIgnore]
        public abstract uint Serial { get; }

        /// <summary>
        /// A hub always reports start address 0, whereas each SlaveDevice carries its own settable
        /// StartAddressModbus.
        /// </summary>
        [XmlIgnore]
        public ushort StartAddressModbus => 0;

        /// <summary>
        /// The waveforms the hub recorded last.
        /// </summary>
        public abstract Task<WaveformDataCollection> ReadWaveformsAsync();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// A wireless sensor behind a hub: one channel of the hub's settings.
    /// </summary>
    public class SlaveDevice : IDeviceBase, INotifyPropertyChanged
    {
        private bool _isChecked;
        private bool _isPending;
        /// <summary>
        /// A slave starts as Added until its Status is set to something else.
        /// </summary>
        private SlaveDeviceStatus _status = SlaveDeviceStatus.Added;

        public HostDevice Parent { get; set; }
        public ushort Channel { get; set; }
        public uint Serial { get; set; }
        public ushort StartAddressModbus { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public SlaveDeviceAddress Address { get; set; } = new SlaveDeviceAddress(new byte[4]);
        public byte[] AesKey { get; set; }
        public SlaveDeviceEncryptionState EncryptionStatus { get; set; }
        public ushort Group { get; set; }

        /// <summary>
        /// Added by the user and not yet uploaded.
        /// </summary>
        public bool IsNew { get; set; }

        public bool IsNotNew => !IsNew;

        /// <summary>
        /// Seen by the hub but not kept by it.
        /// </summary>
        public bool IsPending
        {
            get => _isPending;
            // Raises IsStatic as well, because IsStatic has no setter and would otherwise never
            // notify.
            set
            {
                _isPending = value;
                OnPropertyChanged(nameof(IsPending));
                OnPropertyChanged(nameof(IsStatic));
            }
        }

        public bool IsStatic => !IsPending;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public SlaveDeviceStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Uses the template's Name when GetTemplateByType finds one, and falls back to the raw
        /// Type when it returns false.
        /// </summary>
        public string DisplayType => this.GetTemplateByType(out var template) ? template.Name : Type;

        /// <summary>
        /// Type display and Name joined by a space; when Name is null, the result ends with a
        /// trailing space.
        /// </summary>
        public string DisplayName => $"{DisplayType} {Name}";

        /// <summary>
        /// The slave's registers with their last values (HostDevice.ReadSlaveValues).
        /// </summary>
        public ObservableCollection<ModbusRegisterModel> Registers { get; } = new ObservableCollection<ModbusRegisterModel>();

        /// <summary>
        /// A key is valid when it has 16 bytes and is not all zero.
        /// </summary>
        public bool IsKeyValid() => AesKey != null && AesKey.Length == 16 && AesKey.Any(b => b != 0);

        public override string ToString() => DisplayName;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
