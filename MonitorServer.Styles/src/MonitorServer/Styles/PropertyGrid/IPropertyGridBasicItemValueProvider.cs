/*
 * Contract for reading and writing one named, typed property value on a selected object, where
 * both the object and the value may be null.
 */
using System;
using Avalonia.Controls.Mixins;
using Avalonia.Data;
using Avalonia.Threading;

namespace MonitorServer.Styles.PropertyGrid;

public interface IPropertyGridBasicItemValueProvider
{
    string Name { get; }
        
    string ParameterName { get; }
        
    Type PropertyType { get; }
        
    object? GetValue(object? selectedObject);
        
    void SetValue(object? selectedObject, object? value);
}
