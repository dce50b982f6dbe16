/*
 * Backs a window that offers replacement variants for a function variable tied to a register. The
 * constructor takes the variable's own Variants. When there are none, it asks the register for
 * replacement options and finds the parent device of the register. TryAddExisting can add the
 * variable's current value as an extra variant. IsEnabled is true only while at least one variant
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalvaRel.Management
{
    public class VariableVariantWindowViewModel : BaseViewModel
    {
        private bool _isEnabled;
        public VariableVariantWindowViewModel(IEnumerable<InvaObject> objects, ExportRegister register, ExportFunction.Variable variable)
        {
            this.Objects = objects;
            this.Register = register;
            this.Variable = variable;
            this.ParentDevice = DataModelExtensions.FindDeviceByRegister(this.Objects, register.Id);

            var items = variable.Variants;
            if(items == null || items.Count == 0)
            {
                // Stored variants take priority, and the register is only queried when that list
                // is null or empty.
                items = register.GetFunctionReplacementOptions(Objects, variable.Value);
            }
            this.Items = new System.Collections.ObjectModel.ObservableCollection<FunctionVariant>(items);

            this.IsEnabled = this.Items.Count > 0;
        }

        public async void TryAddExisting()
        {
            try
            {
                this.IsBusy = true;
                // Waits up to 60 000 ms for the variable's device to become available. Any
                // exception, including one from this wait, is swallowed by the empty catch, and
                // nothing is added.
                var device = await DataUtility.GetDeviceOrWait(Objects, Variable.DeviceKey.Value, 60 * 1000);
                
                // A variant with the same variable, device type and address is not added twice.
                if(this.Items.Any(v=>v.Variable == this.Variable.Value && v.DeviceType == device.Type && v.Address == this.Variable.Address))
                {
                    return;
                }

                this.Items.Add(new FunctionVariant()
                {
                    Address = (int)Variable.Address.Value,
                    DeviceType = device.Type,
                    Variable = Variable.Value,
                });
                // IsEnabled is recomputed because the list may have been empty before this add.
                this.IsEnabled = this.Items.Count > 0;
            }
            catch
            {

            }
            finally
            {
                this.IsBusy = false;
            }
        }

        public bool IsEnabled { get => _isEnabled; set { _isEnabled = value; OnPropertyChanged("IsEnabled"); } }
        public System.Collections.ObjectModel.ObservableCollection<FunctionVariant> Items { get; }
        public ExportDevice ParentDevice { get; }
        public ExportFunction.Variable Variable { get; }
        public IEnumerable<InvaObject> Objects { get; }
        public ExportRegister Register { get; }
    }
}
