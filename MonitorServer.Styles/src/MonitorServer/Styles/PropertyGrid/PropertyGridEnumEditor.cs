/*
 * Offers a combo box listing the values of an enum or nullable enum property, with its selection
 * bound to the item's Value. For other types it returns false and a null control.
 */
using System;
using Avalonia;
using Avalonia.Controls;

namespace MonitorServer.Styles.PropertyGrid
{
    /// <summary>
    /// Default editor for enum values: a combo box of the enum's values.
    /// </summary>
    public class PropertyGridEnumEditor : IPropertyGridBasicEditor
    {
        public bool CreateControl(PropertyGridBasicItem item, out object control)
        {
            control = null;
            // Unwrapping Nullable<T> gives a nullable enum property the same list as the plain
            // enum.
            var type = Nullable.GetUnderlyingType(item.Property.PropertyType) ?? item.Property.PropertyType;
            if (type.IsEnum)
            {
                ComboBox box = new ComboBox()
                {
                    BorderThickness = new Thickness(0),
                    IsEnabled = item.CanEdit,
                    ItemsSource = Enum.GetValues(type)
                };
                box.Bind(ComboBox.SelectedItemProperty, PropertyGridBasicTextEditor.ValueBinding(item));
                control = box;
                return true;
            }
            return false;
        }
    }
}
