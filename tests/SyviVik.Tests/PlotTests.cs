/*
 * Checks WaveformWindowViewModel and the PRPD views against the device fixture's hub. Loading
 * waveforms builds an OxyPlot model with one line series per signal, one left axis per unit and a
 * millisecond time axis. The model saves to and reopens from both .xlsx and binary files, and a
 * downloaded hub's PRPD maps become heat maps with a header per channel. Until polls as
 * MainWindowTests.Until does, running dispatcher jobs while background loads finish.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using ClosedXML.Excel;
using JalvaRel.Wdm.DataModel;
using JalvaRel.Wdm.DataModel.Base;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SyviVik.ViewModels;
using SyviVik.Views;
using Xunit;

namespace SyviVik.Tests
{
    [Collection("Device")]
    public class PlotTests
    {
        private readonly DeviceFixture _device;

        public PlotTests(DeviceFixture device)
        {
            _device = device;
            _device.Restart();
        }

        private static async Task Until(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(50);
            }
        }

        [AvaloniaFact]
        public async Task Waveforms_PlotOneAxisPerUnit_InThePluginsColoursAndOrder_InMs()
        {
            var model = new WaveformWindowViewModel(_device.TcpDevice());
            Assert.True(model.NoWaveforms);
            await model.LoadAsync();
            Assert.Equal(new[] { "Supply voltage", "Temperature" }, model.Signals.Select(s => s.Name));
            Assert.Equal(OxyColor.Parse("#FF1F77B4"), model.Signals[0].Color);
            Assert.Equal(OxyColor.Parse("#FFD62728"), model.Signals[1].Color);
            var series = model.Model.Series.OfType<LineSeries>().ToList();
            // Titles and axis units are compared after sorting, so the order of series and axes
            // does not matter.
            Assert.Equal(new[] { "Supply voltage", "Temperature" }, series.Select(s => s.Title).OrderBy(t => t));
            Assert.Equal(new[] { "V", "°C" }.OrderBy(u => u), model.Model.Axes.Where(a => a.Position == AxisPosition.Left).Select(a => a.Title).OrderBy(u => u));
            Assert.Equal("ms", model.Model.Axes.Single(a => a.Position == AxisPosition.Bottom).Title);
            // X is the sample index times 0.2 ms: the last of 250 samples, index 249, lies at
            // 49.8.
            Assert.Equal(249 * 0.2, series[0].Points.Last().X, 6);

            model.Signals[1].IsChecked = false;
            // Unchecking a signal removes its series asynchronously, so the test waits for the
            // count to drop.
            await Until(() => model.Model.Series.Count == 1);
            Assert.Equal("Supply voltage", ((LineSeries)model.Model.Series.Single()).Title);
        }

        [AvaloniaFact]
        public async Task Waveforms_SaveToXlsxAndBinary_OpenTheSame()
        {
            var model = new WaveformWindowViewModel(_device.TcpDevice());
            await model.LoadAsync();
            // The window's PlotView has drawn the model by then, which gives the series their axes.
            ((IPlotModel)model.Model).Update(true);
            var folder = Directory.CreateTempSubdirectory("wave").FullName;
            model.SaveToDisk(Path.Combine(folder, "w.xlsx"));
            using (var book = new XLWorkbook(Path.Combine(folder, "w.xlsx")))
            {
                Assert.Equal(2, book.Worksheets.Count);
                var sheet = book.Worksheets.First();
                // One row ahead of the 250 samples gives 251 used rows, so row 7 holds sample 5,
                // in column 2 for Supply voltage.
                Assert.Equal(251, sheet.RowsUsed().Count());
                Assert.Equal(model.Model.Series.OfType<LineSeries>().Single(l => l.Title == "Supply voltage").Points[5].Y, sheet.Cell(7, 2).GetDouble(), 6);
            }

            model.SaveToDisk(Path.Combine(folder, "w.wfm"));
            var opened = new WaveformWindowViewModel(_device.TcpDevice());
            // The binary file reopens into a fresh view model with the same time base and points.
            await opened.LoadFromDisk(Path.Combine(folder, "w.wfm"));
            Assert.Equal(model.Waveforms.Time, opened.Waveforms.Time);
            Assert.Equal(model.Model.Series.OfType<LineSeries>().SelectMany(s => s.Points), opened.Model.Series.OfType<LineSeries>().SelectMany(s => s.Points));

            // A file that is not a saved waveform fails to the caller (the window's error box)
            // and leaves the waveforms shown.
            File.WriteAllText(Path.Combine(folder, "bad.wfm"), "not a waveform");
            var shown = opened.Waveforms;
            await Assert.ThrowsAnyAsync<Exception>(() => opened.LoadFromDisk(Path.Combine(folder, "bad.wfm")));
            Assert.Same(shown, opened.Waveforms);
        }

        [AvaloniaFact]
        public async Task Prpd_MapsOfTheHubsChannels_AreShownWithTheirHeaders()
        {
            var hub = _device.TcpDevice();
            // Download through the view model fills hub.Prpd; the error callback does nothing.
            await new MainWindowViewModel(e => Task.CompletedTask).Download(hub);
            Assert.Equal(new[] { 0, 1 }, hub.Prpd.Select(p => p.Channel));
            var prpd = hub.Prpd[1].Prpd;
            var plot = PrpdControl.GetPRPD(prpd, "dBm");
            var map = plot.Series.OfType<HeatMapSeries>().Single();
            // The heat map has 72 by 32 cells and a Y range of -80 to -20 in dBm, and a horizontal
            // line marks the map's amplitude.
            Assert.Equal((72, 32, -80.0, -20.0), (map.Data.GetLength(0), map.Data.GetLength(1), map.Y0, map.Y1));
            Assert.Equal(prpd.Amplitude, plot.Annotations.OfType<OxyPlot.Annotations.LineAnnotation>().Single().Y);

            var group = new PrpdGroup { Model = hub.Prpd };
            var window = new Window { Content = group, Width = 800, Height = 400 };
            window.Show();
            await Until(() => group.PrpdControls.All(c => c.Plot.Model != null));
            Assert.Equal(2, group.PrpdControls.Count);
            // Headers count channels from 1: the entry for channel 1 is shown as Channel 2.
            Assert.StartsWith("Channel 2: Q02=", group.PrpdControls[1].Header.Text);
            Assert.EndsWith("Frequency = 50.00 Hz", group.PrpdControls[1].Header.Text);
        }
    }
}
