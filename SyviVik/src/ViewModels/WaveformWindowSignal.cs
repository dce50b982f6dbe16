/*
 * Represents one plotted channel by pairing a waveform's samples with its address, its
 * configuration entry, its display color and its checked state. Changing IsChecked notifies
 * bindings and then asks the parent view model to rebuild the plot. Brush turns the OxyPlot color
 * into an Avalonia brush for the signal list.
 */
using Avalonia.Media;
using JalvaRel.Wdm;
using JalvaRel.Wdm.Plugins;
using OxyPlot;

namespace SyviVik.ViewModels
{
    public class WaveformWindowSignal : BaseViewModel
    {
        /// <summary>
        /// Источник данных
        /// </summary>
        public WaveformData Source { get; set; }
        /// <summary>
        /// Контейнер
        /// </summary>
        public WaveformWindowViewModel Parent { get; }
        /// <summary>
        /// Флаг
        /// </summary>
        private bool _isChecked = true;
        /// <summary>
        /// Флаг
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Equal assignments return early, so a select-all pass over signals already in
                // that state triggers no plot rebuild.
                if (_isChecked == value)
                {
                    return;
                }
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
                // Every real change rebuilds the whole plot model through the parent, so Parent
                // must be non-null by now.
                Parent.CheckedChanged();
            }
        }
        /// <summary>
        /// Id сигнала
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Информация
        /// </summary>
        public PlotInfo Info { get; set; }
        /// <summary>
        /// Имя
        /// </summary>
        public string Name => Info?.Title;
        /// <summary>
        /// Цвет
        /// </summary>
        public OxyColor Color { get; set; }
        /// <summary>
        /// Цвет
        /// </summary>
        public SolidColorBrush Brush => new SolidColorBrush(Avalonia.Media.Color.FromArgb(Color.A, Color.R, Color.G, Color.B), 1d);

        /// <summary>
        /// Parent is fixed here because IsChecked calls back into it; Id, Info, Color and Source
        /// are filled in by the view model after construction.
        /// </summary>
        public WaveformWindowSignal(WaveformWindowViewModel parent)
        {
            Parent = parent;
        }
    }
}
