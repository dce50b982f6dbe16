using System;
using System.ComponentModel;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace MonitorServer.Styles.PropertyGrid
{
    /// <summary>
    /// Default editor tried last: a text box for text and numbers, converted to the property
    /// type.
    /// </summary>
    public class PropertyGridBasicTextEditor : IPropertyGridBasicEditor
    {
        public bool CreateControl(PropertyGridBasicItem item, out object control)
        {
            TextBox box = new TextBox()
            {
                BorderThickness = new Thickness(0),
                IsReadOnly = !item.CanEdit
            };
            var b = ValueBinding(item);
            b.Converter = new TextConverter(item.Property.PropertyType);
            box.Bind(TextBox.TextProperty, b);
            control = box;
            return true;
        }

        /// <summary>
        /// Binds to the item's Value, two-way only when the item can be edited.
        /// </summary>
        internal static Binding ValueBinding(PropertyGridBasicItem item)
        {
            return new Binding(nameof(PropertyGridBasicItem.Value))
            {
                Source = item,
                Mode = item.CanEdit ? BindingMode.TwoWay : BindingMode.OneWay
            };
        }

        /// <summary>
        /// Text back to the property type; text that does not convert is handed on as it is, so
        /// the item's write fails and marks the row as an error.
        /// </summary>
        private class TextConverter : IValueConverter
        {
            private readonly Type _type;

            public TextConverter(Type type)
            {
                _type = type;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value?.ToString();

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                try
                {
                    return TypeDescriptor.GetConverter(_type).ConvertFromString(null, CultureInfo.InvariantCulture, (string)value);
                }
                catch
                {
                    return value;
                }
            }
        }
    }
}
