/*
 * Window showing a HostDevice's waveforms through WaveformWindowViewModel, with the device's
 * display name appended to the title. Load reads them from the device, Save writes them to a path
 * picked in a save dialog, Open reads a file back in, and Copy hands them to the clipboard method.
 * The async handlers catch any exception and show it with MessageBoxUtils.ShowError against this
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MonitorServer;
using SyviVik.DataModel;
using SyviVik.ViewModels;

namespace SyviVik.Views
{
    /// <summary>
    /// The waveforms a hub recorded: load from the hub, save (.xlsx or the binary form), open,
    /// copy.
    /// </summary>
    public class WaveformWindow : WindowFix
    {
        /// <summary>
        /// Shared by both dialogs. Save offers both entries, while Open uses Skip(1), which leaves
        /// only the wfm filter, so xlsx files are not offered for opening.
        /// </summary>
        private static readonly List<FileDialogFilter> Filters = new List<FileDialogFilter>
        {
            new FileDialogFilter { Name = "Excel", Extensions = new List<string> { "xlsx" } },
            new FileDialogFilter { Name = "Waveforms", Extensions = new List<string> { "wfm" } }
        };

        public WaveformWindow()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public WaveformWindow(HostDevice device) : this()
        {
            DataContext = ViewModel = new WaveformWindowViewModel(device);
            Title += " - " + device.DisplayName;
        }

        public WaveformWindowViewModel ViewModel { get; }

        public async void Load(object sender, RoutedEventArgs e)
        {
            try
            {
                await ViewModel.LoadAsync();
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        public async void Save(object sender, RoutedEventArgs e)
        {
            try
            {
                // The suggested name ends in .xlsx. The full chosen path goes to SaveToDisk, and a
                // cancelled dialog (null or empty) writes nothing.
                var file = await new SaveFileDialog { Filters = Filters, InitialFileName = "waveforms.xlsx" }.ShowAsync(this);
                if (!string.IsNullOrEmpty(file))
                    ViewModel.SaveToDisk(file);
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        public async void Open(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the first selected file is loaded; a cancelled dialog yields null and
                // nothing is loaded.
                var file = (await new OpenFileDialog { Filters = Filters.Skip(1).ToList() }.ShowAsync(this))?.FirstOrDefault();
                if (!string.IsNullOrEmpty(file))
                    await ViewModel.LoadFromDisk(file);
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        public void Copy(object sender, RoutedEventArgs e) => ViewModel.CopyToClipboard();
    }
}
