/*
 * Declares the three window kinds a custom message box is typed by: information, question and
 * error.
 */
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;

namespace MonitorServer
{
    public enum CustomMessageBoxWindowType
    {
        Info,
        Question,
        Error
    }
}
