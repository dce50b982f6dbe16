/*
 * Formats a HostConnection as one line of display text for a one-way binding. The line is the
 * endpoint (a USB label, IP:port or serial) followed by the localized Modbus address in
 * parentheses.
 */
using System;
using Avalonia;
using Avalonia.Data.Converters;
using SyviVik.Resx;
using JalvaRel.Wdm.DataModel;

namespace SyviVik.Views
{
    class ConnectionInfoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a HostConnection, and any connection type without a case
            // below, falls through to null.
            if (value is HostConnection connection)
            {
                switch (connection.Type)
                {
                    case HostConnectionType.Usb:
                        return string.Format("{0} ({1}: {2})", Resources.Usb, Resources.ModbusAddress, connection.ModbusAddress);
                    case HostConnectionType.Ip:
                        return string.Format("{0}:{1} ({2}: {3})", connection.Ip, connection.Port, Resources.ModbusAddress, connection.ModbusAddress);
                    // Serial and RTUM share one format, with the Serial value shown in place of an
                    // endpoint.
                    case HostConnectionType.Serial:
                    case HostConnectionType.RTUM:
                        return string.Format("{0} ({1}: {2})", connection.Serial, Resources.ModbusAddress, connection.ModbusAddress);
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
