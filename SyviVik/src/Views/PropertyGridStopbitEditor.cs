/*
 * Property grid editor for the parameter named "Ms": a drop-down offering 1 or 2 stop bits, bound
 * two-way only when the item is editable.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using MonitorServer;
using MonitorServer.Styles.PropertyGrid;

namespace SyviVik.Views
{
    class PropertyGridStopbitEditor : IPropertyGridBasicEditor
    {
        public bool CreateControl(PropertyGridBasicItem item, out object control)
        {
            control = null;
            if (item.Property.ParameterName == "Ms")
            {
                ComboBox box = new ComboBox()
                {
                    BorderThickness = new Thickness(0),
                    ItemsSource = new[]{1, 2}
                };
                Binding b = new Binding(item.Property.Name)
                {
                    Source = item.SelectedObject,
                };
                if (item.CanEdit)
                    b.Mode = BindingMode.TwoWay;
                else
                    b.Mode = BindingMode.OneWay;
                // Because the index is bound, a stored 0 shows 1 and a stored 1 shows 2.
                box.Bind(ComboBox.SelectedIndexProperty, b);
                control = box;
                return true;
            }
            // Any other parameter name gives false with a null control.
            return false;
        }
    }
}
