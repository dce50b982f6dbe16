/*
 * Password prompt window that binds to itself and passes the entered Password to an async check
 * supplied by the caller. It closes only when the check returns true, so a wrong password leaves
 * it open for another try.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MonitorServer;

namespace SyviVik.Views
{
    public class PasswordWindow : WindowFix
    {
        public PasswordWindow()
        {
            InitializeComponent();
        }

        public PasswordWindow(Func<string, Task<bool>> passwordCheckCallback)
        {
            InitializeComponent();
            // The window is its own DataContext, so the XAML can bind Password.
            DataContext = this;
            PasswordCheckCallback = passwordCheckCallback;
        }

        public Func<string, Task<bool>> PasswordCheckCallback { get; }

        public string Password { get; set; }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public void OnOk(object sender, RoutedEventArgs e)
        {
            Ok();
        }

        private async void Ok()
        {
            try
            {
                // If the callback throws, the error is shown in a message box and the window stays
                // open.
                if (await PasswordCheckCallback(Password))
                    Close();
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.Enter)
            {
                // Enter runs the same check as the OK button.
                Ok();
            }
            base.OnKeyDown(e);
        }

        public async void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
