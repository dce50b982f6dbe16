/*
 * Drives a waveform viewer window whose data comes from the device through LoadAsync or from a
 * saved file through LoadFromDisk. Both paths turn each waveform into a WaveformWindowSignal and
 * reuse an existing entry with the same address, so its color and checked state survive a reload.
 * After every load or checkbox change, the plot model is rebuilt from scratch on the thread pool
 * from the checked signals, with one Y axis per unit of measure. The checked series in that model
 * feed the Excel export and the clipboard copy. The binary save writes the raw collection that
 * LoadFromDisk reads back.
 */
using Avalonia.Media;
using ClosedXML.Excel;
using SyviVik;
using JalvaRel.Wdm;
using JalvaRel.Wdm.DataModel;
using JalvaRel.Wdm.Plugins;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Formats.Nrbf;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;

namespace SyviVik.ViewModels
{
    public class WaveformWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Сигналы
        /// </summary>
        public ObservableCollection<WaveformWindowSignal> Signals { get; } = new ObservableCollection<WaveformWindowSignal>();
        /// <summary>
        /// Данные осциллографа
        /// </summary>
        private WaveformDataCollection _waveforms;
        /// <summary>
        /// График
        /// </summary>
        private PlotModel _model;
        /// <summary>
        /// Название графика
        /// </summary>
        private string _plotName = SyviVik.Resx.Resources.Plot;
        /// <summary>
        /// Выделить все сигналы
        /// </summary>
        private bool _select_all = true;



        /// <summary>
        /// Device is fixed for the window's lifetime; nothing is loaded until LoadAsync or
        /// LoadFromDisk is called.
        /// </summary>
        public WaveformWindowViewModel(HostDeviceBase device)
        {
            Device = device;
        }
        public string PlotName
        {
            get => _plotName;
            set
            {
                _plotName = value;
                OnPropertyChanged(nameof(PlotName));
            }
        }
        /// <summary>
        /// Устройство
        /// </summary>
        public HostDeviceBase Device { get; }
        /// <summary>
        /// Данные осциллографа
        /// </summary>
        public WaveformDataCollection Waveforms
        {
            get => _waveforms;
            set
            {
                _waveforms = value;
                OnPropertyChanged(nameof(Waveforms));
                // NoWaveforms and HasWaveforms are computed from Waveforms, so they are raised
                // here to refresh their bindings too.
                OnPropertyChanged(nameof(NoWaveforms));
                OnPropertyChanged(nameof(HasWaveforms));
            }
        }
        /// <summary>
        /// Данные отсутствуют
        /// </summary>
        public bool NoWaveforms => !IsBusy && (Waveforms == null || Waveforms.Items.Count == 0);
        /// <summary>
        /// Данные присутствуют
        /// </summary>
        public bool HasWaveforms => Waveforms != null && Waveforms.Items.Count > 0;
        /// <summary>
        /// Выделить все
        /// </summary>
        public bool Select_All
        {
            get => _select_all;
            set
            {
                _select_all = value;
                // Pushes the value to every signal; each signal that actually changes rebuilds the
                // plot through CheckedChanged, so toggling n differing signals rebuilds the plot n
                // times.
                Select_All_Set(value);
                OnPropertyChanged("Select_All");
            }
        }
        /// <summary>
        /// Выделить все кнопки
        /// </summary>
        /// 
        /// <param name="isChecked"></param>
        private async void Select_All_Set(bool isChecked)
        {
            // Before the first plot exists nothing is pushed, so only the flag changes and each
            // signal keeps its own state.
            if (Signals.Count == 0 || Model == null) return;
            foreach (var item in Signals)
            {
                item.IsChecked = isChecked;
            }
        }

        /// <summary>
        /// Signals with no matching configured plot, or with no plugin info at all, get
        /// int.MaxValue and sort after every configured one; for example, orders 2, none and 1 sort
        /// as 1, 2, none.
        /// </summary>
        static int GetSignalOrder(WaveformData data, HostDeviceInfo info)
        {
            var plot = info?.Plot?.FirstOrDefault(i => i.Address == data.Header.AddressReference);
            return plot?.Order ?? int.MaxValue;
        }
        public async Task LoadAsync()
        {
            try
            {
                IsBusy = true;
                // NoWaveforms reads IsBusy, so it is re-raised by hand after IsBusy changes.
                OnPropertyChanged(nameof(NoWaveforms));
                // Without plugin info for the device type the load stops here; the finally block
                // still clears IsBusy.
                if (!HostDevicePluginManager.Get(Device.Type, out var info)) return;
                var waveforms = await Device.ReadWaveformsAsync();
                if (waveforms == null || waveforms.Items.Count == 0) return;
                // A new read replaces the data only when nothing is loaded yet or its Time is
                // later, so re-reading the same capture keeps the current plot.
                if (Waveforms == null || waveforms.Time > Waveforms.Time)
                {
                    PlotName = string.Format("{0} {1}", SyviVik.Resx.Resources.Plot, waveforms.Time);
                    Waveforms = waveforms;
                    // Iterating in configured order means new signals are appended in that order
                    // and also take palette colors in that order.
                    foreach (var w in waveforms.Items.OrderBy(i => GetSignalOrder(i, info)))
                    {
                        // Matching by address reuses the existing entry, which keeps the user's
                        // checkbox and color across reloads.
                        var plot = Signals.FirstOrDefault(s => s.Id == w.Header.AddressReference);
                        if (plot == null)
                        {
                            OxyColor _color;
                            // The nth new signal takes the nth entry of Colors; once that list is
                            // used up, a random entry of AllColors is taken instead.
                            if (Signals.Count < Colors.Length)
                            {
                                _color = Colors[Signals.Count];
                            }
                            else
                            {
                                _color = RandomColor();
                            }
                            // A configured color string overrides the palette choice and is parsed
                            // by GetColorSignal.
                            if (info.Plot.FirstOrDefault(i => i.Address == w.Header.AddressReference)?.Color != null)
                            {
                                _color = GetColorSignal(info.Plot.FirstOrDefault(i => i.Address == w.Header.AddressReference)?.Color);

                            }
                            plot = new WaveformWindowSignal(this) { Color = _color, Id = w.Header.AddressReference, Info = info.Plot.FirstOrDefault(i => i.Address == w.Header.AddressReference) };
                            Signals.Add(plot);
                        }
                        // Source is refreshed for new and reused entries alike, so the next model
                        // build plots the new samples.
                        plot.Source = w;
                    }
                    // The model is rebuilt only when the data was actually replaced.
                    await ResetPlotModel();
                }
            }
            finally
            {
                IsBusy = false;
                OnPropertyChanged(nameof(NoWaveforms));
            }
        }
        /// <summary>
        /// Сохранить
        /// </summary>
        ///
        /// <param name="filename"></param>
        public void SaveToDisk(string filename)
        {
            // Any name containing "xlsx", not only one ending in it, selects the Excel branch;
            // every other name gets the binary format that LoadFromDisk reads.
            if (filename.Contains("xlsx"))
            {
                // Pairs each checked signal with the model series whose Tag equals its Name; the
                // cast lets the string key match the object-typed Tag. Signals sharing a name
                // would each match every series with that name.
                var check_lines = from l in Signals
                                  where (l.IsChecked == true)
                                  join a in Model.Series on (object)l.Name equals a.Tag
                                  select a;
                using (var wb = new XLWorkbook())
                {
                    int table_number = 1;
                    foreach (var line in check_lines)
                    {
                        // Series that are not line series are skipped and do not use up a sheet
                        // number.
                        var data_line = line as LineSeries;
                        if (data_line != null)
                        {
                            DataTable table = new DataTable();
                            table.TableName = data_line.Tag.ToString();
                            table.Columns.Add("ось X,[" + data_line.XAxis.Title + "]", typeof(Double));
                            table.Columns.Add("ось Y,[" + data_line.YAxis.Title + "]", typeof(Double));
                            foreach (var dataPoint in data_line.Points)
                            {
                                table.Rows.Add(dataPoint.X, dataPoint.Y);
                            }
                            // Sheets are named "1 - name", "2 - name" and so on in join order, so
                            // equal tags still get distinct sheet names.
                            wb.Worksheets.Add(table, $"{table_number.ToString()} - {data_line.Tag.ToString()}");
                            table_number++;
                        }
                    }
                    wb.SaveAs(filename);
                }
            }
            else
            {
                // Writes the whole loaded collection, unchecked signals included, unlike the Excel
                // branch.
                var formatter = new BinaryFormatter();
                using (Stream file = new FileStream(filename, FileMode.Create, FileAccess.Write))
                    formatter.Serialize(file, _waveforms);
            }
        }
        /// <summary>
        /// Копировать в буфер обмена
        /// </summary>
        public void CopyToClipboard()
        {
            if (Signals.Count == 0 || Model == null) return;
            // The query is deferred and is re-run by each of the three loops below, so all passes
            // list the same series in the same order while Signals and Model stay unchanged.
            var check_lines = from l in Signals
                              where (l.IsChecked == true)
                              join a in Model.Series on (object)l.Name equals a.Tag
                              select a;

            string text = String.Empty;
            int count_line = 0;
            foreach (var line in check_lines)
            {
                var data_line = line as LineSeries;
                if (data_line != null)
                {
                    // Each series takes three columns (X, Y and an empty spacer), so its name is
                    // followed by three tabs to reach the next series' first column.
                    text += String.Format("{0}\t\t\t", data_line.Tag.ToString());
                }
            }
            text += Environment.NewLine;
            foreach (var line in check_lines)
            {
                var data_line = line as LineSeries;
                if (data_line != null)
                {
                    text += String.Format("ось X,[{0}]\tось Y,[{1}]\t\t", data_line.XAxis.Title, data_line.YAxis.Title);
                    // count_line ends as the longest series length; for example, series of 100 and
                    // 250 points give 250 data rows.
                    if (data_line.Points.Count > count_line) count_line = data_line.Points.Count;
                }
            }
            text += Environment.NewLine;
            for (int j = 0; j < count_line; j++)
            {
                foreach (var line in check_lines)
                {
                    var data_line = line as LineSeries;
                    if (data_line != null)
                    {
                        // Past its last point, a shorter series adds no cells to the row; numbers
                        // are written in the current culture's format.
                        if (j < data_line.Points.Count)
                            text += String.Format("{0}\t{1}\t\t", data_line.Points[j].X, data_line.Points[j].Y);
                    }
                }
                text += Environment.NewLine;
            }
            text += Environment.NewLine;
            WindowsClipboard.SetText(text);
        }

        /// <summary>
        /// Strips a leading '#' and reads four hex pairs as alpha, red, green and blue; for
        /// example, "#FF0000FF" gives opaque blue. Fewer than eight hex digits make Substring
        /// throw, and non-hex digits make byte.Parse throw.
        /// </summary>
        private OxyColor GetColorSignal(string string_colorARGB)
        {
            string_colorARGB = string_colorARGB.TrimStart('#');

            return OxyColor.FromArgb(byte.Parse(string_colorARGB.Substring(0, 2), NumberStyles.HexNumber),
            byte.Parse(string_colorARGB.Substring(2, 2), NumberStyles.HexNumber),
            byte.Parse(string_colorARGB.Substring(4, 2), NumberStyles.HexNumber),
            byte.Parse(string_colorARGB.Substring(6, 2), NumberStyles.HexNumber));
        }
        /// <summary>
        /// Читать данные
        /// </summary>
        /// <param name="filename"></param>
        public async Task LoadFromDisk(string filename)
        {
            try
            {
                WaveformDataCollection waveforms;
                using (Stream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    // The file is read as plain records, so no type that it names is created.
                    var root = NrbfDecoder.DecodeClassRecord(file);
                    // A root record of any other type is rejected, and its type name becomes the
                    // exception message.
                    if (!root.TypeNameMatches(typeof(WaveformDataCollection)))
                        throw new InvalidDataException(root.TypeName.FullName);
                    // Fields are looked up by the auto-property backing-field names under which
                    // the collection was serialized, so renaming those properties would stop
                    // already saved files from loading.
                    waveforms = new WaveformDataCollection { Time = root.GetDateTime("<Time>k__BackingField") };
                    var items = root.GetClassRecord("<Items>k__BackingField");
                    // Items is a List<T>, stored as its backing array _items plus the count _size.
                    // The array can be longer than the count, so Take(_size) drops the unused
                    // slots; for example, capacity 4 holding 3 items keeps 3.
                    foreach (var item in ((SZArrayRecord<SerializationRecord>)items.GetArrayRecord("_items")).GetArray().Take(items.GetInt32("_size")).Cast<ClassRecord>())
                    {
                        var header = item.GetClassRecord("<Header>k__BackingField");
                        // Only the address, sampling rate, sample count and samples are restored;
                        // any other member of an item or its header keeps its default.
                        waveforms.Items.Add(new WaveformData
                        {
                            Header = new WaveformHeader { AddressReference = header.GetInt32("<AddressReference>k__BackingField"), SamplingRate = header.GetDouble("<SamplingRate>k__BackingField"), SampleCount = header.GetInt32("<SampleCount>k__BackingField") },
                            Samples = ((SZArrayRecord<double>)item.GetArrayRecord("<Samples>k__BackingField")).GetArray()
                        });
                    }
                }
                // Decoding runs before IsBusy is set, so a malformed file throws to the caller
                // without the busy state ever being shown.
                IsBusy = true;
                OnPropertyChanged(nameof(NoWaveforms));
                if (!HostDevicePluginManager.Get(Device.Type, out var info)) return;
                // An empty collection from the file leaves the current plot unchanged.
                if (waveforms == null || waveforms.Items.Count == 0) return;
                // Unlike LoadAsync, there is no Time comparison here: a file always replaces
                // whatever is loaded.
                Waveforms = null;
                PlotName = string.Format("{0} {1}", SyviVik.Resx.Resources.Plot, waveforms.Time);
                Waveforms = waveforms;
                // From here on it mirrors LoadAsync: signals are matched by address, new ones take
                // colors in configured order, and every Source is updated before the rebuild.
                foreach (var w in waveforms.Items.OrderBy(i => GetSignalOrder(i, info)))
                {
                    var plot = Signals.FirstOrDefault(s => s.Id == w.Header.AddressReference);
                    if (plot == null)
                    {
                        OxyColor _color;
                        if (Signals.Count < Colors.Length)
                        {
                            _color = Colors[Signals.Count];
                        }
                        else
                        {
                            _color = RandomColor();
                        }
                        if (info.Plot.FirstOrDefault(i => i.Address == w.Header.AddressReference)?.Color != null)
                        {
                            _color = GetColorSignal(info.Plot.FirstOrDefault(i => i.Address == w.Header.AddressReference)?.Color);

                        }
                        plot = new WaveformWindowSignal(this) { Color = _color, Id = w.Header.AddressReference, Info = info.Plot.FirstOrDefault(i => i.Address == w.Header.AddressReference) };
                        Signals.Add(plot);
                    }
                    plot.Source = w;
                }
                await ResetPlotModel();
            }
            finally
            {
                IsBusy = false;
                OnPropertyChanged(nameof(NoWaveforms));
            }
        }

        private async Task ResetPlotModel()
        {
            // CreatePlotModel runs on the thread pool, and Model is assigned only after the await,
            // so bindings only ever receive a completed model.
            Model = await Task.Run(() => CreatePlotModel());
        }
        /// <summary>
        /// Called by each signal whose IsChecked changes. Being async void, it swallows any build
        /// error, which leaves the previous Model in place, and it always clears IsBusy.
        /// </summary>
        public async void CheckedChanged()
        {

            try
            {
                IsBusy = true;

                await ResetPlotModel();
            }
            catch
            {
            }
            finally
            {
                IsBusy = false;

            }
        }
        /// <summary>
        /// График
        /// </summary>
        public PlotModel Model
        {
            get => _model;
            set
            {
                _model = value;
                OnPropertyChanged(nameof(Model));
            }
        }
        /// <summary>
        /// Оси
        /// </summary>
        ///
        /// <param name="tier"></param>
        ///
        /// <returns></returns>
        static LinearAxis GetYAxis(int tier)
        {
            var result = new LinearAxis();
            result.MajorGridlineStyle = LineStyle.None;
            result.MinorGridlineStyle = LineStyle.None;
            // Gridline colors are set even though both styles are None, so they only show if a
            // style is enabled.
            result.MinorGridlineColor = OxyColor.FromArgb(40, 0, 0, 139);
            result.MajorGridlineColor = OxyColor.FromArgb(40, 0, 0, 139);
            // Each unit group gets the next tier, so the first axis sits nearest the plot area and
            // later axes stack outward beside it.
            result.PositionTier = tier;
            result.TextColor = OxyColors.Red;
            result.TickStyle = TickStyle.Outside;
            result.FontSize = 9;
            return result;
        }

        /// <summary>
        /// Reads Signals and their Source from the thread pool and returns a fresh model; only
        /// checked signals are plotted, and each of them must have Source set.
        /// </summary>
        private PlotModel CreatePlotModel()
        {
            var plot = new PlotModel
            {
                Background = OxyColors.White,
                PlotAreaBackground = OxyColors.White,
            };
            plot.IsLegendVisible = false;
            var linearAxis = new LinearAxis();
            linearAxis.MajorGridlineStyle = LineStyle.None;
            linearAxis.MinorGridlineStyle = LineStyle.None;
            linearAxis.MinorGridlineColor = OxyColor.FromArgb(40, 0, 0, 139);
            linearAxis.MajorGridlineColor = OxyColor.FromArgb(40, 0, 0, 139);
            linearAxis.Position = AxisPosition.Bottom;
            linearAxis.Title = SyviVik.Resx.Resources.Sec;
            linearAxis.FontSize = 9;

            // A single bottom axis is shared by all series and is added after the Y axes, once any
            // series may have switched its title to milliseconds.
            var xAxis = linearAxis;
            var tier = 0;

            //
            // Сгруппировать по единицам измерения
            //
            foreach (var unitGroup in (from l in Signals
                               where (l.IsChecked == true)
                               group l by l.Info?.Units into g
                               orderby g.Key
                               select g)
				
                               )
            {
                //
                // Создать оси
                //
                var yAxis = GetYAxis(tier++);
                yAxis.Title = unitGroup.Key;
                // The Key ties this axis to the group's lines, whose YAxisKey is the same unit
                // string.
                yAxis.Key = unitGroup.Key;
                plot.Axes.Add(yAxis);
                //
                // Создать графики
                //
                foreach (var s in unitGroup.OrderBy(s => s.Name))
                {
                    var line = new LineSeries();
                    line.Title = s.Name;
                    // Lets OxyPlot reduce the points it draws, which keeps large sample arrays
                    // fast to render.
                    line.Decimator = Decimator.Decimate;
                    line.Color = s.Color;
                    line.YAxisKey = s.Info?.Units;
                    line.Tag = s.Name;
                    double timeScale = 1;
                    // period is seconds per sample; for example, 20000 Hz gives 0.00005 s.
                    double period = 1 / s.Source.Header.SamplingRate;
                    // A capture shorter than 0.1 s is drawn in milliseconds. For example, 1000
                    // samples at 20000 Hz last 0.05 s, so sample 10 is placed at 10 × 0.00005 ×
                    // 1000 = 0.5 ms.
                    if (period * s.Source.Header.SampleCount < 0.1)
                    {
                        timeScale = 1000;
                        xAxis.Title = SyviVik.Resx.Resources.MSec;
					}
                    for (int i = 0; i < s.Source.Samples.Length; i++)
                    {
                        // X is the sample index times the period in the chosen scale, so the first
                        // sample of every series sits at zero.
                        line.Points.Add(new DataPoint(i * period * timeScale, s.Source.Samples[i]));

                    }

                    plot.Series.Add(line);
                }
            }
            plot.Axes.Add(xAxis);
            return plot;
        }
        /// <summary>
        /// Collects every public static OxyColor field of OxyColors by reflection; if reflection
        /// throws, a 16-step hue palette is returned instead.
        /// </summary>
        static OxyColor[] GetAllColors()
        {
            try
            {
                List<OxyColor> colors = new List<OxyColor>();
                FieldInfo[] fields = typeof(OxyColors).GetFields(BindingFlags.Static | BindingFlags.Public);
                foreach (FieldInfo fieldInfo in fields)
                {
                    if (fieldInfo.FieldType == typeof(OxyColor))
                    {
                        colors.Add((OxyColor)fieldInfo.GetValue(null));
                    }
                }
                return colors.ToArray();
            }
            catch
            {

            }
            return OxyPalettes.Hue(16).Colors.ToArray();
        }

        public System.Random Rnd { get; } = new System.Random();

        /// <summary>
        /// Computed once per view model and used only by RandomColor.
        /// </summary>
        public OxyColor[] AllColors { get; } = GetAllColors();

        /// <summary>
        /// The fixed list comes first and the remaining OxyColors values are appended after it.
        /// Distinct then drops repeated colors, so names listed twice, such as DodgerBlue, occupy
        /// one slot.
        /// </summary>
        private OxyColor[] Colors { get; } = new OxyColor[] { OxyColors.Orange, OxyColors.Green, OxyColors.Red, OxyColors.Blue, OxyColors.Purple, OxyColors.Navy, OxyColors.Pink, OxyColors.Gray, OxyColors.DodgerBlue, OxyColors.Brown, OxyColors.BlueViolet, OxyColors.Black, OxyColors.DarkOrange, OxyColors.DarkGreen, OxyColors.DarkRed, OxyColors.DarkBlue, OxyColors.DarkSalmon, OxyColors.DarkSlateGray, OxyColors.DarkGray, OxyColors.DodgerBlue, OxyColors.Tomato, OxyColors.Fuchsia, OxyColors.DarkViolet, OxyColors.Indigo, OxyColors.Orange, OxyColors.Green, OxyColors.Red, OxyColors.Blue, OxyColors.Purple, OxyColors.Navy, OxyColors.Pink, OxyColors.Gray, OxyColors.DodgerBlue, OxyColors.Brown, OxyColors.BlueViolet, OxyColors.Black, OxyColors.DarkOrange, OxyColors.DarkGreen, OxyColors.DarkRed, OxyColors.DarkBlue, OxyColors.DarkSalmon, OxyColors.DarkSlateGray, OxyColors.DarkGray, OxyColors.DodgerBlue, OxyColors.Tomato, OxyColors.Fuchsia, OxyColors.DarkViolet, OxyColors.Indigo }.Concat(GetAllColors()).Distinct().ToArray();
        
		public OxyColor RandomColor()
        {
			// Next(n) returns a value from 0 to n-1, so any entry of AllColors can be picked,
			// including one already in use.
			int index = this.Rnd.Next(this.AllColors.Length);
			return this.AllColors[index];
		}
    }
}
