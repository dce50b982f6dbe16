/*
 * Starts the application: it loads the XAML-declared styles and adds the project's style sets,
 * picked by the current culture. It then points the API client at the configured address and opens
 * the main window on the desktop.
 */
using System.Threading;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using FirmwareTools.Core;
using MonitorServer.Styles;
using SyviVik.Views;

namespace SyviVik
{
    public class App : Application
    {
        /// <summary>
        /// Fluent and the DataGrid theme, then the project's style sets (the Chinese one under a
        /// Chinese culture).
        /// </summary>
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
            // Any culture of the zh language, such as zh-CN or zh-TW, picks the Chinese set.
            var zh = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "zh";
            Styles.Add(zh ? StyleSets.CustomBasicZh() : StyleSets.CustomBasic());
            Styles.Add(StyleSets.FluentOverride());
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Set before the main window is created.
            ApiManager.Current.Address = Settings.Manager.Default.ApiAddress;
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                desktop.MainWindow = new MainWindow();
            base.OnFrameworkInitializationCompleted();
        }
    }
}
