/*
 * Window for picking threshold templates for one HostDevice from the given user templates through
 * ThresholdTemplateWindowViewModel. The window itself only closes; the choices stay in its
 * ViewModel.
 */
using System.Collections.Generic;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using JalvaRel.Wdm.Plugins;
using MonitorServer;
using SyviVik.DataModel;
using SyviVik.ViewModels;

namespace SyviVik.Views
{
    /// <summary>
    /// Picks a threshold template of the hub and the slave at each of its positions.
    /// </summary>
    public class ThresholdTemplateWindow : WindowFix
    {
        public ThresholdTemplateWindow()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public ThresholdTemplateWindow(HostDevice device, List<SlaveThresholdTemplate> userTemplates) : this()
        {
            DataContext = ViewModel = new ThresholdTemplateWindowViewModel(device, userTemplates);
        }

        public ThresholdTemplateWindowViewModel ViewModel { get; }

        /// <summary>
        /// OK marks Success before closing, while Cancel closes with Success untouched, so the two
        /// outcomes can be told apart after the window closes.
        /// </summary>
        public void OnOk(object sender, RoutedEventArgs e)
        {
            ViewModel.Success = true;
            Close();
        }

        public void OnCancel(object sender, RoutedEventArgs e) => Close();
    }
}
