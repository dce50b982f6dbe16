/*
 * Starts the Avalonia desktop app with platform detection and the Skia renderer, after applying
 * the custom font fix.
 */
using System;
using Avalonia;
using MonitorServer.Styles;

namespace SyviVik
{
    internal static class Program
    {
        [STAThread]
        public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

        public static AppBuilder BuildAvaloniaApp() =>
            CustomFontManagerImpl.ApplyChineseFontFix(AppBuilder.Configure<App>().UsePlatformDetect().UseSkia());
    }
}
