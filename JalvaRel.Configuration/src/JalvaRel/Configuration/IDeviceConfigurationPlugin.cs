using System.Globalization;
using System.Runtime.InteropServices;

namespace JalvaRel.Configuration
{
    /// <summary>
    /// The setup dialog of one device type.
    /// </summary>
    public interface IDeviceConfigurationPlugin
    {
        string TypeSoftware { get; }
        string TypeHardware { get; }
        bool NeedWindowSetup { get; }
        PluginType Type { get; }

        /// <summary>
        /// The native dialog's entry point.
        /// </summary>
        string Method { get; }

        /// <summary>
        /// Console command the device needs before its setup is read; null for none.
        /// </summary>
        string PreShowCommand { get; }

        ConfigurationResult Show(byte[] config, CultureInfo culture, AccessLevel access, object caller, object connectionSettingsCallback);
    }

    public enum PluginType
    {
        CanShow,
        TypeResolveOnly
    }

    /// <summary>
    /// What the dialog lets the user change; passed to the native SetAccess as its number.
    /// </summary>
    public enum AccessLevel
    {
        User = 0,
        Engineer = 1,
        Administrator = 2
    }

    /// <summary>
    /// A plugin that also writes the device's identity.
    /// </summary>
    public interface IDeviceIdSetter
    {
        string SetterMethod { get; }

        void SetDeviceId(DeviceIdInfo deviceInfo);
    }

    /// <summary>
    /// The device identity block of the native setup: number, then three 20-byte texts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDeviceIDSetup
    {
        public uint DeviceNumber;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] CustomerID;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] PlantID;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] ObjectID;
    }
}
