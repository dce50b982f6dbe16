/*
 * Contract for editors that try to build a control for a property grid item, returning whether one
 * was produced through the out parameter.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Styling;

namespace MonitorServer.Styles.PropertyGrid;

public interface IPropertyGridBasicEditor
{
   bool CreateControl(PropertyGridBasicItem item, out object control);
}
