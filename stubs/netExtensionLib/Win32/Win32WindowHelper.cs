// Stand-in for netExtensionLib.Win32 of the maker's general library, written from its callers:
// the native handle of a window, and the scope of visual styles for native dialogs.
using System;

namespace netExtensionLib.Win32
{
    public class Win32WindowHelper
    {
        public static Win32WindowHelper Tools { get; } = new Win32WindowHelper();

        /// <summary>
        /// The native handle of an Avalonia window (TryGetPlatformHandle); null for anything else.
        /// </summary>
        public IntPtr? GetWindowHandle(object window)
        {
            var platformHandle = window?.GetType().GetMethod("TryGetPlatformHandle", Type.EmptyTypes)?.Invoke(window, null);
            return platformHandle?.GetType().GetProperty("Handle")?.GetValue(platformHandle) as IntPtr?;
        }

        /// <summary>
        /// Visual styles for the native dialogs while the scope is open; there is nothing to enable
        /// off Windows.
        /// </summary>
        public IDisposable GetEnableThemingInScope() => new Scope();

        private class Scope : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
