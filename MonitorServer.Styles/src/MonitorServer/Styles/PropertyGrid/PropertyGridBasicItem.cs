/*
 * Adapts one property of an object for display and editing in the property grid.
 * PropertyValueProvider reads and writes the property through reflection. PropertyGridBasicItem
 * pairs a provider with its target object and exposes the value, read-only state and error state
 * as change-notifying properties. When the target reports a change to the wrapped property, the
 * item re-raises it as a Value change; Dispose removes that subscription.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MonitorServer.Styles.PropertyGrid
{
    /// <summary>
    /// GetValue and SetValue call the PropertyInfo directly, so exceptions from the property's
    /// accessors reach the caller.
    /// </summary>
    public class PropertyValueProvider : IPropertyGridBasicItemValueProvider
    {
        public PropertyValueProvider(PropertyInfo property)
        {
            this.Property = property;
        }

        public PropertyInfo Property { get; }

        public string Name => this.Property.Name;
        public string ParameterName => this.Property.Name;
        public Type PropertyType => this.Property.PropertyType;

        public object GetValue(object selectedObject)
        {
            return this.Property.GetValue(selectedObject);
        }

        public void SetValue(object selectedObject, object value)
        {
            this.Property.SetValue(selectedObject, value);
        }
    }

    /// <summary>
    /// The target keeps a reference to this item through its PropertyChanged event, so call Dispose
    /// when the row is discarded.
    /// </summary>
    public class PropertyGridBasicItem : INotifyPropertyChanged, IDisposable
    {
        private string _name;
        private bool _isReadOnly;
        private bool _isError;

        public PropertyGridBasicItem()
        {

        }

        public PropertyGridBasicItem(object selectedObject, IPropertyGridBasicItemValueProvider property)
            : this()
        {
            this.SelectedObject = selectedObject;
            this.Property = property;

            if (this.SelectedObject is INotifyPropertyChanged inpc)
            {
                inpc.PropertyChanged += Inpc_PropertyChanged;
            }

        }

        public PropertyGridBasicItem(object selectedObject, PropertyInfo property)
            : this(selectedObject, new PropertyValueProvider(property))
        {
        }

        public object[] CustomAttributes { get; internal set; }

        /// <summary>
        /// Returns null when no attributes were assigned or none is of type T. When several match,
        /// the first one is returned.
        /// </summary>
        public T GetCustomAttribute<T>() where T : Attribute
        {
            if (this.CustomAttributes == null)
            {
                return default(T);
            }
            return this.CustomAttributes.OfType<T>().FirstOrDefault();
        }

        public bool HasCustomAttribute<T>() where T : Attribute
        {
            if (this.CustomAttributes == null)
            {
                return false;
            }
            return this.CustomAttributes.OfType<T>().Any();
        }
       
        public bool IsGroupPlaceholder { get; internal set; }


        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Compared with the provider's Name, so a notification with an empty or null name,
            // meaning all properties changed, is not relayed.
            if (e.PropertyName == this.Property.Name)
            {
                this.OnPropertyChanged(nameof(Value));
            }
        }

        public bool IsText { get; set; }
        public object SelectedObject { get; }

        public IPropertyGridBasicItemValueProvider Property { get; }

        public string Category { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                this.OnPropertyChanged();
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                this.OnPropertyChanged();
                // CanEdit is derived from IsReadOnly, so both notifications are raised to keep
                // bindings on either one in step.
                this.OnPropertyChanged(nameof(this.CanEdit));
            }
        }

        public bool CanEdit => !this.IsReadOnly;

        public object Value
        {
            get
            {
                return this.Property.GetValue(this.SelectedObject);
            }
            set
            {
                // Writes to a read-only item are dropped with no error flag and no notification.
                if (this.IsReadOnly)
                {
                    return;
                }
                try
                {
                    // Cleared before each attempt so a successful write removes an earlier error.
                    // Any exception from the setter sets the flag instead of propagating.
                    this.IsError = false;
                    this.Property.SetValue(this.SelectedObject, value);
                }
                catch
                {
                    this.IsError = true;
                }
                finally
                {
                    // Raised even after a failed write, so bindings re-read Value from the object
                    // instead of keeping the rejected input.
                    this.OnPropertyChanged();
                }
            }
        }

        public bool IsError
        {
            get { return _isError; }
            set
            {
                _isError = value;
                this.OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only undoes the constructor's subscription. Calling it twice does no harm, because
        /// removing a handler that is not attached has no effect.
        /// </summary>
        public void Dispose()
        {
            if (this.SelectedObject is INotifyPropertyChanged inpc)
            {
                inpc.PropertyChanged -= Inpc_PropertyChanged;
            }
        }


    }
}
