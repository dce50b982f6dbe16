/*
 * Property grid editor for the parameter named "Mp": a drop-down of localized None, Even and Odd
 * labels.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using MonitorServer;
using MonitorServer.Styles.PropertyGrid;
using SyviVik.Resx;

namespace SyviVik.Views
{
    class PropertyGridParityEditor : IPropertyGridBasicEditor
    {
        public bool CreateControl(PropertyGridBasicItem item, out object control)
        {
            control = null;
            if (item.Property.ParameterName == "Mp")
            {
                ComboBox box = new ComboBox()
                {
                    BorderThickness = new Thickness(0),
                    ItemsSource = new[]{Resources.None, Resources.Even, Resources.Odd}
                };
                Binding b = new Binding(item.Property.Name)
                {
                    Source = item.SelectedObject,
                };
                // Read-only items get a one-way binding, so the box shows the value without
                // writing it back.
                if (item.CanEdit)
                    b.Mode = BindingMode.TwoWay;
                else
                    b.Mode = BindingMode.OneWay;
                // The index is what gets stored: 0 is None, 1 is Even and 2 is Odd.
                box.Bind(ComboBox.SelectedIndexProperty, b);
                control = box;
                return true;
            }
            return false;
        }
    }
}
