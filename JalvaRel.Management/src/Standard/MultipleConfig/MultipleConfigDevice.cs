/*
 * List entry for one target device in the multi-device setup view model: it wraps an ExportDevice,
 * starts checked, and tells its parent when its check state changes so the parent can refresh
 * SelectAll.
 */
using System;

namespace JalvaRel.Management.Standard.MultipleConfig
{
     public class MultipleConfigDevice : BaseViewModel
     {
          public MultipleConfigDevice(MultipleDeviceSetupWindowViewModel parent)
          {
               Parent = parent;
          }
          public MultipleDeviceSetupWindowViewModel Parent
          {
               get;
          }

          private bool _isChecked = true;

          public bool IsChecked
          {
               get
               {
                    return _isChecked;
               }
               set
               {
                    // Skipping an unchanged value avoids redundant notifications to the view and
                    // the parent.
                    if (_isChecked == value) return;
                    _isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                    // The parent ignores this call while its SelectAll setter is changing every
                    // item.
                    Parent.OnSelectAllChanged();
               }
          }

          public ExportDevice Source
          {
               get;
               set;
          }

          public string Type
          {
               get
               {
                    // Throws if Source has not been set.
                    return Source.Type;
               }
          }

          public override string ToString()
          {
               return base.ToString();
          }
     }
}
