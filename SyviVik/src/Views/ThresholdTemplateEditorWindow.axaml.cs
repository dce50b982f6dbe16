/*
 * Window for editing a list of user threshold templates for one HostDevice through
 * ThresholdTemplateEditorViewModel. Add appends a template and selects it, Import reads a chosen
 * .xml file, and OK saves before it sets Success and closes. Cancel closes without touching
 * Success, so a caller can read ViewModel.Success afterwards to tell the two apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using JalvaRel.Wdm.Plugins;
using MonitorServer;
using SyviVik.DataModel;
using SyviVik.ViewModels;

namespace SyviVik.Views
{
    /// <summary>
    /// Edits the user's threshold templates for the hub's type.
    /// </summary>
    public class ThresholdTemplateEditorWindow : WindowFix
    {
        public ThresholdTemplateEditorWindow()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public ThresholdTemplateEditorWindow(List<SlaveThresholdTemplate> userTemplates, HostDevice device) : this()
        {
            DataContext = ViewModel = new ThresholdTemplateEditorViewModel(userTemplates, device);
        }

        public ThresholdTemplateEditorViewModel ViewModel { get; }

        public void Add(object sender, RoutedEventArgs e)
        {
            ViewModel.Add();
            // Selects the last entry of Templates after Add, which is where an appended template
            // lands; Last throws if Templates is empty.
            ViewModel.SelectedTemplate = ViewModel.Templates.Last();
        }

        public async void Import(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the first chosen file is used. A cancelled dialog gives null, which the ?.
                // and the IsNullOrEmpty check turn into skipping Import.
                var file = (await new OpenFileDialog { Filters = new List<FileDialogFilter> { new FileDialogFilter { Name = "Templates", Extensions = new List<string> { "xml" } } } }.ShowAsync(this))?.FirstOrDefault();
                if (!string.IsNullOrEmpty(file))
                    ViewModel.Import(file);
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        public async void OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Success is set only after Save returns without throwing, so a failed save shows
                // the error, leaves the window open and leaves Success unchanged.
                ViewModel.Save();
                ViewModel.Success = true;
                Close();
            }
            catch (Exception ex)
            {
                await MessageBoxUtils.ShowError(this, ex);
            }
        }

        public void OnCancel(object sender, RoutedEventArgs e) => Close();
    }
}
