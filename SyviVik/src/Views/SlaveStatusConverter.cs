/*
 * Converts a SlaveDeviceStatus for display, in one direction only. With no converter parameter it
 * returns an icon bitmap loaded from the app's embedded assets. With any non-null parameter it
 * returns the matching localized status text. Values that are not a SlaveDeviceStatus, and
 * statuses with no case, give null.
 */
using System;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using JalvaRel.Wdm.DataModel;

namespace SyviVik.Views
{
    class SlaveStatusConverter : IValueConverter
    {
        private IImage GetImage(string resource)
        {
            // Each call opens the asset stream and decodes a new Bitmap, so nothing is cached
            // between conversions.
            return new Bitmap(AssetLoader.Open(new Uri(resource)));
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is SlaveDeviceStatus status)
            {
                // The parameter's value is never read, only whether it is null.
                if (parameter == null)
                {
                    switch (status)
                    {
                        case SlaveDeviceStatus.Ok:
                        // Ok and Active share the check-mark icon, but they have separate texts
                        // below.
                        case SlaveDeviceStatus.Active:
                            return GetImage("avares://SyviVik/Assets/Check64.png");
                        case SlaveDeviceStatus.Unknown:
                            return GetImage("avares://SyviVik/Assets/question.png");
                        case SlaveDeviceStatus.Discovered:
                            return GetImage("avares://SyviVik/Assets/pending.png");
                        case SlaveDeviceStatus.EncryptionFaulted:
                            return GetImage("avares://SyviVik/Assets/lock-red.png");
                        case SlaveDeviceStatus.Added:
                            return GetImage("avares://SyviVik/Assets/add_green.png");
                    }
                }
                else
                {
                    // Text mode covers the same six statuses as icon mode.
                    switch (status)
                    {
                        case SlaveDeviceStatus.Ok:
                            return SyviVik.Resx.Resources.StatusOk;
                        case SlaveDeviceStatus.Unknown:
                            return SyviVik.Resx.Resources.StatusUnknown;
                        case SlaveDeviceStatus.Discovered:
                            return SyviVik.Resx.Resources.StatusDiscovered;
                        case SlaveDeviceStatus.EncryptionFaulted:
                            return SyviVik.Resx.Resources.StatusEncryptionFaulted;
                        case SlaveDeviceStatus.Added:
                            return SyviVik.Resx.Resources.StatusAdded;
                        case SlaveDeviceStatus.Active:
                            return SyviVik.Resx.Resources.StatusActive;
                    }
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
