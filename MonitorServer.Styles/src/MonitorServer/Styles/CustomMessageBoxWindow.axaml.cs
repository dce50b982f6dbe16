/*
 * Displays a message box and reports which button the user chose. Show builds the window, whose
 * constructor creates a CustomMessageBoxWindowViewModel that serves both as the binding
 * DataContext and as the holder of the result. The Yes and No handlers, also reached through Enter
 * and Escape, set Success and close the window, and Show reads Success once the dialog ends.
 * StringLimiter wraps long message lines at spaces.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using MonitorServer.Styles.Resx;

namespace MonitorServer.Styles
{
    class CustomMessageBoxWindow : WindowFix
    {
        /// <summary>
        /// Only loads the markup; ViewModel stays null with this constructor.
        /// </summary>
        public CustomMessageBoxWindow()
        {
            InitializeComponent();
        }

        public CustomMessageBoxWindow(CustomMessageBoxWindowType type, string message, string title)
        {
            InitializeComponent();
            // The same view model feeds the bindings and keeps Success readable after the window
            // has closed.
            DataContext = ViewModel = new CustomMessageBoxWindowViewModel(type, message, title);
        }

        internal CustomMessageBoxWindowViewModel ViewModel { get; }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter confirms and Escape declines whatever the dialog type, so Escape on an Info or
            // Error box yields false; the base handler still runs afterwards.
            if (e.Key == Key.Enter)
                Yes(this, null);
            else if(e.Key == Key.Escape)
                No(this, null);
            base.OnKeyDown(e);
        }

        private void Yes(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Success is set before Close so the awaiting Show sees the final choice.
            ViewModel.Success = true;
            Close();
        }

        private void No(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            ViewModel.Success = false;
            Close();
        }

        /// <summary>
        /// With a parent the dialog is modal and centered on it, and the result is the user's
        /// choice; without a parent it opens non-modally at screen center and false is returned at
        /// once, without waiting for a click.
        /// </summary>
        public static async Task<bool> Show(CustomMessageBoxWindowType type, string message, string title, Window parent)
        {
            var window = new CustomMessageBoxWindow(type, message, title);
            if (parent == null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.Show();
                return false;
            }

            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            await window.ShowDialog(parent);
            return window.ViewModel.Success;
        }
    }

    internal static class StringLimiter
    {
        /// <summary>
        /// Words are collected until their summed lengths, spaces excluded, reach characterCount,
        /// so an output line may run past the limit. With limit 10, "aaaa bbbb cccc dd" gives "aaaa
        /// bbbb cccc" then "dd". The input comes back unchanged when it is empty, when no line is
        /// too long, or on any exception. When wrapping does happen, blank lines are dropped and
        /// '\r' is trimmed.
        /// </summary>
        public static string LimitTextTo(this string text, int characterCount)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                    return text;
                var fulltextArray = new List<string>();
                if (text.Contains("\n"))
                    fulltextArray.AddRange(
                        text.Split(new[] { '\n' }).Select((i) => i?.Trim()?.Trim('\r')?.Trim()).Where(i => !string.IsNullOrEmpty(i)));
                else
                    fulltextArray.Add(text);
                var textArray = new List<string>();
                if (!fulltextArray.Any(l => l.Length > characterCount))
                    return text;
                foreach (var textLine in fulltextArray)
                {
                    if (textLine.Length > characterCount)
                    {
                        var wordList = textLine.Split(new[] { ' ' }).Select((i) => i?.Trim()?.Trim('\r')?.Trim()).Where(i => !string.IsNullOrEmpty(i));
                        var wordLine = new List<string>();
                        foreach (var word in wordList)
                        {
                            wordLine.Add(word);
                            if (wordLine.Sum(i => i.Length) >= characterCount)
                            {
                                textArray.Add(string.Join(" ", wordLine));
                                wordLine.Clear();
                            }
                        }
                        if (wordLine.Count > 0)
                            textArray.Add(string.Join(" ", wordLine));
                    }
                    else
                        textArray.Add(textLine);
                }

                return textArray.Count == 1 ? textArray[0] : string.Join("\n", textArray);
            }
            catch
            {
                return text;
            }
            
        }
    }
}
