/*
 * Offers a check box for bool and bool? properties, bound through the shared Value binding. For
 * any other type it returns false with a null control, so another editor can be tried.
 */
using System;
using Avalonia.Controls;

namespace MonitorServer.Styles.PropertyGrid
{
    /// <summary>
    /// Default editor for bool values: a check box written through the item's Value.
    /// </summary>
    public class PropertyGridCheckBoxEditor : IPropertyGridBasicEditor
    {
        public bool CreateControl(PropertyGridBasicItem item, out object control)
        {
            control = null;
            var type = item.Property.PropertyType;
            // GetUnderlyingType returns null for non-nullable types, so the second test only
            // matches bool?.
            if (type == typeof(bool) || Nullable.GetUnderlyingType(type) == typeof(bool))
            {
                CheckBox box = new CheckBox() { IsEnabled = item.CanEdit };
                box.Bind(CheckBox.IsCheckedProperty, PropertyGridBasicTextEditor.ValueBinding(item));
                control = box;
                return true;
            }
            return false;
        }
    }
}
