using System.Collections;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace MonitorServer.Styles.PropertyGrid
{
    /// <summary>
    /// Default editor for collections other than strings: a drop-down list of the elements. The
    /// collection itself is not replaced.
    /// </summary>
    public class PropertyGridCollectionEditor : IPropertyGridBasicEditor
    {
        public bool CreateControl(PropertyGridBasicItem item, out object control)
        {
            control = null;
            var type = item.Property.PropertyType;
            if (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type))
            {
                ComboBox box = new ComboBox() { BorderThickness = new Thickness(0) };
                box.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(PropertyGridBasicItem.Value))
                {
                    Source = item,
                    Mode = BindingMode.OneWay
                });
                control = box;
                return true;
            }
            return false;
        }
    }
}
