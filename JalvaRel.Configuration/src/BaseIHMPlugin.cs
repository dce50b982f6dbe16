/*
 * Opens a device's configuration dialog from a native setup module. A subclass names the device
 * type and the export to call, and Show runs that export through SetupIhm. Before each dialog,
 * SetAccess sends three things to the module picked for the same culture: the access level, the
 * caller's window handle and the setup folder. The folder goes over as unmanaged memory held in
 * one static slot that every plugin shares, and it stays allocated until the next copy replaces
 * it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using netExtensionLib.Win32;

namespace JalvaRel.Configuration.Plugins
{
    public abstract class BaseIHMPlugin : IDeviceConfigurationPlugin
    {
        private const string SetAccessMethod = "SetAccess";
        private const string SetMainFormMethod = "SetMainForm";
        private const string SetOpenDialogDir = "SetOpenDialogDir";

        public abstract string TypeSoftware { get; }

        /// <summary>
        /// Recomputed from TypeSoftware on every read; the plugin manager compares it without
        /// regard to case.
        /// </summary>
        public string TypeHardware => JalvaRel.Data.Standard.InvaDeviceTypes.GetHardwareType(TypeSoftware);

        public abstract string Method { get; }

        public virtual PluginType Type => PluginType.CanShow;

        public virtual string PreShowCommand => null;

        public bool NeedWindowSetup => true;

        /// <summary>
        /// Must name an existing folder, or the native open-dialog folder is left unset. The same
        /// setting as SetupDirectory.
        /// </summary>
        public static string SetupDirectoryRoot { get => SetupDirectory; set => SetupDirectory = value; }

        public static string SetupDirectory { get; set; }

        /// <summary>
        /// The folder's copy last handed to the native side; freed when the next one is.
        /// </summary>
        private static IntPtr _setupDirectoryCopy;

        private void SetAccess(CultureInfo culture, AccessLevel access, object caller)
        {
            // Any failure in these steps is swallowed, so a missing export or a failed folder step
            // never stops Show from going on to open the dialog.
            try
            {
                SetupIhm.Invoke(SetAccessMethod, culture, (int) access);
                var handle = Win32WindowHelper.Tools.GetWindowHandle(caller);
                if (handle.HasValue) SetupIhm.Invoke(SetMainFormMethod, culture, handle.Value);
                if (!string.IsNullOrEmpty(SetupDirectory) && Directory.Exists(SetupDirectory))
                {
                    // The new copy is handed over before the old one is freed, so the old pointer
                    // stays valid until the native side has its replacement. On the first call
                    // previous is IntPtr.Zero, which FreeHGlobal ignores.
                    var previous = _setupDirectoryCopy;
                    _setupDirectoryCopy = Marshal.StringToHGlobalUni(SetupDirectory);
                    SetupIhm.Invoke(SetOpenDialogDir, culture, _setupDirectoryCopy);
                    Marshal.FreeHGlobal(previous);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs under the current culture, not the culture passed to Show.
        /// </summary>
        public void SetDeviceId(DeviceIdInfo deviceInfo, string method)
        {
            SetupIhm.Invoke(method, CultureInfo.CurrentCulture, deviceInfo.Cast());
        }

        public ConfigurationResult Show(byte[] config, CultureInfo culture, AccessLevel access, object caller, object connectionSettingsCallback)
        {
            // TypeResolveOnly plugins only map types: they return a result with DialogResult 0 and
            // call no native code.
            switch (Type)
            {
                case PluginType.TypeResolveOnly:
                    return new ConfigurationResult();
            }

            using (Win32WindowHelper.Tools.GetEnableThemingInScope())
            {
                SetAccess(culture, access, caller);
                var returned = SetupIhm.Invoke(Method, culture, config);
                var result = new ConfigurationResult();
                // A null or non-int return leaves DialogResult at 0.
                if (returned != null && returned is int dialogResult)
                    result.DialogResult = dialogResult;
                return result;
            }
        }
    }
}
