/*
 * Property grid editor that, for the parameter named "Mb", builds a borderless drop-down of five
 * baud rates bound to the item's property on its selected object.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using MonitorServer;
using MonitorServer.Styles.PropertyGrid;
using SyviVik.Resx;

namespace SyviVik.Views
{
    class PropertyGridBaudrateEditor : IPropertyGridBasicEditor
    {
        public bool CreateControl(PropertyGridBasicItem item, out object control)
        {
            control = null;
            if (item.Property.ParameterName == "Mb")
            {
                ComboBox box = new ComboBox()
                {
                    BorderThickness = new Thickness(0),
                    ItemsSource = new[]{9600, 19200, 38400, 57600, 115200}
                };
                Binding b = new Binding(item.Property.Name)
                {
                    Source = item.SelectedObject,
                };
                if (item.CanEdit)
                    b.Mode = BindingMode.TwoWay;
                else
                    b.Mode = BindingMode.OneWay;
                // The property value is used as the list index, not as the rate: 0 shows 9600 and
                // 4 shows 115200.
                box.Bind(ComboBox.SelectedIndexProperty, b);
                control = box;
                return true;
            }
            return false;
        }
    }
}
