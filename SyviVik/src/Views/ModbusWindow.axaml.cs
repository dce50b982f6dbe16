/*
 * Code-behind of a window that shows the Modbus view model of one slave device. It builds the view
 * model from the slave and tags the title with the slave's type and serial number. It loads data
 * at once, and again on Refresh or F5.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MonitorServer;
using SyviVik.Resx;
using SyviVik.ViewModels;
using JalvaRel.Wdm.DataModel;

namespace SyviVik.Views
{
    public class ModbusWindow : WindowFix
    {
        public ModbusWindow()
        {
            InitializeComponent();
        }

        public ModbusWindow(SlaveDevice slave) : this()
        {
            DataContext = ViewModel = new ModbusWindowViewModel(slave);
            // Appends to the title that the XAML set when the chained constructor loaded it.
            Title += string.Format(" ({0}, S/N={1})", slave.DisplayType, slave.Serial);
            Load();
        }

        public ModbusWindowViewModel ViewModel { get; }

        protected override void OnClosed(EventArgs e)
        {
            // Polling is switched off and the view model marked aborted before closing, so the
            // view model is told to stop once the window closes.
            ViewModel.Poll = false;
            ViewModel.IsAborted = true;
            base.OnClosed(e);
        }

        public void Refresh(object sender, RoutedEventArgs e)
        {
            Load();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.F5 && !ViewModel.Poll)
                Load();

            base.OnKeyDown(e);
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public async void Load()
        {
            try
            {
                await ViewModel.Refresh();
            }
            catch (Exception ex)
            {
                // Because Load is async void, errors from Refresh are shown in a message box owned
                // by this window instead of escaping.
                await MessageBoxUtils.ShowError(this, ex);
            }
        }
    }
}
