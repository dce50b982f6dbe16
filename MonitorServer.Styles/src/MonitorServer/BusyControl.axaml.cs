/*
 * Shows an overlay with an indeterminate progress bar while IsBusy is true. The static constructor
 * hooks a class handler on IsBusyProperty, and each change routes to the instance, which shows or
 * hides the element named "rootBorder" and starts or stops the animation of "progressBar".
 */
using Avalonia.Controls;
using Avalonia;
using Avalonia.Markup.Xaml;

namespace MonitorServer
{
    public class BusyControl : UserControl
    {
        public static readonly StyledProperty<bool> IsBusyProperty = AvaloniaProperty.Register<BusyControl, bool>(nameof(IsBusy));

        public bool IsBusy
        {
            get { return GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public ProgressBar Progress { get; }
        public Grid RootBorder { get; }

        static BusyControl()
        {
            IsBusyProperty.Changed.AddClassHandler<BusyControl>(IsBusyChanged);
        }

        public BusyControl()
        {
            this.InitializeComponent();

            // Looked up after the XAML is loaded; the change handler relies on both named elements
            // existing.
            this.Progress = this.Find<ProgressBar>("progressBar");
            this.RootBorder = this.Find<Grid>("rootBorder");
        }

        /// <summary>
        /// Class-level callback for every BusyControl; it forwards to the instance method below.
        /// </summary>
        private static void IsBusyChanged(AvaloniaObject d, AvaloniaPropertyChangedEventArgs e)
        {
            ((BusyControl)d).IsBusyChanged();
        }

        private void IsBusyChanged()
        {
            if (IsBusy)
            {
                RootBorder.IsVisible = true;
                Progress.IsIndeterminate = true;
            }
            else
            {
                RootBorder.IsVisible = false;
                Progress.IsIndeterminate = false;
            }
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
