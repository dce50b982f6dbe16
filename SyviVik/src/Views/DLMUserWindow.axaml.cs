/*
 * Window around a DLMUserWindowViewModel built for one HostDevice. The view model is loaded once
 * the window has opened and is saved when OK is pressed, and the window closes after that.
 */
using System;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MonitorServer;
using SyviVik.DataModel;
using SyviVik.ViewModels;

namespace SyviVik.Views
{
    public class DLMUserWindow : WindowFix
    {
        /// <summary>
        /// Loads the XAML. The device constructor chains here so that the controls exist before
        /// DataContext is set; through this constructor alone, ViewModel stays null.
        /// </summary>
        public DLMUserWindow()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public DLMUserWindow(HostDevice device) : this()
        {
            DataContext = ViewModel = new DLMUserWindowViewModel(device);
            // Load waits for Opened, and a failure goes to MessageBoxUtils.ShowError with this
            // window as owner.
            Opened += async (s, e) =>
            {
                try
                {
                    await ViewModel.Load();
                }
                catch (Exception ex)
                {
                    await MessageBoxUtils.ShowError(this, ex);
                }
            };
        }

        public DLMUserWindowViewModel ViewModel { get; }

        /// <summary>
        /// Close runs only after Save has finished; if Save throws, Close is not reached and the
        /// window stays open.
        /// </summary>
        public async void OnOk(object sender, RoutedEventArgs e)
        {
            await ViewModel.Save();
            Close();
        }

        public void OnCancel(object sender, RoutedEventArgs e) => Close();
    }
}
