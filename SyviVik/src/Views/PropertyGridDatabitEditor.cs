/*
 * Property grid editor for the parameter named "Md": a borderless drop-down offering 7 or 8, bound
 * two-way only when the item can be edited.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using MonitorServer;
using MonitorServer.Styles.PropertyGrid;
using SyviVik.Resx;

namespace SyviVik.Views
{
    class PropertyGridDatabitEditor : IPropertyGridBasicEditor
    {
        public bool CreateControl(PropertyGridBasicItem item, out object control)
        {
            control = null;
            if (item.Property.ParameterName == "Md")
            {
                ComboBox box = new ComboBox()
                {
                    BorderThickness = new Thickness(0),
                    ItemsSource = new[]{7, 8}
                };
                Binding b = new Binding(item.Property.Name)
                {
                    Source = item.SelectedObject,
                };
                if (item.CanEdit)
                    b.Mode = BindingMode.TwoWay;
                else
                    b.Mode = BindingMode.OneWay;
                // SelectedIndex is what is bound, so a stored 0 shows 7 and a stored 1 shows 8.
                // Other parameters get false and a null control.
                box.Bind(ComboBox.SelectedIndexProperty, b);
                control = box;
                return true;
            }
            return false;
        }
    }
}
