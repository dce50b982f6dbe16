/*
 * Binds stdcall exports of the native setup library as public static methods, which SetupIhm finds
 * by name through reflection and calls with one argument. This module reports itself as invariant,
 * so any culture without a module of its own uses it. The Show exports take a configuration byte
 * array and return an int, which Show stores as DialogResult. The other exports set the access
 * level, main window, open-dialog folder and device ID, or register FIR callbacks.
 */
using System.Runtime.InteropServices;

namespace JalvaRel.Configuration.Plugins
{
    /// <summary>
    /// Created once by SetupIhm's reflection scan; its instance members only report the culture,
    /// and all exports are static.
    /// </summary>
    internal class DLLEn : IIhmSetupModule
    {
        /// <summary>
        /// True makes this the fallback module; if another module is also invariant, which one
        /// serves as the fallback depends on type enumeration order.
        /// </summary>
        public bool IsInvariant => true;
        /// <summary>
        /// Compared exactly with CultureInfo.TwoLetterISOLanguageName, so any English culture, such
        /// as en-GB, selects this module.
        /// </summary>
        public string Culture => "en";

        /// <summary>
        /// A plugin's Method string must equal one of these C# method names exactly, because the
        /// lookup uses GetMethod by name; EntryPoint is the name the DLL must export. SetupEn.dll
        /// is loaded on the first call, so a missing library shows up then as DllNotFoundException.
        /// </summary>
        [DllImport("SetupEn.dll", EntryPoint = "ShowBDMCB", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowBDMCB(byte[] THandle);

        /// <summary>
        /// The delegate passed here must stay referenced by managed code for as long as the native
        /// side may call it, or the garbage collector can collect it.
        /// </summary>
        [DllImport("SetupEn.dll", EntryPoint = "RegisterFIRCallbacks", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegisterFIRCallbacks(FirFilterTapCallback tapCallback);

        /// <summary>
        /// Receives the bytes serialized by DeviceIdInfo.Cast, called through
        /// BaseIHMPlugin.SetDeviceId.
        /// </summary>
        [DllImport("SetupEn.dll", EntryPoint = "SetDeviceId", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetDeviceId(byte[] data);
        
        [DllImport("SetupEn.dll", EntryPoint = "ShowLTC2", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowLTC2(byte[] THandle);

        [DllImport("SetupEn.dll", EntryPoint = "ShowTDMS", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowTDMS(byte[] THandle);

        [DllImport("SetupEn.dll", EntryPoint = "ShowDiLin", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowDiLin(byte[] THandle);

        [DllImport("SetupEn.dll", EntryPoint = "ShowM9", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM9(byte[] THandle);

        [DllImport("SetupEn.dll", EntryPoint = "ShowMDR", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowMDR(byte[] THandle);

        [DllImport("SetupEn.dll", EntryPoint = "ShowAR700", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowAR700(byte[] THandle);

        /// <summary>
        /// Called by BaseIHMPlugin.SetAccess with the caller's window handle, and only when a
        /// handle was found.
        /// </summary>
        [DllImport("SetupEn.dll", EntryPoint = "SetMainForm", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetMainForm(System.IntPtr THandle);

        /// <summary>
        /// Takes a pointer to a UTF-16 copy of the setup folder; the caller keeps that memory
        /// allocated until the next call supplies another. The caller ignores the int result.
        /// </summary>
        [DllImport("SetupEn.dll", EntryPoint = "SetOpenDialogDir", CallingConvention = CallingConvention.StdCall)]
        public static extern int SetOpenDialogDir(System.IntPtr path);

        /// <summary>
        /// Receives the AccessLevel value cast to int, as the first call made before every dialog.
        /// </summary>
        [DllImport("SetupEn.dll", EntryPoint = "SetAccess", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetAccess(int Value);

        [DllImport("SetupEn.dll", EntryPoint = "ShowR2200", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowR2200(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowIDR10", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowIDR10(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowADM", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowADM(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowR2200MeasurementSettings", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowR2200MeasurementSettings(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowM0", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM0(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowM1", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM1(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowM2", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM2(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowM23", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM23(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowM3", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM3(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowM3F", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM3F(byte[] Param);

        /// <summary>
        /// ShowM4_505 serves the TDMM4PD type and ShowM4_506 serves TDMM4PDv2.
        /// </summary>
        [DllImport("SetupEn.dll", EntryPoint = "ShowM4_505", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM4_505(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowM4_506", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM4_506(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowM5", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM5(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowTAP", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowTAP(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowM6", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM6(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowM7", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM7(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowM8", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM8(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowOVM", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowOVM(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowM10", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowM10(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowCTRelay", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowCTRelay(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowTIM3", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowTIM3(byte[] Param);

        /// <summary>
        /// Shared by the CDR, GIS-DM, OVMV2 and PD72 plugins, which all name this export.
        /// </summary>
        [DllImport("SetupEn.dll", EntryPoint = "ShowGISDM", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowGISDM(byte[] Param);

        /// <summary>
        /// Shared by the PDAnalyzer and PD71T plugins.
        /// </summary>
        [DllImport("SetupEn.dll", EntryPoint = "ShowPDA", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowPDA(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowPDAHF", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowPDAHF(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowPDA3", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowPDA3(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowCDM30", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowCDM30(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowCDM15", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowCDM15(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowCDM45", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowCDM45(byte[] Param);

        /// <summary>
        /// Shared by the CDM-6/15/30/45 and FILTERPD plugins.
        /// </summary>
        [DllImport("SetupEn.dll", EntryPoint = "ShowAllCDMs", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowAllCDMs(byte[] Param);

        [DllImport("SetupEn.dll", EntryPoint = "ShowBLE", CallingConvention = CallingConvention.StdCall)]
        public static extern int ShowBLE(byte[] Param);

        /// <summary>
        /// A plain managed method, not an import: it calls no native code and always returns 1,
        /// which Show would store as DialogResult if a plugin named it.
        /// </summary>
        public static int ShowKiv(byte[] param)
        {
            return 1;
        }
    }
}
