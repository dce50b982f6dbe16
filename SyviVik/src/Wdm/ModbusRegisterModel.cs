using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using JalvaRel.BLE;
using JalvaRel.BLE.Mapping;
using Modbus.Device;

namespace JalvaRel.Wdm.DataModel
{
    /// <summary>
    /// Special registers need the template's conversion (two words, scaling); Normal ones are
    /// shown as read.
    /// </summary>
    public enum ModbusReadGroup
    {
        Normal,
        Special
    }

    /// <summary>
    /// One register of a device as the hub shows it over Modbus: the device's start address plus
    /// the signal's offset.
    /// </summary>
    public class ModbusRegisterModel : INotifyPropertyChanged
    {
        private double _value;

        /// <summary>
        /// Name of the register after a device's template: 1 while the hub has fresh data from the
        /// device, 0 after its timeout.
        /// </summary>
        public static string TimeoutRegister { get; set; } = "Timeout";

        public Signal Source { get; set; }
        public string Name { get; set; }
        public int Address { get; set; }
        public int SourceAddress { get; set; }
        public int NumberOfRegisters { get; set; }
        public int DisplayAddress => Address + 1;
        public bool IsTemplateAddress { get; set; }
        public ModbusReadGroup ReadGroup { get; set; }

        public string Type
        {
            get
            {
                switch (Source.DataType)
                {
                    case SignalDataType.Signed:
                    case SignalDataType.I16mod1:
                        return "int16";
                    case SignalDataType.Float:
                        return "float32";
                    case SignalDataType.U32I:
                        return "uint32";
                    case SignalDataType.I32I:
                        return "int32";
                    default:
                        return "uint16";
                }
            }
        }

        public double Value
        {
            get => _value;
            set
            {
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        /// <summary>
        /// The template's registers from startAddress, then the timeout register after them.
        /// </summary>
        public static IEnumerable<ModbusRegisterModel> GetModbusRegisters(SignalGroup template, int startAddress)
        {
            var size = 0;
            foreach (var signal in template.Items)
            {
                var count = signal.DataType == SignalDataType.Float || signal.DataType == SignalDataType.U32I || signal.DataType == SignalDataType.I32I ? 2 : 1;
                size = Math.Max(size, signal.Address + count);
                yield return new ModbusRegisterModel
                {
                    Source = signal,
                    Name = signal.Name,
                    SourceAddress = signal.Address,
                    Address = startAddress + signal.Address,
                    NumberOfRegisters = count,
                    IsTemplateAddress = true,
                    ReadGroup = (signal.DataType == SignalDataType.U16 || signal.DataType == SignalDataType.Note) && signal.A == 1 && signal.B == 0 ? ModbusReadGroup.Normal : ModbusReadGroup.Special
                };
            }
            yield return new ModbusRegisterModel
            {
                Source = new Signal { Address = (ushort)size, Name = TimeoutRegister },
                Name = TimeoutRegister,
                SourceAddress = size,
                Address = startAddress + size,
                NumberOfRegisters = 1
            };
        }

        /// <summary>
        /// Reads the registers as one block and sets their values through the template.
        /// </summary>
        public static async Task ReadAsync(IModbusMaster master, byte modbusAddress, SignalGroup template, IList<ModbusRegisterModel> registers)
        {
            var first = registers.Min(r => r.Address);
            var words = await Task.Run(() => master.ReadHoldingRegisters(modbusAddress, (ushort)first, (ushort)(registers.Max(r => r.Address + r.NumberOfRegisters) - first)));
            var offset = first - registers.Min(r => r.SourceAddress);
            var set = new BleSignalSet();
            set.Signals.AddRange(words.Select((w, i) => new BleSignal { Address = (ushort)(first - offset + i), Value = w }));
            var device = new BleDevice { Template = template };
            SignalValueProcessor.SetValues(device, set, DateTime.Now);
            foreach (var register in registers)
                register.Value = device.Values.FirstOrDefault(v => v.SourceSignal.Address == register.SourceAddress)?.Value ?? words[register.Address - first];
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
