/*
 * Code-behind of a console dialog for one hub. Enter in the command box, or any other call to
 * Send, passes the text to the hub's connection. The command and its reply are then appended to
 * the output box.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MonitorServer;
using SyviVik.DataModel;

namespace SyviVik.Views
{
    /// <summary>
    /// Sends console commands to a hub and lists them with the replies.
    /// </summary>
    public class ConsoleWindow : WindowFix
    {
        private readonly TextBox _command;
        private readonly TextBox _output;

        public ConsoleWindow()
        {
            AvaloniaXamlLoader.Load(this);
            _command = this.Find<TextBox>("command");
            _output = this.Find<TextBox>("output");
            // Enter reuses Send, passing the key event args as the routed event args.
            _command.KeyDown += (s, e) => { if (e.Key == Key.Enter) Send(s, e); };
        }

        public ConsoleWindow(HostDevice device) : this()
        {
            Device = device;
            Title += " - " + device.DisplayName;
        }

        public HostDevice Device { get; }

        public async void Send(object sender, RoutedEventArgs e)
        {
            var text = _command.Text;
            // Blank commands are not sent.
            if (string.IsNullOrWhiteSpace(text))
                return;
            try
            {
                _output.Text += $"> {text}{Environment.NewLine}{await Device.Connection.ConsoleAsync(text)}{Environment.NewLine}";
                // Cleared only after a reply arrives, so after an error the command stays for
                // editing and resending.
                _command.Text = string.Empty;
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }
    }
}
