/*
 * Turns one property-grid row into its editing control. Each time SelectedItem or Editors is
 * assigned, a class handler rebuilds Content. Group placeholder rows get only a tinted background.
 * Other rows are offered to the per-cell Editors and then to the shared DefaultEditors, and the
 * first control produced is kept. Pressing the cell copies its row into the enclosing DataGrid's
 * selection.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MonitorServer.Styles.PropertyGrid
{
    public class PropertyGridBasicCell : UserControl
    {

        public static readonly StyledProperty<PropertyGridBasicItem> SelectedItemProperty =
             AvaloniaProperty.Register<PropertyGridBasicCell, PropertyGridBasicItem>(nameof(SelectedItem));

        /// <summary>
        /// Per-cell editors, tried before DefaultEditors. Only assigning a new collection rebuilds
        /// the cell, because the handler listens to the property and not to the collection's own
        /// change events.
        /// </summary>
        public static readonly StyledProperty<ObservableCollection<IPropertyGridBasicEditor>> EditorsProperty =
            AvaloniaProperty.Register<PropertyGridBasicCell, ObservableCollection<IPropertyGridBasicEditor>>(nameof(Editors));

        public PropertyGridBasicCell()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        static PropertyGridBasicCell()
        {
            PropertyGridBasicCell.SelectedItemProperty.Changed.AddClassHandler<PropertyGridBasicCell>(ModelChanged);
            PropertyGridBasicCell.EditorsProperty.Changed.AddClassHandler<PropertyGridBasicCell>(ModelChanged);
            // Shared by every cell and tried in this order after any per-cell editors, so an
            // editor earlier in the list takes precedence over the text editor at the end.
            DefaultEditors = new List<IPropertyGridBasicEditor>
            {
                new PropertyGridCheckBoxEditor(),
                new PropertyGridCollectionEditor(),
                new PropertyGridEnumEditor(),
                new PropertyGridBasicTextEditor()
            };
        }

        private static void ModelChanged(AvaloniaObject d, AvaloniaPropertyChangedEventArgs e)
        {
            ((PropertyGridBasicCell)d).OnModelChanged();
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            // Outside a DataGrid nothing is selected and the event is left unhandled.
            var datagrid = VisualTreeHelper.FindVisualParent<DataGrid>(this);
            if (datagrid != null)
            {
                datagrid.SelectedItem = this.SelectedItem;
                e.Handled = true;
            }
            base.OnPointerPressed(e);
        }

        private void OnModelChanged()
        {
            try
            {
                // With a null item, the current Content and Background are left as they are.
                if (this.SelectedItem != null)
                {
                    // Cleared first so a previous editor's control never stays behind. If no
                    // editor accepts the item, or one throws, the cell ends up empty.
                    this.Content = null;
                    if (this.SelectedItem.IsGroupPlaceholder)
                    {
                        this.Background = Avalonia.Media.Brushes.LightSteelBlue;
                    }
                    else
                    {
                        this.Background = Avalonia.Media.Brushes.Transparent;
                        // Example: if a custom editor in Editors returns false, the check box
                        // editor is asked next, and so on until one returns true.
                        foreach (var editor in this.AllEditors)
                        {
                            try
                            {
                                if (editor.CreateControl(this.SelectedItem, out var control))
                                {
                                    this.Content = control;
                                    return;
                                }
                            }
                            catch
                            {
                                // An editor that throws ends the search, so later editors are not
                                // tried.
                                return;
                            }
                        }
                    }
                }
            }
            catch
            {
                
            }
        }

        public PropertyGridBasicItem SelectedItem
        {
            get { return this.GetValue(SelectedItemProperty); ; }
            set { this.SetValue(SelectedItemProperty, value); }
        }

        public ObservableCollection<IPropertyGridBasicEditor> Editors
        {
            get { return this.GetValue(EditorsProperty); }
            set { this.SetValue(EditorsProperty, value); }
        }

        public static List<IPropertyGridBasicEditor> DefaultEditors
        {
            get;
        }

        /// <summary>
        /// Lazily chains the two sources and is re-read on each rebuild, so it reflects the current
        /// Editors value. A null Editors yields only the defaults.
        /// </summary>
        private IEnumerable<IPropertyGridBasicEditor> AllEditors
        {
            get
            {
                if (this.Editors != null)
                {
                    foreach (var editor in this.Editors)
                    {
                        yield return editor;
                    }
                }

                foreach (var editor in PropertyGridBasicCell.DefaultEditors)
                {
                    yield return editor;
                }
            }
        }

    }
}
