using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace SyviVik
{
    /// <summary>
    /// The clipboard of the running application, on any system.
    /// </summary>
    public static class WindowsClipboard
    {
        public static void SetText(string text)
        {
            var window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            window?.Clipboard?.SetTextAsync(text);
        }
    }
}
