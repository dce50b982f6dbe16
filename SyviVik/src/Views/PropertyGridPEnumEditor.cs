/*
 * Property grid editor for any parameter that the default dataset info describes as an enum. It
 * lists the enum's member names in a borderless drop-down.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using MonitorServer;
using MonitorServer.Styles.PropertyGrid;
using netExtensionLib.Dataset;

namespace SyviVik.Views
{
    class PropertyGridPEnumEditor : IPropertyGridBasicEditor
    {
        public bool CreateControl(PropertyGridBasicItem item, out object control)
        {
            control = null;
            MultipurposeDatasetParameterInfo info = MultipurposeDatasetInfo.Default.InfoByName(item.Property.ParameterName);
            // Parameter names with no info (null) and parameters that are not enums return false.
            if (info != null && info.IsEnum)
            {
                ComboBox box = new ComboBox()
                {
                    BorderThickness = new Thickness(0),
                    ItemsSource = info.Enum.OrderBy(e => e.Value).Select(i => i.Name).ToArray()
                };
                Binding b = new Binding(item.Property.Name)
                {
                    Source = item.SelectedObject,
                };
                if (item.CanEdit)
                    b.Mode = BindingMode.TwoWay;
                else
                    b.Mode = BindingMode.OneWay;
                // The bound value is the position in the list sorted by enum value, not the enum
                // value itself. For values 1, 5 and 9, the index runs 0, 1, 2.
                box.Bind(ComboBox.SelectedIndexProperty, b);
                control = box;
                return true;
            }
            return false;
        }
    }
}
