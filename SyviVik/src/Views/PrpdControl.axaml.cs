/*
 * Draws one phase-resolved dataset as a heat map of counts over phase angle (0–360°) and
 * amplitude. Above the map is a header giving channel, amplitude, duration and frequency. Setting
 * Model fires a class handler that rewrites the header and then awaits the static GetPRPD on a
 * worker thread before assigning the finished plot. GetPRPD uses Scale to turn bin indexes and
 * sine values into amplitude units. It uses the Units text as the y-axis title and in the
 * amplitude label.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using JalvaRel.Wdm.DataModel.Base;
using netExtensionLib.Dataset;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Avalonia;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SyviVik.Views
{
    public class PrpdControl : UserControl
    {
        public static readonly StyledProperty<MultipurposeDatasetPrpd> ModelProperty
                                        = AvaloniaProperty.Register<PrpdControl, MultipurposeDatasetPrpd>(nameof(Model));

        /// <summary>
        /// Defaults to "dBm". It is read only when Model changes, so changing Units alone does not
        /// redraw.
        /// </summary>
        public static readonly StyledProperty<string> UnitsProperty
                                                     = AvaloniaProperty.Register<PrpdControl, string>(nameof(Units), "dBm");

        public int Channel { get; set; }
        public TextBlock Header { get; }
        public PlotView Plot { get; }

        static PrpdControl()
        {
            PrpdControl.ModelProperty.Changed.AddClassHandler<PrpdControl>(PrpdControl.ModelChanged);
        }

        public PrpdControl()
        {
            this.InitializeComponent();

            // These named parts come from the XAML loaded just above, so InitializeComponent must
            // run first.
            this.Plot = this.FindControl<PlotView>("plot");
            this.Header = this.FindControl<TextBlock>("header");
            OxyExtensions.SetCustomController(this.Plot);
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public MultipurposeDatasetPrpd Model
        {
            get { return GetValue(PrpdControl.ModelProperty); }
            set { SetValue(PrpdControl.ModelProperty, value); }
        }

        public string Units
        {
            get { return GetValue(PrpdControl.UnitsProperty); }
            set { SetValue(PrpdControl.UnitsProperty, value); }
        }

        static void ModelChanged(AvaloniaObject d, AvaloniaPropertyChangedEventArgs e)
        {
            (d as PrpdControl).OnModelChanged();
        }

        /// <summary>
        /// Model and Units are copied before the await, so the worker builds from the values
        /// present when the change fired. Any exception, including one thrown inside GetPRPD, is
        /// swallowed, which leaves the previous plot in place.
        /// </summary>
        private async void OnModelChanged()
        {
            try
            {
                if (this.Model is not null)
                {
                    var m = this.Model;
                    var units = this.Units;

                    // Channels are shown 1-based, and a value of 65535 or more drops the channel
                    // prefix. Duration is rounded to whole seconds and shown as a TimeSpan, so
                    // 125.4 becomes 00:02:05.
                    if (m.Channel < 65535)
                    {
                        this.Header.Text = $"{SyviVik.Resx.Resources.Channel} {m.Channel + 1}: Q02={Math.Round(m.Amplitude, 2)} {units} ({TimeSpan.FromSeconds(Math.Round(m.Duration))}), {SyviVik.Resx.Resources.Frequency} = {this.Model.Frequency:0.00} {SyviVik.Resx.Resources.Hz}";
                    }
                    else
                    {
                        this.Header.Text = $"Q02={Math.Round(m.Amplitude, 2)} {units} ({TimeSpan.FromSeconds(Math.Round(m.Duration))}), {SyviVik.Resx.Resources.Frequency} = {this.Model.Frequency:0.00} {SyviVik.Resx.Resources.Hz}";
                    }

                    // The await resumes on the captured UI context, so the plot view is assigned
                    // on the UI thread.
                    this.Plot.Model = await Task.Run(() => { return PrpdControl.GetPRPD(m, units); });
                }
            }
            catch { }
        }

        /// <summary>
        /// Maps value linearly from [min, max] onto [minScale, maxScale], then clamps it; e.g.
        /// Scale(5, 0, 10, -80, -20) = -80 + 0.5·60 = -50.
        /// </summary>
        static public double Scale(double value, double min, double max, double minScale, double maxScale)
        {
            double result = minScale + ((value - min) / (max - min)) * (maxScale - minScale);
            // When max equals min the division yields NaN or infinity, and the result falls back
            // to minScale.
            if (double.IsNaN(result) || double.IsInfinity(result)) { return minScale; }
            if (result < minScale) { return minScale; }
            if (result > maxScale) { return maxScale; }
            return result;
        }

        static public PlotModel GetPRPD(MultipurposeDatasetPrpd prpd, string yaxisUnits)
        {
            var model = new PlotModel();
            model.PlotAreaBackground = OxyColors.WhiteSmoke;

            // Values below 0.01, including empty zero bins, take the transparent LowColor, so only
            // populated bins are coloured.
            var linearColorAxis = new LinearColorAxis
            {
                Position = AxisPosition.None,
                Palette = OxyPalettes.Jet(256),
                HighColor = OxyColors.DarkRed,
                LowColor = OxyColors.Transparent,
                Minimum = 0.01,
                IsAxisVisible = false,
                TitleFontSize = 0,
                TitleColor = OxyColors.Transparent
            };

            model.Axes.Add(linearColorAxis);

            var yAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColor.FromArgb(128, 211, 211, 211),
                TextColor = OxyColors.Red,
                Title = yaxisUnits,
                TickStyle = TickStyle.Inside
            };

            model.Axes.Add(yAxis);

            var xAxis = new LinearAxis
            {
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColor.FromArgb(128, 211, 211, 211),
                Position = AxisPosition.Bottom,
                AxisTitleDistance = 0,
                TextColor = OxyColors.Blue,
                TitleFontSize = 1,
                TitleColor = OxyColors.Transparent,
                TickStyle = TickStyle.Inside,
                Minimum = 0,
                Maximum = 360,
                MajorStep = 45,
                MinorStep = 15,
                StringFormat = "#°"
            };

            model.Axes.Add(xAxis);

            // With Center coordinates, Y0 and Y1 mark the centres of the first and last amplitude
            // bins, so bin 0 sits at prpd.Min and bin My-1 at prpd.Max.
            var heatMap = new HeatMapSeries
            {
                Interpolate = false,
                CoordinateDefinition = HeatMapCoordinateDefinition.Center,
                Data = new double[prpd.Mx, prpd.My],
                X0 = 0,
                X1 = 360,
                Y0 = prpd.Min,
                Y1 = prpd.Max
            };

            // These start at sentinel values and only shrink to the amplitude span of bins holding
            // a positive count.
            var min = double.MaxValue;
            var max = double.MinValue;
            for (int i = 0; i < prpd.Mx; i++)
            {
                for (int j = 0; j < prpd.My; j++)
                {
                    heatMap.Data[i, j] = prpd.Data[i, j];
                    if (prpd.Data[i, j] > 0)
                    {
                        // Uses the same centre spacing as the heat map; e.g. My = 5, Min = -80 and
                        // Max = -40 put j = 2 at -60.
                        var v = PrpdControl.Scale(j, 0, prpd.My - 1, heatMap.Y0, heatMap.Y1);
                        min = Math.Min(min, v);
                        max = Math.Max(max, v);
                    }
                }
            }

            // An all-empty dataset skips this block: it shows only the heat map, with auto-ranged
            // axes and no sine or amplitude line.
            if (min != double.MaxValue)
            {
                yAxis.Minimum = min;
                yAxis.Maximum = max;

                var sine = new LineSeries()
                {
                    Color = OxyColors.DodgerBlue,
                    StrokeThickness = 1
                };

                for (double p = 0; p <= 360; p += 2)
                {
                    // p is in degrees and is converted to radians. The sine's -1..1 swing is
                    // stretched over the occupied span, so the reference curve runs from min to
                    // max over 181 points.
                    var y = PrpdControl.Scale(Math.Sin(0.017453292519943295 * p), -1, 1, min, max);
                    sine.Points.Add(new OxyPlot.DataPoint(p, y));
                }

                model.Series.Add(sine);

                model.Annotations.Add(new LineAnnotation
                {
                    Color = OxyColors.Orange,
                    Type = LineAnnotationType.Horizontal,
                    StrokeThickness = 1.5,
                    Y = prpd.Amplitude,
                    Text = $"{Math.Round(prpd.Amplitude, 2)} {yaxisUnits}"
                });
            }

            // Added after the sine, so the heat map draws over it, and its transparent empty cells
            // let the curve show through.
            model.Series.Add(heatMap);

            return model;
        }

    }
}
