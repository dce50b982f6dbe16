using Avalonia;
using Avalonia.Dialogs;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(SyviVik.Tests.TestApp))]
// One application for all tests: the managed file dialogs are set up once, with it.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace SyviVik.Tests
{
    /// <summary>
    /// The headless application the UI tests run in: Fluent and the DataGrid theme, as the
    /// program loads them, and the managed file dialogs the program shows where the system has none.
    /// </summary>
    public class TestApp : Application
    {
        public override void Initialize()
        {
            Styles.Add(new FluentTheme());
            Styles.Add(new StyleInclude(new System.Uri("avares://SyviVik.Tests/"))
            {
                Source = new System.Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml")
            });
        }

        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>()
            .UseSkia()
            .UseManagedSystemDialogs()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }
}
