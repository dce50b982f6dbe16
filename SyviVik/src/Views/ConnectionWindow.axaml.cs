/*
 * Code-behind for the hub connection dialog, working through a ConnectionWindowViewModel built
 * from the hub and its new-or-existing flag. Identify and Test query the hub through the view
 * model and show errors in a message box or in the result text. OK copies the name, the connection
 * and any known type onto an existing hub, then sets Success for the caller.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using FirmwareTools.Core;
using JalvaRel.Wdm.DataModel;
using MonitorServer;
using SyviVik.DataModel;
using SyviVik.ViewModels;

namespace SyviVik.Views
{
    /// <summary>
    /// Edits a hub's connection and name on a copy; OK keeps the edits (on the hub itself for an
    /// existing one).
    /// </summary>
    public class ConnectionWindow : WindowFix
    {
        public ConnectionWindow()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public ConnectionWindow(HostDevice device, bool isNew) : this()
        {
            DataContext = ViewModel = new ConnectionWindowViewModel(device, isNew);
            // Offers the same baud rates that the RS-485 search tries by default.
            this.Find<ComboBox>("type").ItemsSource = Enum.GetValues<HostConnectionType>();
            this.Find<ComboBox>("baudrate").ItemsSource = new[] { 9600, 19200, 38400, 57600, 115200 };
            this.Find<ComboBox>("parity").ItemsSource = Enum.GetValues<HostConnectionParity>();
            this.Find<ComboBox>("stopBits").ItemsSource = Enum.GetValues<HostConnectionStopBits>();
        }

        public ConnectionWindowViewModel ViewModel { get; }

        /// <summary>
        /// An async void handler: exceptions are caught here and shown instead of escaping the
        /// event.
        /// </summary>
        public async void Identify(object sender, RoutedEventArgs e)
        {
            try
            {
                await ViewModel.GetDeviceInfo();
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        public async void Test(object sender, RoutedEventArgs e)
        {
            var result = this.Find<TextBlock>("testResult");
            try
            {
                // A false result shows "No answer", and an exception shows its message in the same
                // text block.
                result.Text = await ViewModel.TestConnection() ? "OK" : "No answer";
            }
            catch (Exception ex)
            {
                result.Text = ex.Message;
            }
        }

        public void OnOk(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.IsNewDevice)
            {
                ViewModel.OriginalDevice.Name = ViewModel.SelectedDevice.Name;
                ViewModel.OriginalDevice.Connection = ViewModel.SelectedDevice.Connection;
                // An empty type, for example when Identify was not run, keeps the hub's existing
                // type.
                if (!string.IsNullOrEmpty(ViewModel.SelectedDevice.Type))
                    ViewModel.OriginalDevice.Type = ViewModel.SelectedDevice.Type;
            }
            // Set for new hubs too; Cancel closes without setting it.
            ViewModel.Success = true;
            Close();
        }

        public void OnCancel(object sender, RoutedEventArgs e) => Close();
    }
}
