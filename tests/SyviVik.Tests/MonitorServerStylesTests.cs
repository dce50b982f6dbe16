/*
 * Exercises MonitorServer's shared UI pieces on the headless platform: the ShowError and
 * ShowQuestion message boxes, the reflection-driven PropertyGridBasic and its cells,
 * AppSettingsManager persistence, the compiled style sets and BusyControl. Open hosts a control in
 * a shown window and drains dispatcher jobs so templates and bindings are in place. Dialog and
 * Click then find the message box a window owns and press one of its buttons. Sample carries one
 * property per grid rule under test, and the nested Settings class is what the settings manager
 * saves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MonitorServer;
using MonitorServer.Styles;
using MonitorServer.Styles.PropertyGrid;
using Xunit;

namespace SyviVik.Tests
{
    public class MonitorServerStylesTests
    {
        public enum Mode { Off, Slow, Fast }

        /// <summary>
        /// Each member covers one grid rule. Category groups rows and DisplayName renames Count to
        /// Counter. ReadOnly and a getter-only property give read-only rows, while the
        /// Browsable(false) and static properties must not appear. Count raises PropertyChanged so
        /// its editor can follow changes made in code.
        /// </summary>
        public class Sample : INotifyPropertyChanged
        {
            private int _count = 3;
            [Category("Main"), DisplayName("Counter")] public int Count { get => _count; set { _count = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count))); } }
            [Category("Main")] public bool Enabled { get; set; }
            [Category("Link")] public Mode Speed { get; set; } = Mode.Slow;
            public string Name { get; set; } = "hub";
            public List<string> Slaves { get; } = new List<string> { "s1", "s2" };
            [ReadOnly(true)] public string Serial { get; set; } = "A1";
            public int Fixed => 7;
            [Browsable(false)] public int Hidden { get; set; }
            public static int Shared { get; set; }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        public class Settings
        {
            /// <summary>
            /// Reading back "default" shows that a fresh object was made rather than a file loaded.
            /// </summary>
            public string KeystorePath { get; set; } = "default";
            public List<string> Devices { get; set; } = new List<string>();
        }

        private static Window Open(Control content)
        {
            var window = new Window { Width = 500, Height = 400, Content = content, Title = "Test" };
            window.Show();
            Dispatcher.UIThread.RunJobs();
            return window;
        }

        private static Window Dialog(Window owner) =>
            owner.OwnedWindows.Single(w => w.GetType().Name == "CustomMessageBoxWindow");

        private static void Click(Window dialog, int index)
        {
            // Buttons are taken in visual-tree order, so for ShowQuestion index 0 is Yes and 1 is
            // No.
            var buttons = dialog.GetVisualDescendants().OfType<Button>().ToList();
            buttons[index].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        [AvaloniaFact]
        public async Task ShowError_ShowsTheMessageUnderTheWindowTitle_AndClosesOnOk()
        {
            var window = Open(new TextBlock());
            var task = window.ShowError(new Exception("Port COM3 is busy and the device does not answer to any request at all"));
            Dispatcher.UIThread.RunJobs();
            var dialog = Dialog(window);
            Assert.Equal("Test", dialog.Title);
            var text = dialog.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
            // Lines over 50 characters wrap once their words reach 50 letters.
            Assert.Contains("Port COM3 is busy and the device does not answer to any request\nat all", text);
            Assert.Contains("OK", text);
            Click(dialog, 0);
            await task;
            Assert.Empty(window.OwnedWindows);
        }

        [AvaloniaTheory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public async Task ShowQuestion_ReturnsTheButtonPressed(int button, bool expected)
        {
            var window = Open(new TextBlock());
            // The second argument becomes the dialog title.
            var task = window.ShowQuestion("Are you sure?", "Upload");
            Dispatcher.UIThread.RunJobs();
            var dialog = Dialog(window);
            Assert.Equal("Upload", dialog.Title);
            Assert.Equal(new[] { "Yes", "No" }, dialog.GetVisualDescendants().OfType<Button>().Select(b => b.Content));
            Click(dialog, button);
            Assert.Equal(expected, await task);
        }

        [AvaloniaFact]
        public void PropertyGrid_ShowsBrowsableInstancePropertiesByCategory()
        {
            var grid = new PropertyGridBasic { SelectedObject = new Sample() };
            Open(grid);
            // Link comes before Main, and the uncategorized rows come last under a placeholder
            // with a null name. Inside each group the rows go by display name, so Fixed leads its
            // group although it is declared last. Hidden and Shared are absent.
            Assert.Equal(new[] { "Link", "Speed", "Main", "Counter", "Enabled", null, "Fixed", "Name", "Serial", "Slaves" },
                grid.Items.Select(i => i.Name));
            Assert.Equal(new[] { true, false, true, false, false, true, false, false, false, false },
                grid.Items.Select(i => i.IsGroupPlaceholder));
            Assert.True(grid.Items.Single(i => i.Name == "Fixed").IsReadOnly);
            Assert.True(grid.Items.Single(i => i.Name == "Serial").IsReadOnly);
            Assert.Same(grid.Items, grid.Grid.ItemsSource);
            // The rows are drawn through the DataGrid, one editor cell per row.
            Assert.Equal(grid.Items.Count, grid.Grid.GetVisualDescendants().OfType<PropertyGridBasicCell>().Count());

            grid.SelectedObject = null;
            Assert.Empty(grid.Items);
        }

        private static PropertyGridBasicCell Cell(PropertyGridBasic grid, string name)
        {
            // A standalone cell for one row, shown so that its editor control is created.
            var cell = new PropertyGridBasicCell { SelectedItem = grid.Items.Single(i => i.Name == name) };
            Open(cell);
            return cell;
        }

        [AvaloniaFact]
        public void PropertyGrid_DefaultEditorsEditTheValue_AndReadOnlyStaysReadOnly()
        {
            var sample = new Sample();
            var grid = new PropertyGridBasic { SelectedObject = sample };

            // The editor follows the property type and writes straight back to the object: a
            // CheckBox for bool, a ComboBox for the enum and a TextBox whose text is parsed to
            // int.
            var check = Assert.IsType<CheckBox>(Cell(grid, "Enabled").Content);
            check.IsChecked = true;
            Assert.True(sample.Enabled);

            var combo = Assert.IsType<ComboBox>(Cell(grid, "Speed").Content);
            Assert.Equal(Mode.Slow, combo.SelectedItem);
            combo.SelectedItem = Mode.Fast;
            Assert.Equal(Mode.Fast, sample.Speed);

            var number = Assert.IsType<TextBox>(Cell(grid, "Counter").Content);
            Assert.Equal("3", number.Text);
            number.Text = "42";
            Assert.Equal(42, sample.Count);
            // The change reaches the TextBox through Count's PropertyChanged event.
            sample.Count = 5;
            Assert.Equal("5", number.Text);

            // A list property gets a ComboBox of its items rather than an editable text.
            var list = Assert.IsType<ComboBox>(Cell(grid, "Slaves").Content);
            Assert.Equal(new[] { "s1", "s2" }, list.Items.Cast<string>());

            var serial = Assert.IsType<TextBox>(Cell(grid, "Serial").Content);
            Assert.True(serial.IsReadOnly);
            // Neither typing in the read-only box nor setting the row's Value reaches the object.
            serial.Text = "B2";
            grid.Items.Single(i => i.Name == "Serial").Value = "C3";
            Assert.Equal("A1", sample.Serial);

            // Items[0] is the Link placeholder; its cell has no editor and a LightSteelBlue
            // background.
            var header = new PropertyGridBasicCell { SelectedItem = grid.Items[0] };
            Assert.Null(header.Content);
            Assert.Equal(Brushes.LightSteelBlue, header.Background);
        }

        [AvaloniaFact]
        public void PropertyGrid_FailedWriteMarksTheRowAsError()
        {
            var item = new PropertyGridBasicItem(new Sample(), typeof(Sample).GetProperty(nameof(Sample.Fixed)));
            // Fixed has no setter, so the write fails; the row is flagged and Value still reads 7
            // from the object.
            item.Value = 8;
            Assert.True(item.IsError);
            Assert.Equal(7, item.Value);
        }

        [Fact]
        public void SettingsManager_SavesAndLoads_MissingOrBrokenFileGivesDefaults()
        {
            // A GUID-named folder under ApplicationData keeps the test away from real settings and
            // from other runs. The finally block deletes the whole tree even when an assert fails.
            var root = "SyviVikTests" + Guid.NewGuid().ToString("N");
            try
            {
                var manager = AppSettingsManager<Settings>.Create(root, "SyviVik", "settings.xml");
                Assert.Equal("default", manager.Default.KeystorePath);
                manager.Default.KeystorePath = "/keys";
                manager.Default.Devices.Add("hub 1");
                manager.Save();

                var loaded = AppSettingsManager<Settings>.Create(root, "SyviVik", "settings.xml").Default;
                Assert.Equal("/keys", loaded.KeystorePath);
                Assert.Equal(new[] { "hub 1" }, loaded.Devices);

                File.WriteAllText(Path.Combine(manager.GetSettingsDir(), "settings.xml"), "<broken");
                // An unreadable file does not throw: Load gives a new Settings with its defaults.
                Assert.Equal("default", manager.Load().KeystorePath);
            }
            finally
            {
                Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), root), true);
            }
        }

        [AvaloniaFact]
        public void CompiledStyleSets_LoadAndApply()
        {
            var basic = StyleSets.CustomBasic();
            Assert.Equal(6, basic.Count);
            Assert.Equal(6, StyleSets.CustomBasicZh().Count);
            var compact = StyleSets.FluentCompact();
            // The ComboBox height resource sits in the second style of the compact set.
            Assert.True(compact[1].TryGetResource("ComboBoxMinHeight", null, out var minHeight));
            Assert.Equal(24d, minHeight);
            var fluent = StyleSets.FluentOverride();
            Assert.Equal(13, fluent.Resources.Count);

            var control = new HeaderedContentControl { Header = "Header", Content = "Content" };
            var window = Open(control);
            window.Styles.Add(basic);
            window.Styles.Add(fluent);
            Dispatcher.UIThread.RunJobs();
            var texts = control.GetVisualDescendants().OfType<TextBlock>().ToList();
            Assert.Equal(new[] { "Header", "Content" }, texts.Select(t => t.Text));
            // With both sets on the window, the header's text is drawn in dark blue.
            Assert.Equal(Colors.DarkBlue, ((ISolidColorBrush)texts[0].Foreground).Color);

            var expander = new Expander { Header = "More", Content = "Inside", IsExpanded = true };
            window.Content = expander;
            Dispatcher.UIThread.RunJobs();
            // The template applied to the expander contains a ToggleButton named ExpanderHeader.
            Assert.Contains(expander.GetVisualDescendants(), v => v is ToggleButton t && t.Name == "ExpanderHeader");
        }

        [AvaloniaFact]
        public void BusyControl_OverlayOnlyWhileBusy()
        {
            var busy = new BusyControl();
            Open(busy);
            // The overlay border is hidden until IsBusy is set and hides again when it is cleared,
            // with an indeterminate progress bar while shown.
            Assert.False(busy.RootBorder.IsVisible);
            busy.IsBusy = true;
            Assert.True(busy.RootBorder.IsVisible);
            Assert.True(busy.Progress.IsIndeterminate);
            busy.IsBusy = false;
            Assert.False(busy.RootBorder.IsVisible);
        }
    }
}
