/*
 * Turns raw register words from a device into scaled values using the device's template. SetValues
 * indexes the words by address and decodes each template signal from its word, and for 32-bit
 * types from the next word too. It appends A * raw + B with the given time to the device's Values,
 * which it does not clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaRel.BLE.Mapping;

namespace JalvaRel.BLE
{
    /// <summary>
    /// One raw register word of a device.
    /// </summary>
    public class BleSignal
    {
        public ushort Address { get; set; }
        public ushort Value { get; set; }
    }

    public class BleSignalSet
    {
        public List<BleSignal> Signals { get; } = new List<BleSignal>();
    }

    public class BleValue
    {
        public Signal SourceSignal { get; set; }
        public double Value { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>
    /// A device of a template and the values computed for it.
    /// </summary>
    public class BleDevice
    {
        public SignalGroup Template { get; set; }
        public List<BleValue> Values { get; } = new List<BleValue>();
    }

    public static class SignalValueProcessor
    {
        /// <summary>
        /// Computes A * raw + B for every template signal whose words are in the set.
        /// </summary>
        public static void SetValues(BleDevice device, BleSignalSet set, DateTime time)
        {
            // Where an address appears twice, the first word wins.
            var words = set.Signals.GroupBy(s => s.Address).ToDictionary(g => g.Key, g => g.First().Value);
            foreach (var signal in device.Template.Items)
            {
                if (!words.TryGetValue(signal.Address, out var w0))
                    continue;
                // Without the following word, w1 stays 0, so a 32-bit signal is still decoded
                // rather than skipped.
                words.TryGetValue((ushort)(signal.Address + 1), out var w1);
                double raw;
                switch (signal.DataType)
                {
                    case SignalDataType.Signed:
                    case SignalDataType.I16mod1:
                        raw = (short)w0;
                        break;
                    case SignalDataType.Float:
                        // Float puts the first word high: w0 0x3F80 and w1 0 give the bits
                        // 0x3F800000, which is 1.0.
                        raw = BitConverter.Int32BitsToSingle(w0 << 16 | w1);
                        break;
                    case SignalDataType.U32I:
                        // The low word comes first: w0 1 and w1 2 give 0x00020001, which is
                        // 131073. The uint cast turns a negative int back into the full unsigned
                        // value.
                        raw = (uint)(w1 << 16 | w0);
                        break;
                    case SignalDataType.I32I:
                        raw = w1 << 16 | w0;
                        break;
                    default:
                        raw = w0;
                        break;
                }
                device.Values.Add(new BleValue { SourceSignal = signal, Value = raw * signal.A + signal.B, Time = time });
            }
        }
    }
}
