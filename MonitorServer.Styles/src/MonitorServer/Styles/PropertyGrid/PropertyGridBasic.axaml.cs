/*
 * Turns whatever object is assigned to SelectedObject into a flat list of rows for a DataGrid, and
 * supplies two converters that pick brushes for the grid. Setting SelectedObject runs a class
 * handler that disposes and clears the old rows. It then either takes ready-made
 * PropertyGridBasicItem rows from an enumerable, or reflects over the object's public instance
 * properties and applies their Browsable, DisplayName, ReadOnly and Category attributes. If any
 * row has a category, rows are added group by group, each after a header placeholder row;
 * otherwise they are added sorted by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Markup;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using System.Collections.ObjectModel;

namespace  MonitorServer.Styles.PropertyGrid
{   

    public class PropertyGridBasic : UserControl
    {
        /// <summary>
        /// Items is the grid's ItemsSource, so every Add or Clear on it shows in the grid directly;
        /// being get-only, the bound collection is never replaced.
        /// </summary>
        public ObservableCollection<PropertyGridBasicItem> Items { get; } = new ObservableCollection<PropertyGridBasicItem>();
        public ObservableCollection<IPropertyGridBasicEditor> Editors { get; } = new ObservableCollection<IPropertyGridBasicEditor>();
        public PropertyGridBasic()
        {
            this.InitializeComponent();
            // The lookup of the control named grid must follow InitializeComponent, because the
            // named control exists only once the XAML is loaded.
            Grid = this.Find<DataGrid>("grid");
            
            Grid.ItemsSource =Items;
        }
      
        public DataGrid Grid { get; }
        public static readonly StyledProperty<object> SelectedObjectProperty =
            AvaloniaProperty.Register<PropertyGridBasic, object>(nameof(SelectedObject));


        static PropertyGridBasic()
        {
            // Registered once per type in the static constructor, so a change of SelectedObject on
            // any instance reaches that instance's OnModelChanged.
            SelectedObjectProperty.Changed.AddClassHandler<PropertyGridBasic>(ModelChanged);
        }

        static void ModelChanged(AvaloniaObject d, AvaloniaPropertyChangedEventArgs e)
        {
            ((PropertyGridBasic)d).OnModelChanged();
        }

        void OnModelChanged()
        {
            try
            {

                var pi = new List<PropertyGridBasicItem>();
                // Old rows are disposed and cleared before the null check, so assigning null
                // leaves the grid empty.
                foreach (var i in Items)
                    i.Dispose();
                Items.Clear();
                if (SelectedObject == null )
                {
                    return;
                }
                object obj = SelectedObject;
                // An object that already enumerates PropertyGridBasicItem is used as the row list
                // as it is, with no reflection and no attribute handling.
                var ie = obj as IEnumerable<PropertyGridBasicItem>;
                if (ie != null)
                {
                    foreach (var i in ie)
                        pi.Add(i);
                }
                else
                {
                    foreach (var p in obj.GetType().GetProperties())
                    {
                        // Instance properties only; a property with any static public accessor is
                        // skipped, and so is an indexer, which has no value without its index.
                        if (!p.GetAccessors(false).Any(x => x.IsStatic) && p.GetIndexParameters().Length == 0)
                        {


                            // Passing true also collects attributes inherited by the property, and
                            // the full set is kept on the row as CustomAttributes.
                            var atts = p.GetCustomAttributes(true);
                            var br = atts.OfType<BrowsableAttribute>().FirstOrDefault();
                            if ((br == null || br.Browsable))
                            {
                                var item = new PropertyGridBasicItem(SelectedObject, p)
                                {
                                    Name = p.Name,
                                    CustomAttributes = atts
                                };
                                var aname =
                                    atts.OfType<DisplayNameAttribute>().FirstOrDefault();
                                if (aname != null) item.Name = aname.DisplayName;

                                // A property with no public setter starts read-only, and a
                                // ReadOnlyAttribute overrides that in either direction; for
                                // example, ReadOnly(false) makes a getter-only property editable.
                                item.IsReadOnly = p.GetSetMethod() == null;

                                var readonlyat = atts.OfType<ReadOnlyAttribute>().FirstOrDefault();

                                if (readonlyat != null)
                                {
                                    item.IsReadOnly = readonlyat.IsReadOnly;
                                }

                                var catat = atts.OfType<CategoryAttribute>().FirstOrDefault();

                                if (catat != null)
                                {
                                    item.Category = catat.Category;
                                }

                                pi.Add(item);
                            }
                        }
                    }
                }
                // Example: rows in categories B and A plus one row without a category give the
                // header A and its rows, then the header B and its rows, then a header with a null
                // name followed by the uncategorized row.
                bool cat = pi.Any(i => !string.IsNullOrEmpty(i.Category));
                if (cat)
                {
                    foreach (var i in pi.Where(i => !string.IsNullOrEmpty(i.Category)).GroupBy(i => i.Category).OrderBy(i => i.Key))
                    {
                        AddCat(i,i.Key);
                    }
                    AddCat(pi.Where(i => string.IsNullOrEmpty(i.Category)),null);
                }
                else
                    foreach (var i in pi.OrderBy(i => i.Name))
                    {

                        // Errors anywhere in the rebuild are swallowed by the catch below, which
                        // can leave only the rows added so far.
                        Items.Add(i);
                    }
            }
            catch
            { }

        }
        void AddCat(IEnumerable<PropertyGridBasicItem> cat,string category)
        {
            // An empty group adds nothing, so no header appears when no rows are uncategorized.
            if (cat.Any())
            {
                Items.Add(new PropertyGridBasicItem()
                {
                    IsGroupPlaceholder = true,
                    Name = category

                });
                // Within each group, rows are sorted by display name, after any DisplayName
                // override.
                foreach (var i in cat.OrderBy(i => i.Name))
                    Items.Add(i);
            }
        }
        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
    internal class PropertyGridBasicHeaderConverter : IValueConverter
    {
        

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value is PropertyGridBasicItem b)
            {
                // A null parameter selects a text color, white for headers and black otherwise;
                // any other parameter selects a background, light steel blue for headers and
                // transparent otherwise.
                if(parameter ==null)
                {
                    if (b.IsGroupPlaceholder) return Brushes.White;
                    return Brushes.Black;
                }
                if (b.IsGroupPlaceholder) return Brushes.LightSteelBlue;
                return Brushes.Transparent;
            }
            // Values that are not rows get null, so the binding gets no brush.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both converters work one way only, so a two-way binding through them throws.
            throw new NotSupportedException();
        }
    }
    internal class PropertyGridBasicErrorConverter : IValueConverter
    {
      

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only boolean true gives pink; false, null or any other value gives transparent.
            if (value is bool b && b)
            {
               return Brushes.Pink;
            }
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
